/*
 * Patient search page: SimpleSearch and AdvancedSearch each run a query on a separate task, turn
 * each matching row into a SearchResult, compute ages after the await, and bind the list to grid1
 * through its default collection view. That view is kept in SearchResults and carries
 * FilterMyPatients, which reads the checkMe box each time the view refreshes, so ticking the box
 * re-filters the rows without a new query. Double-clicking a row turns the selection highlight red
 * and raises the bubbling RecordSelected routed event with the row's ID. Losing focus or changing
 * the selection takes the red override away again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading.Tasks;

namespace CalraLix
{
    /// <summary>
    /// Flat row for the results grid, filled by the queries below; Age is not part of the query and
    /// is set afterwards from DateOfBirth.
    /// </summary>
    public class SearchResult
    {
        #region Properties
        public long ID { get; set; }
        /// <summary>
        /// Gives "Last, First" only when both parts are non-empty, and otherwise whichever part
        /// exists, trimmed: LastName " Smith " with FirstName null gives "Smith", and both null
        /// give an empty string.
        /// </summary>
        public string Name
        {
            get
            {
                return (this.LastName ?? string.Empty).Trim() +
                    (!string.IsNullOrEmpty(this.FirstName) && !string.IsNullOrEmpty(this.LastName) ? ", " + this.FirstName.Trim() : (this.FirstName ?? string.Empty).Trim());
            }
        }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public int? Age { get; set; }
        public string Hospital { get; set; }
        public string Category { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime? LastReview { get; set; }
        /// <summary>
        /// UserID and ModifiedUserID are what FilterMyPatients compares with the current user's ID
        /// when checkMe is ticked.
        /// </summary>
        public long? UserID { get; set; }
        public long? ModifiedUserID { get; set; }
        #endregion
    }



    /// <summary>
    /// Interaction logic for SearchPage.xaml
    /// </summary>
    public partial class SearchPage : AURPage
    {
        #region Fields

        /// <summary>
        /// Static, so every SearchPage shares one registration; it stays null until the first page
        /// is constructed.
        /// </summary>
        public static RoutedEvent RecordSelectedEvent;
        /// <summary>
        /// Null until a search completes, then replaced by the new view on each search.
        /// </summary>
        private ICollectionView _SearchResults;

        #endregion

        #region Properties

        public ICollectionView SearchResults
        {
            get
            {
                return this._SearchResults;
            }
            set
            {
                this._SearchResults = value;
            }
        }

        #endregion

        #region Constructors

        public SearchPage()
        {
            InitializeComponent();

            // EventManager rejects a second registration of the same name for the same owner type,
            // so only the first constructor registers.
            if (RecordSelectedEvent == null)
            {
                RecordSelectedEvent = EventManager.RegisterRoutedEvent("RecordSelected", RoutingStrategy.Bubble, typeof(RecordSelectedEventHandler), typeof(SearchPage));
            }
        }

        // Provide CLR accessors for the event 
        public event RecordSelectedEventHandler RecordSelected
        {
            // Handlers attach to this element's routed event, so they see the RaiseEvent in
            // grid1_MouseDoubleClick, and ancestors can handle it as it bubbles.
            add { AddHandler(RecordSelectedEvent, value); }
            remove { RemoveHandler(RecordSelectedEvent, value); }
        }

        #endregion

        #region Event Handlers

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        #endregion

        #region Simple Search

        /// <summary>
        /// Matches text as a prefix of first name, last name, address, post code or phone number,
        /// ordered by last then first name. Failures are logged and shown in an error dialog
        /// instead of being thrown, so the returned task still completes normally.
        /// </summary>
        public async Task SimpleSearch(string text)
        {
            App.Logger.Info(string.Format("Quick search: Text = \"{0}\"", text));

            try
            {
                List<SearchResult> patients = null;
                // The query runs on a separate task, and the code after the await fills and binds
                // the grid.
                await Task.Factory.StartNew(() =>
                {
                    // A new context per search, disposed once ToList has read all the rows.
                    using (AURContext context = new AURContext())
                    {
                        patients = (from p in context.Patients
                                    where
                                        p.FirstName.StartsWith(text) ||
                                        p.LastName.StartsWith(text) ||
                                        p.Address.StartsWith(text) ||
                                        p.PostCode.StartsWith(text) ||
                                        p.PhoneNumber.StartsWith(text)
                                    orderby p.LastName, p.FirstName
                                    select new SearchResult
                                    {
                                        // LastReview is the latest ReviewDate among the patient's
                                        // AURs whose NonAUR is false or null; the cast to
                                        // DateTime? lets Max yield null for a patient with no such
                                        // AURs instead of failing.
                                        ID = p.ID,
                                        FirstName = p.FirstName,
                                        LastName = p.LastName,
                                        DateOfBirth = p.DateOfBirth,
                                        Hospital = p.HospitalNumber,
                                        Category = p.LastCategory,
                                        Address = p.Address,
                                        PostCode = p.PostCode,
                                        PhoneNumber = p.PhoneNumber,
                                        LastReview = p.AURs.Where(a => a.NonAUR != true).Max(a => (DateTime?)a.ReviewDate),
                                        UserID = p.UserID,
                                        ModifiedUserID = p.ModifiedUserID
                                    }).ToList();
                    }
                });
                // If the query throws, the await rethrows it into the catch below, so patients is
                // set whenever this line runs.
                App.Logger.Info(string.Format("{0} patient(s) found", patients.Count));
                
                // Read once so every row is aged against the same day.
                DateTime Today = DateTime.Today;
                foreach (SearchResult p in patients)
                {
                    // Calculate age
                    if (p.DateOfBirth.HasValue)
                    {
                        // Starts from the year difference; Today.AddYears(-Age) is today's month
                        // and day in the birth year, so a birth date after it means this year's
                        // birthday is still to come and one is taken off: a difference of 24 with
                        // the birthday later in the year gives 23.
                        p.Age = Today.Year - p.DateOfBirth.Value.Year;
                        if (p.DateOfBirth.Value > Today.AddYears(-(p.Age.Value)))
                        {
                            p.Age--;
                        }
                    }
                }

                // The filter is attached before the view is bound, so the grid never gets the
                // unfiltered rows.
                this.SearchResults = CollectionViewSource.GetDefaultView(patients);
                this.SearchResults.Filter = new Predicate<object>(this.FilterMyPatients);

                this.grid1.ItemsSource = this.SearchResults;

                ICollectionView cvs = CollectionViewSource.GetDefaultView(this.grid1.ItemsSource);

                // Sorts the bound view by last then first name, the same order as the query;
                // Refresh applies the filter and the sort.
                cvs.SortDescriptions.Clear();
                cvs.SortDescriptions.Add(new SortDescription("LastName", ListSortDirection.Ascending));
                cvs.SortDescriptions.Add(new SortDescription("FirstName", ListSortDirection.Ascending));
                cvs.Refresh();

            }
            catch (Exception ex)
            {
                // A failed query leaves the grid with its previous results; the full exception
                // text goes to the dialog.
                App.Logger.Trace(ex, "Error while performing the simple search");
                MessageDialog.Error("Error", "An error occured while searching.", ex.ToString(), MessageDialogButtons.OK);
            }
        }
        #endregion

        #region Advanced Search

        /// <summary>
        /// Combines the criteria with AND, and an empty or null criterion matches everything.
        /// Gender.Unknown applies no gender filter, Male matches a stored Gender of true and Female
        /// one of false. Name is a prefix of first name, last name or address, Category must equal
        /// LastCategory exactly, and PostCode is a prefix of the stored post code.
        /// </summary>
        public async Task AdvancedSearch(AdvancedSearchArgs args)
        {
            App.Logger.Info(string.Format("Advanced search: Name = \"{0}\", DOB = \"{1}/{2}/{3}/\", Category = \"{4}\", PostCode = \"{5}\", Gender = \"{6}\"", args.Name, args.DayOfBirth, args.MonthOfBirth, args.YearOfBirth, args.Category, args.PostCode, args.Gender.ToString()));
            try
            {
                List<SearchResult> patients = null;
                await Task.Factory.StartNew(() =>
                {
                    using (AURContext context = new AURContext())
                    {
                        // Day, month and year of birth are each checked only when given, so a
                        // partial date works: YearOfBirth 1980 alone matches everyone born in 1980
                        // on any day and month. Once any part is given, patients with no
                        // DateOfBirth drop out.
                        patients = (from p in context.Patients
                                    where
                                        (
                                        (args.Gender == Gender.Unknown ||
                                        (args.Gender == Gender.Male && p.Gender == true) ||
                                        (args.Gender == Gender.Female && p.Gender == false))
                                    &&
                                        (string.IsNullOrEmpty(args.Name) ||
                                        (p.FirstName.StartsWith(args.Name) ||
                                        p.LastName.StartsWith(args.Name) ||
                                        p.Address.StartsWith(args.Name)))
                                    &&
                                        (
                                            ( !args.DayOfBirth.HasValue &&
                                             !args.MonthOfBirth.HasValue &&
                                             !args.YearOfBirth.HasValue
                                            ) ||
                                         (
                                             (!args.DayOfBirth.HasValue ||
                                             (p.DateOfBirth != null && ((DateTime)p.DateOfBirth).Day == args.DayOfBirth.Value)) &&
                                             (!args.MonthOfBirth.HasValue ||
                                             (p.DateOfBirth != null && ((DateTime)p.DateOfBirth).Month == args.MonthOfBirth.Value)) &&
                                             (!args.YearOfBirth.HasValue ||
                                             (p.DateOfBirth != null && ((DateTime)p.DateOfBirth).Year == args.YearOfBirth.Value))
                                         )
                                        )
                                    &&
                                    (string.IsNullOrEmpty(args.Category) || p.LastCategory == args.Category)
                                    &&
                                    (string.IsNullOrEmpty(args.PostCode) || p.PostCode.StartsWith(args.PostCode))
                                    )
                                    orderby p.LastName, p.FirstName
                                    select new SearchResult
                                    {
                                        // Same projection as SimpleSearch, LastReview included.
                                        ID = p.ID,
                                        FirstName = p.FirstName,
                                        LastName = p.LastName,
                                        DateOfBirth = p.DateOfBirth,
                                        Hospital = p.HospitalNumber,
                                        Category = p.LastCategory,
                                        Address = p.Address,
                                        PostCode = p.PostCode,
                                        PhoneNumber = p.PhoneNumber,
                                        LastReview = p.AURs.Where(a => a.NonAUR != true).Max(a => (DateTime?)a.ReviewDate),
                                        UserID = p.UserID,
                                        ModifiedUserID = p.ModifiedUserID
                                    }).ToList();
                    }
                });
                App.Logger.Info(string.Format("{0} patient(s) found", patients.Count));

                // Same age rule as in SimpleSearch.
                DateTime Today = DateTime.Today;
                foreach (SearchResult p in patients)
                {
                    // Calculate age
                    if (p.DateOfBirth.HasValue)
                    {
                        p.Age = Today.Year - p.DateOfBirth.Value.Year;
                        if (p.DateOfBirth.Value > Today.AddYears(-(p.Age.Value)))
                        {
                            p.Age--;
                        }
                    }
                }

                this.SearchResults = CollectionViewSource.GetDefaultView(patients);
                this.SearchResults.Filter = new Predicate<object>(this.FilterMyPatients);

                this.grid1.ItemsSource = this.SearchResults;

                ICollectionView cvs = CollectionViewSource.GetDefaultView(this.grid1.ItemsSource);
                // Unlike SimpleSearch, only LastName is a sort key here, so the view does not sort
                // by first name when last names are equal.
                cvs.SortDescriptions.Clear();
                cvs.SortDescriptions.Add(new SortDescription("LastName", ListSortDirection.Ascending));
                cvs.Refresh();
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "Error while performing the advanced search");
                MessageDialog.Error("Error", "An error occured while searching.", ex.ToString(), MessageDialogButtons.OK);
            }
        }

        #endregion

        private void grid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the double-click goes no further up the tree as a mouse event.
            e.Handled = true;
            // SelectedItem is null when no row is selected, and then nothing happens.
            SearchResult item = (SearchResult)this.grid1.SelectedItem;
            if (item != null)
            {
                // ResourceDictionary.Add rejects a key already present, so any earlier override is
                // removed first. Then UpdateLayout and App.DoEvents run before RecordSelected is
                // raised with the row's ID.
                this.grid1.Resources.Remove(SystemColors.HighlightBrushKey);
                this.grid1.Resources.Add(SystemColors.HighlightBrushKey, System.Windows.Media.Brushes.Red);
                this.grid1.UpdateLayout();
                App.DoEvents();
                RecordSelectedEventArgs args = new RecordSelectedEventArgs(RecordSelectedEvent, item.ID);
                this.RaiseEvent(args);
            }
        }

        private void grid1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Count > 0 only checks that the grid holds some resource; Remove with an absent key
            // leaves the dictionary as it was, and the system highlight brush applies again.
            if (this.grid1.Resources.Count > 0)
            {
                this.grid1.Resources.Remove(SystemColors.HighlightBrushKey);
                this.grid1.UpdateLayout();
            }
        }

        private void grid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same removal as on lost focus, so moving to another row drops the red highlight.
            if (this.grid1.Resources.Count > 0)
            {
                this.grid1.Resources.Remove(SystemColors.HighlightBrushKey);
                this.grid1.UpdateLayout();
            }

        }

        private void checkMe_Changed(object sender, RoutedEventArgs e)
        {
            // FilterMyPatients reads checkMe when it runs, so a Refresh is enough to apply the new
            // state. Before the first search there is no view to refresh.
            if (this.SearchResults != null)
            {
                this.SearchResults.Refresh();
            }
        }

        private bool FilterMyPatients(object item)
        {
            // IsChecked is a bool?, so an unticked or indeterminate box lets every row through.
            // When ticked, a row passes if its UserID or its ModifiedUserID equals
            // App.CurrentUser.ID.
            if (this.checkMe.IsChecked == true)
            {
                return ((SearchResult)item).UserID == App.CurrentUser.ID || ((SearchResult)item).ModifiedUserID == App.CurrentUser.ID;
            }
            else
            {
                return true;
            }
        }
    }
}
