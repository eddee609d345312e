/*
 * Defines three routed event argument types, each carrying one payload: a bool flag, a long record
 * ID, or a progress value with its total. Each type repeats the three RoutedEventArgs
 * constructors. It adds one more constructor that takes the routed event and the payload but no
 * source.
 */
using System.Windows;

namespace CalraLix
{
    public class FlaggedEventArgs : RoutedEventArgs
    {
        public bool flag { get; set; }

        public FlaggedEventArgs() : base() { }
        public FlaggedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
        public FlaggedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        /// <summary>
        /// Sets the flag directly. The other constructors leave flag false.
        /// </summary>
        public FlaggedEventArgs(RoutedEvent routedEvent, bool flag) : base(routedEvent)
        {
            this.flag = flag;
        }
    }

    public class RecordSelectedEventArgs : RoutedEventArgs
    {
        public long ID { get; set; }

        public RecordSelectedEventArgs() : base() { }
        public RecordSelectedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
        public RecordSelectedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        /// <summary>
        /// The ID is stored as given, with no range check. The other constructors leave it 0.
        /// </summary>
        public RecordSelectedEventArgs(RoutedEvent routedEvent, long ID) : base(routedEvent)
        {
            this.ID = ID;
        }
    }

    public class ProgressEventArgs : RoutedEventArgs
    {
        public int Value { get; set; }
        public int Total { get; set; }

        public ProgressEventArgs() : base() { }
        public ProgressEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
        public ProgressEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        /// <summary>
        /// Value and Total are stored as given. Nothing checks that Value is at most Total or that
        /// Total is nonzero, so a handler that divides must guard against Total 0.
        /// </summary>
        public ProgressEventArgs(RoutedEvent routedEvent, int Value, int Total) : base(routedEvent)
        {
            this.Value = Value;
            this.Total = Total;
        }
    }
}
