/*
 * Lets the user choose a culture from the four supported languages, shows sample numbers and a
 * date formatted in that culture, and on OK saves it and restarts the app. Combo entries pack the
 * culture name and display name around a unit separator, so the name can be split back out when
 * the selection changes. SetComboBoxSelection both narrows the list to one language and picks the
 * item. The SelectionChanged handler then records SelectedLanguageAnCulture, which OK writes to
 * LanguageData.LanguageSettingPath. Cancel closes the window without saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Spi4000App
{
    /// <summary>
    /// Interaction logic for LanguageSettingsWindow.xaml
    /// </summary>
    public partial class LanguageSettingsWindow : Window
    {
        /// <summary>
        /// Character 31 does not occur in culture names. It marks where the name ends, both for the
        /// exact match in SetComboBoxSelection and for the Split in SelectionChanged.
        /// </summary>
        private char UnitSeperator = (char)31;
        private List<string> ComboBoxDisplayList;
        private string SelectedLanguageAnCulture;
        private int Default_SelectedIndex = 0;

        public LanguageSettingsWindow()
        {
            // This starting value is what OK saves if the selection never changes.
            SelectedLanguageAnCulture = Spi4000App.Properties.Resources.Culture.Name;
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
            InitiateComboBox(SelectedLanguageAnCulture);
        }

        private void InitiateComboBox(string selectedCulture)
        {
            ComboBoxDisplayList = new List<string>();
            // AllCultures also returns neutral cultures such as "en" and the invariant culture.
            // The checks below drop both: the invariant culture has an empty name, and neutral
            // names lack the hyphen that IsUsedByApp needs.
            var cultures = System.Globalization.CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (CultureInfo culture in cultures)
            {
                if (!string.IsNullOrEmpty(culture.Name) && LanguageData.IsUsedByApp(culture.Name))
                {
                    // For example "en-US", then the separator, then three spaces and "English
                    // (United States)".
                    ComboBoxDisplayList.Add(string.Format("{0}{1}   {2}", culture.Name, UnitSeperator, culture.DisplayName));
                }
            }
            // Sorting the whole string orders entries by culture name, since the name comes first.
            ComboBoxDisplayList.Sort();
            SetComboBoxSelection(selectedCulture);
        }

        private void SetComboBoxSelection(string selectedCulture)
        {
            // Given "es-MX", the list is narrowed to entries starting with "es", and the index
            // points at "es-MX" within that narrowed list. If there is no exact match, the full
            // list is shown with the first "en-US" entry selected, or nothing (-1) if there is
            // none. The name must be at least two characters long, or Substring throws.
            Default_SelectedIndex = -1;
            if (!String.IsNullOrEmpty(selectedCulture))
            {
                List<string> tempLanguageAnCultureList = new List<string>();
                for (int i = 0; i < ComboBoxDisplayList.Count; i++)
                {
                    if (ComboBoxDisplayList[i].StartsWith(selectedCulture.Substring(0, 2)))
                    {
                        tempLanguageAnCultureList.Add(ComboBoxDisplayList[i]);
                        // Appending the separator makes this an exact name match, so "en-US"
                        // cannot match a longer name that begins with "en-US".
                        if (ComboBoxDisplayList[i].StartsWith(selectedCulture + UnitSeperator, StringComparison.Ordinal))
                        {
                            Default_SelectedIndex = tempLanguageAnCultureList.Count - 1;
                        }
                    }
                }
                CultureSelectionBox.ItemsSource = tempLanguageAnCultureList;
            }
            if (Default_SelectedIndex < 0)
            {
                for (int i = 0; i < ComboBoxDisplayList.Count; i++)
                {
                    if (ComboBoxDisplayList[i].StartsWith(LanguageData.EnglishDefault))
                    {
                        Default_SelectedIndex = i;
                        break;
                    }
                }
                CultureSelectionBox.ItemsSource = ComboBoxDisplayList;
            }
            // Changing the index raises SelectionChanged, which updates SelectedLanguageAnCulture
            // and the demo list. Index -1 leaves SelectedItem null, so the handler does nothing.
            CultureSelectionBox.SelectedIndex = Default_SelectedIndex;
            // The highlight follows the requested culture, not the item actually selected. A
            // fallback to English therefore still highlights the requested language's button.
            SetButtonBackgrounds(selectedCulture);
        }

        private void SetPageCulture(string cultureName)
        {
            // Names here come from GetCultures through the combo list, so the constructor accepts
            // them.
            var languageCulture = new CultureInfo(cultureName);
            List<string> demoStrings = new List<string>();
            double amount = 200000.99;
            double tempNumber = amount * -1.0;
            // N2 gives grouping and two decimals in the culture's style: 200,000.99 in en-US,
            // 200.000,99 in de-DE. The negated value shows that culture's negative sign form.
            demoStrings.Add(amount.ToString("N2", languageCulture));
            demoStrings.Add(tempNumber.ToString("N2", languageCulture));
            demoStrings.Add(DateTime.Now.ToString("G", languageCulture));
            DemoListview.ItemsSource = demoStrings;
        }

        private void SetButtonBackgrounds(string cultureName)
        {
            en.Background = Brushes.LightGray;
            es.Background = Brushes.LightGray;
            fr.Background = Brushes.LightGray;
            de.Background = Brushes.LightGray;
            // At most one button turns yellow. A name that matches none of the four prefixes
            // leaves all four gray.
            if (cultureName.StartsWith(LanguageData.EnglishDefaultWithOutCulture))
            {
                en.Background = Brushes.Yellow;
            }
            else if (cultureName.StartsWith(LanguageData.SpanishDefaultWithOutCulture))
            {
                es.Background = Brushes.Yellow;
            }
            else if (cultureName.StartsWith(LanguageData.FrenchDefaultWithOutCulture))
            {
                fr.Background = Brushes.Yellow;
            }
            else if (cultureName.StartsWith(LanguageData.GermanDefaultWithOutCulture))
            {
                de.Background = Brushes.Yellow;
            }
        }

        private void en_Click(object sender, RoutedEventArgs e)
        {
            SetComboBoxSelection(LanguageData.EnglishDefault);
        }

        private void es_Click(object sender, RoutedEventArgs e)
        {
            SetComboBoxSelection(LanguageData.SpanishDefault);
        }

        private void fr_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Sorry this is still in Beta.");
        }

        private void de_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Sorry this is still in Beta.");
        }

        private void CultureSelectionBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CultureSelectionBox.SelectedItem != null)
            {
                // Keeps only the culture name before the separator and drops the display text.
                SelectedLanguageAnCulture = CultureSelectionBox.SelectedItem.ToString().Split(new char[] { UnitSeperator })[0];
                SetPageCulture(SelectedLanguageAnCulture);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Saves the culture, then launches a new Spi4000App.exe beside this assembly and shuts
        /// this instance down. "/embedded" is passed only when App.ThisIsDallenoHardware is set.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CreateDirectory does nothing if the folder already exists. Any failure in these
                // steps goes to the catch before Shutdown runs.
                Directory.CreateDirectory(LanguageData.LanguageSettingDirectory);
                File.WriteAllText(LanguageData.LanguageSettingPath, SelectedLanguageAnCulture);

                // The new process starts from the folder holding this assembly, not from the
                // current working directory.
                var appPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                Process myProcess = new Process();
                myProcess.StartInfo.FileName = System.IO.Path.Combine(appPath, "Spi4000App.exe");
                myProcess.StartInfo.Arguments = (App.ThisIsDallenoHardware ? "/embedded" : "");
                myProcess.Start();

                // Shutdown runs only after Start succeeds, so a failed launch leaves this instance
                // running.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // The window stays open, so the user can try again.
                System.Windows.MessageBox.Show(ex.Message);
            };
        }
    }
}
