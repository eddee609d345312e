/*
 * Holds application-wide view-model state: the current project and user, a history count, and four
 * ID-to-name lookup tables. Setters raise change notifications through ViewModelBase. The lookup
 * tables are read from the database on first access and then kept for the life of the object. The
 * file also declares event delegates and the enums used for dialogs, twins and gender.
 */
using System.Collections.Generic;
using System.Linq;

namespace CalraLix
{
    #region Delegates
    public delegate void FlaggedEventHandler(object sender, FlaggedEventArgs e);
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
    public delegate void RecordSelectedEventHandler(object sender, CalraLix.RecordSelectedEventArgs e);
    #endregion

    /// <summary>
    /// Lookup tables are not shared between instances; each instance loads and caches its own.
    /// </summary>
    public class AppViewModel : ViewModelBase
    {
        private Project _Project = null;
        private User _User = null;
        private int _HistoryCount = 0;
        private Dictionary<long, string> _Locations = null;
        private Dictionary<long, string> _Reasons = null;
        private Dictionary<long, string> _FollowUpActions = null;
        private Dictionary<long, string> _InPatientStatuses = null;

        public Project Project
        {
            get
            {
                return _Project;
            }
            set
            {
                _Project = value;
                OnPropertyChanged(() => Project);
                // ProjectID is computed from Project, so bindings to it must be told to refresh
                // whenever Project changes.
                OnPropertyChanged(() => ProjectID);
            }
        }

        public long ProjectID
        {
            get
            {
                if (Project != null)
                {
                    return Project.ID;
                }
                else
                {
                    // With no project set, the getter returns 1 rather than failing, so callers
                    // always receive an ID.
                    return 1;
                }
            }
        }

        public User User
        {
            get
            {
                return _User;
            }
            set
            {
                _User = value;
                OnPropertyChanged(() => User);
            }
        }

        public int HistoryCount
        {
            get
            {
                return _HistoryCount;
            }
            set
            {
                _HistoryCount = value;
                OnPropertyChanged(() => HistoryCount);
            }
        }

        public Dictionary<long, string> Locations
        {
            get
            {
                // Loading waits until App.CurrentUser is set. Before that, the getter returns null
                // and tries again on the next read. Once filled, the table is never reloaded, so
                // later database changes are not seen.
                if (_Locations == null && App.CurrentUser != null)
                {
                    using (AURContext context = new AURContext())
                    {
                        // Only ID and Name are projected, so the query fetches just those two
                        // columns. ToDictionary throws if two rows share an ID. The context is
                        // disposed as soon as the table is built.
                        _Locations = context.Locations.Select(x => new { ID = x.ID, Name = x.Name }).ToDictionary(x => x.ID, x => x.Name);
                    }
                }
                return _Locations;
            }
        }

        public Dictionary<long, string> Reasons
        {
            get
            {
                if (_Reasons == null && App.CurrentUser != null)
                {
                    using (AURContext context = new AURContext())
                    {
                        // Follows the same lazy, user-gated, load-once rule as Locations.
                        _Reasons = context.Reasons.Select(x => new { ID = x.ID, Name = x.Name }).ToDictionary(x => x.ID, x => x.Name);
                    }
                }
                return _Reasons;
            }
        }

        public Dictionary<long, string> FollowUpActions
        {
            get
            {
                if (_FollowUpActions == null && App.CurrentUser != null)
                {
                    using (AURContext context = new AURContext())
                    {
                        // Follows the same lazy, user-gated, load-once rule as Locations.
                        _FollowUpActions = context.FollowUpActions.Select(x => new { ID = x.ID, Name = x.Name }).ToDictionary(x => x.ID, x => x.Name);
                    }
                }
                return _FollowUpActions;
            }
        }

        public Dictionary<long, string> InPatientStatuses
        {
            get
            {
                if (_InPatientStatuses == null && App.CurrentUser != null)
                {
                    using (AURContext context = new AURContext())
                    {
                        // Follows the same lazy, user-gated, load-once rule as Locations.
                        _InPatientStatuses = context.InPatientStatuses.Select(x => new { ID = x.ID, Name = x.Name }).ToDictionary(x => x.ID, x => x.Name);
                    }
                }
                return _InPatientStatuses;
            }
        }
    }

    public enum MessageDialogResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    public enum MessageDialogButtons
    {
        OK,
        OkCancel,
        YesNo,
        YesCancel
    }

    public enum MessageDialogImage
    {
        Information,
        Warning,
        Error,
        Question
    }

    public enum TwinCheck
    {
        None,
        First,
        Second,
        Both
    }

    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
