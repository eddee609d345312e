/*
 * Collects patient search criteria. On load it fills the category list from the patient records,
 * and the change handlers snapshot the controls into an AdvancedSearchArgs so the Find button is
 * enabled only while at least one criterion is set. AdvancedSearchArgs reads the controls
 * directly: it trims the text, splits the date into day, month and year parts that may each be
 * missing, and maps the gender check boxes to a Gender value. Find builds a fresh snapshot and
 * accepts only when it is not empty, and Reset clears every control.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for AdvancedSearchDialog.xaml
    /// </summary>
    public partial class AdvancedSearchDialog : AURDialog
    {
        public AdvancedSearchDialog()
        {
            InitializeComponent();
        }

        private void AURDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // ToList runs the query before the context is disposed at the end of the using block,
            // so it must stay inside it.
            using (AURContext db = new AURContext())
            {
                // Projecting into an anonymous type lets Distinct compare by category value, so
                // each category appears once, sorted by Name.
                var items = (from p in db.Patients
                             select new { Name = p.LastCategory }).Distinct().OrderBy(c => c.Name).ToList();
                comboCategory.ItemsSource = items;
            }
        }

        public TwinCheck Gender
        {
            get
            {
                // Both boxes are tested first, because the single-box checks below would otherwise
                // return First or Second when both are set.
                if (checkMale.IsChecked == true && checkFemale.IsChecked == true)
                    return TwinCheck.Both;
                if (checkMale.IsChecked == true)
                    return TwinCheck.First;
                if (checkFemale.IsChecked == true)
                    return TwinCheck.Second;
                return TwinCheck.None;
            }
        }

        private void FindButton_Click(object sender, RoutedEventArgs e)
        {
            // Разрешить поиск, если есть какое-либо значение.
            AdvancedSearchArgs args = new AdvancedSearchArgs(this);
            // An empty snapshot leaves the dialog open.
            if (!args.IsEmpty())
                this.Accept();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Reject();
        }

        private void ControlsChanged()
        {
            // Если ни одно из полей не заполнено, отключить кнопку "Найти".
            AdvancedSearchArgs args = new AdvancedSearchArgs(this);
            buttonFind.IsEnabled = !args.IsEmpty();
        }

        public void Reset()
        {
            textName.Clear();
            datebox1.Clear();
            textPostCode.Clear();
            comboCategory.SelectedIndex = -1;
            checkMale.IsChecked = false;
            checkFemale.IsChecked = false;
            System.Windows.Input.FocusManager.SetFocusedElement(this, this.textName);
        }


        #region UI event handlers

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ControlsChanged();
        }

        private void comboCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ControlsChanged();
        }

        private void check_Changed(object sender, RoutedEventArgs e)
        {
            ControlsChanged();
        }

        #endregion

    }
    /// <summary>
    /// The advanced search criteria as the dialog holds them; the date of birth is typed as
    /// dd/MM/yyyy and each of its parts may be left out.
    /// </summary>
    public class AdvancedSearchArgs
    {
        public AdvancedSearchArgs(AdvancedSearchDialog dlg)
        {
            Name = dlg.textName.Text.Trim();
            // The parts are positional, so "12//1980" splits into "12", "" and "1980". That gives
            // day 12, no month and year 1980.
            string[] date = dlg.datebox1.UnmaskedText.Split('/');
            DayOfBirth = DatePart(date, 0);
            MonthOfBirth = DatePart(date, 1);
            YearOfBirth = DatePart(date, 2);
            // SelectedValue is already set while SelectionChanged runs; Text is not.
            Category = dlg.comboCategory.SelectedValue as string ?? "";
            PostCode = dlg.textPostCode.Text.Trim();
            // Both boxes checked maps to Gender.Unknown, the same as neither, so in IsEmpty
            // checking both counts as no gender criterion.
            Gender = dlg.Gender == TwinCheck.First ? Gender.Male : dlg.Gender == TwinCheck.Second ? Gender.Female : Gender.Unknown;
        }

        public string Name { get; private set; }
        public int? DayOfBirth { get; private set; }
        public int? MonthOfBirth { get; private set; }
        public int? YearOfBirth { get; private set; }
        public string Category { get; private set; }
        public string PostCode { get; private set; }
        public Gender Gender { get; private set; }

        public bool IsEmpty()
        {
            // Returns true only when every criterion is blank or missing. One filled field is
            // enough to allow a search.
            return string.IsNullOrEmpty(Name) && !DayOfBirth.HasValue && !MonthOfBirth.HasValue && !YearOfBirth.HasValue
                && string.IsNullOrEmpty(Category) && string.IsNullOrEmpty(PostCode) && Gender == Gender.Unknown;
        }

        private static int? DatePart(string[] parts, int index)
        {
            int value;
            // An index past the end or a part that does not parse yields null. For example, "05"
            // with no slashes gives only day 5.
            return index < parts.Length && int.TryParse(parts[index].Trim(), out value) ? value : (int?)null;
        }
    }
}
