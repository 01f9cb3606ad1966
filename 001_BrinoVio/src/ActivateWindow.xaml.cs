/*
 * Lets the user activate or deactivate a license from one window, showing either an activation
 * form or a deactivate panel depending on the premium flag. The form is prefilled from saved
 * settings and validated twice: live, by handlers that toggle warning labels, and again on OK. OK
 * saves the entries, then a named background thread calls the license helper and passes the result
 * back through the Dispatcher. Deactivation reads the serial from the license file in the common
 * application data folder, takes the same thread-and-Dispatcher path, and deletes that file on
 * success.
 */
namespace BrinoVio
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Text.RegularExpressions;
    using System.Windows.Threading;
    using LicHelper;

    public partial class ActivateWindow
    {
        private string country;
        /// <summary>
        /// Set true only after a successful deactivation and license file handling, just before the
        /// window closes; it is public, so it can be read after closing.
        /// </summary>
        public bool isDeactivated;
        /// <summary>
        /// Stays empty unless activation returns OkActivated or OkReactivated; it then holds the
        /// license text returned by the helper.
        /// </summary>
        public string resultLicContent = string.Empty;

        public ActivateWindow()
        {
            this.InitializeComponent();
            // Premium mode shows only the deactivate panel, and the form setup and field handlers
            // below are skipped entirely.
            if (MainWindow.MainSettings.Premium)
            {
                this.ActivateGrid.Visibility = Visibility.Hidden;
                this.DeactivateGrid.Visibility = Visibility.Visible;
            }
            else
            {
                this.ActivateGrid.Visibility = Visibility.Visible;
                this.DeactivateGrid.Visibility = Visibility.Hidden;

                this.CountryComboBox.ItemsSource = StaticClass.GetCountriesList();
                this.NameTextBox.Text = BrinoVio.Properties.Settings.Default.ActivateUser;
                this.EmailTextBox.Text = BrinoVio.Properties.Settings.Default.ActivateMail;
                this.CityTextBox.Text = BrinoVio.Properties.Settings.Default.ActivateCity;
                this.CompanyTextBox.Text = BrinoVio.Properties.Settings.Default.ActivateCompany;

                // The saved value is the item Tag stored by OkClick, not the display text, so
                // items are matched on Tag.
                foreach (ComboBoxItem item in this.CountryComboBox.Items)
                {
                    if (item.Tag != null && item.Tag.ToString() == BrinoVio.Properties.Settings.Default.ActivateCountry)
                    {
                        this.CountryComboBox.SelectedItem = item;
                        break;
                    }
                }

                // Index 0 is the placeholder entry that validation rejects, so a missing or
                // unmatched saved country falls back to it and the user must choose one.
                if (this.CountryComboBox.SelectedIndex < 0)
                {
                    this.CountryComboBox.SelectedIndex = 0;
                }

                // Handlers are attached only after prefilling, so setting Text and SelectedItem
                // above does not run them; the labels keep their markup visibility until the user
                // edits a field.
                this.CountryComboBox.SelectionChanged += new SelectionChangedEventHandler(this.CountryComboBox_SelectionChanged);
                this.NameTextBox.TextChanged += new TextChangedEventHandler(this.NameTextBox_TextChanged);
                this.CityTextBox.TextChanged += new TextChangedEventHandler(this.CityTextBox_TextChanged);
                this.CompanyTextBox.TextChanged += new TextChangedEventHandler(this.CompanyTextBox_TextChanged);
                this.SerialNumberTextBox.TextChanged += new TextChangedEventHandler(this.SerialNumberTextBox_TextChanged);
                this.EmailTextBox.TextChanged += new TextChangedEventHandler(this.EmailTextBox_TextChanged);
            }
        }

        /// <summary>
        /// Trimmed text is tested, so surrounding spaces neither make a valid address fail nor make
        /// blank input pass.
        /// </summary>
        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.IsValidEmail(this.EmailTextBox.Text.Trim()))
            {
                this.EmailLabel.Visibility = Visibility.Hidden;
            }
            else
            {
                this.EmailLabel.Visibility = Visibility.Visible;
            }
        }

        private void SerialNumberTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.SerialNumberTextBox.Text.Trim()))
            {
                this.SerialNumberLabel.Visibility = Visibility.Visible;
            }
            else
            {
                this.SerialNumberLabel.Visibility = Visibility.Hidden;
            }
        }

        private void CompanyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.CompanyTextBox.Text.Trim()))
            {
                this.CompanyLabel.Visibility = Visibility.Visible;
            }
            else
            {
                this.CompanyLabel.Visibility = Visibility.Hidden;
            }
        }

        private void CityTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.CityTextBox.Text.Trim()))
            {
                this.CityLabel.Visibility = Visibility.Visible;
            }
            else
            {
                this.CityLabel.Visibility = Visibility.Hidden;
            }
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.NameTextBox.Text.Trim()))
            {
                this.NameLabel.Visibility = Visibility.Visible;
            }
            else
            {
                this.NameLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Uses the same placeholder rule as OkClick: index 0 counts as no country chosen.
        /// </summary>
        private void CountryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.CountryComboBox.SelectedIndex == 0)
            {
                this.CountryLabel.Visibility = Visibility.Visible;
            }
            else
            {
                this.CountryLabel.Visibility = Visibility.Hidden;
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Each check runs even after an earlier one fails, so every invalid field shows its
            // label in one click rather than one per attempt.
            bool canActivate = true;

            try
            {
                if (this.CountryComboBox.SelectedIndex == 0)
                {
                    this.CountryLabel.Visibility = Visibility.Visible;
                    canActivate = false;
                }

                if (String.IsNullOrEmpty(this.NameTextBox.Text.Trim()))
                {
                    this.NameLabel.Visibility = Visibility.Visible;
                    canActivate = false;
                }

                if (String.IsNullOrEmpty(this.EmailTextBox.Text.Trim()))
                {
                    this.EmailLabel.Visibility = Visibility.Visible;
                    canActivate = false;
                }

                if (!this.IsValidEmail(this.EmailTextBox.Text.Trim()))
                {
                    this.EmailLabel.Visibility = Visibility.Visible;
                    canActivate = false;
                }

                if (String.IsNullOrEmpty(this.CompanyTextBox.Text.Trim()))
                {
                    this.CompanyLabel.Visibility = Visibility.Visible;
                    canActivate = false;
                }

                if (String.IsNullOrEmpty(this.CityTextBox.Text.Trim()))
                {
                    this.CityLabel.Visibility = Visibility.Visible;
                    canActivate = false;
                }

                if (String.IsNullOrEmpty(this.SerialNumberTextBox.Text.Trim()))
                {
                    this.SerialNumberLabel.Visibility = Visibility.Visible;
                    canActivate = false;
                }

                if (!canActivate)
                {
                    return;
                }

                // IsChecked is a nullable bool; comparing with true treats the null state as not
                // subscribed.
                bool isSubscribe = this.SubscribeCheckBox.IsChecked == true;

                // Dashes are removed before sending, so "ABCD-1234" is passed as "ABCD1234".
                string serialNumber = this.SerialNumberTextBox.Text.Trim().Replace("-", "");
                string name = this.NameTextBox.Text.Trim();
                string mail = this.EmailTextBox.Text.Trim();
                string company = this.CompanyTextBox.Text.Trim();
                // land is the item Tag, which is saved to settings; country is its Content text,
                // and that display text is what the thread receives in the parameter named land.
                string land = ((ComboBoxItem)this.CountryComboBox.SelectedItem).Tag.ToString();
                string country = ((ComboBoxItem)this.CountryComboBox.SelectedItem).Content.ToString();
                string city = this.CityTextBox.Text.Trim();

                // Entries are saved before the activation attempt, so they are restored next time
                // even if activation fails.
                BrinoVio.Properties.Settings.Default.ActivateUser = name;
                BrinoVio.Properties.Settings.Default.ActivateMail = mail;
                BrinoVio.Properties.Settings.Default.ActivateCity = city;
                BrinoVio.Properties.Settings.Default.ActivateCompany = company;
                BrinoVio.Properties.Settings.Default.ActivateCountry = land;
                BrinoVio.Properties.Settings.Default.Save();

                // Every value is copied into locals above because the worker thread cannot read
                // WPF controls; WaitingGrid stays visible until ActivationBody hides it through
                // the Dispatcher.
                this.WaitingGrid.Visibility = Visibility.Visible;
                Thread activatingTh = new Thread(() =>
                {
                    this.ActivationBody(serialNumber, name, mail, company, country, city, isSubscribe);
                })
                {
                    Name = "Activation"
                };
                activatingTh.Start();
            }
            catch (Exception)
            {
                CustomMessage.Display(BrinoVio.Properties.Resources.ActivateError, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Runs on the Activation thread, where the helper call blocks; all UI changes are
        /// marshalled back with Dispatcher.Invoke.
        /// </summary>
        private void ActivationBody(string serialNumber, string name, string mail, string company, string land, string city, bool isSubscribe)
        {
            try
            {
                string licContent;
                MLicHelper.eActivateResult result = MLicHelper.Activate(
                    serialNumber,
                    name,
                    mail,
                    company,
                    land,
                    city,
                    isSubscribe,
                    out licContent);

                // A message is shown for every result, failures included; only the two Ok results
                // switch panels, keep the license text, set ColorSetting to "False" and close the
                // window.
                Dispatcher.Invoke(new Action(() =>
                {
                    CustomMessage.Display(this.ActivateResultToString(result), Window.GetWindow(this));
                    this.WaitingGrid.Visibility = Visibility.Hidden;
                    if (result == MLicHelper.eActivateResult.OkActivated || result == MLicHelper.eActivateResult.OkReactivated)
                    {
                        this.ActivateGrid.Visibility = Visibility.Hidden;
                        this.DeactivateGrid.Visibility = Visibility.Visible;
                        this.resultLicContent = licContent;
                        BrinoVio.Properties.Settings.Default.ColorSetting = "False";
                        BrinoVio.Properties.Settings.Default.Save();

                        this.Close();
                    }
                }));
            }
            catch (Exception)
            {
                // If the helper throws, the overlay is hidden and a generic error shown, leaving
                // the form open for another try.
                Dispatcher.Invoke(new Action(() =>
                {
                    this.WaitingGrid.Visibility = Visibility.Hidden;
                    CustomMessage.Display(Properties.Resources.ActivateError, Window.GetWindow(this));
                }));
            }
        }

        /// <summary>
        /// A result without a case here yields an empty message string.
        /// </summary>
        private string ActivateResultToString(MLicHelper.eActivateResult result)
        {
            string resultString = "";
            switch (result)
            {
                case MLicHelper.eActivateResult.FailedDeactivationPending:
                    resultString = Properties.Resources.FailedDeactivationPending;
                    break;
                case MLicHelper.eActivateResult.FailedNetworkError:
                    resultString = Properties.Resources.FailedNetworkError;
                    break;
                case MLicHelper.eActivateResult.FailedWrongArgs:
                    resultString = Properties.Resources.FailedWrongArgs;
                    break;
                case MLicHelper.eActivateResult.FailedWrongSerial:
                    resultString = Properties.Resources.FailedWrongSerial;
                    break;
                case MLicHelper.eActivateResult.OkActivated:
                    resultString = Properties.Resources.OkActivated;
                    break;
                case MLicHelper.eActivateResult.OkReactivated:
                    resultString = Properties.Resources.OkReactivated;
                    break;
                default:
                    break;
            }

            return resultString;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DeactivateClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The path is CommonApplicationData\BrinoVio\License.dtl, the same file
                // DeactivateBody deletes after success.
                string commonAppDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrinoVio");
                string licFilePath = Path.Combine(commonAppDataFolderPath, "License.dtl");

                string serialNumber = "";
                if (File.Exists(licFilePath))
                {
                    try
                    {
                        string licContent = File.ReadAllText(licFilePath);
                        // The lazy group stops at the first closing brace: for
                        // "License.SerialNumber={AB-12}", the match is that whole text.
                        string pattern = "License.SerialNumber={(.+?)}";

                        Regex rgx = new Regex(pattern);

                        string serialStr = rgx.Match(licContent).Value;

                        // Continuing the example, the prefix is cut to "AB-12}", the brace dropped
                        // to "AB-12", then dashes removed to "AB12". With no match, Value is empty
                        // and Substring throws; the empty catch leaves serialNumber empty and
                        // deactivation still goes ahead.
                        serialStr = serialStr.Substring("License.SerialNumber={".Length).Replace("}", "").Replace("-", "");
                        serialNumber = serialStr;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Without a license file there is no serial to send, so the wrong-args message
                    // is shown and no thread starts.
                    CustomMessage.Display(Properties.Resources.DeFailedWrongArgs, Window.GetWindow(this));
                    return;
                }

                this.WaitingGrid.Visibility = Visibility.Visible;
                Thread activatingTh = new Thread(() =>
                {
                    this.DeactivateBody(serialNumber);
                })
                {
                    Name = "Deactivation"
                };
                activatingTh.Start();
            }
            catch (Exception)
            {
                CustomMessage.Display(BrinoVio.Properties.Resources.DeactivateError, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Runs on the Deactivation thread; the result message is shown for any result, and only
        /// OkDeactivated goes on to delete the file and reset the window.
        /// </summary>
        private void DeactivateBody(string serialNumber)
        {
            MLicHelper.eDeActivateResult result = MLicHelper.Deactivate(serialNumber);

            Dispatcher.Invoke(new Action(() =>
            {
                CustomMessage.Display(this.DeactivateResultToString(result), Window.GetWindow(this));
                this.WaitingGrid.Visibility = Visibility.Hidden;
            }));

            if (result == MLicHelper.eDeActivateResult.OkDeactivated)
            {
                string commonAppDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrinoVio");

                string licFilePath = Path.Combine(commonAppDataFolderPath, "License.dtl");
                // If the file is already gone, deletion is skipped and the window still switches
                // back to the activation form.
                if (File.Exists(licFilePath))
                {
                    try
                    {
                        File.Delete(licFilePath);
                    }
                    catch (Exception)
                    {
                        // A failed delete reports the error and returns before the state change,
                        // so isDeactivated stays false and the window stays open.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            CustomMessage.Display(BrinoVio.Properties.Resources.DeactivateError, Window.GetWindow(this));
                        }));
                        return;
                    }
                }

                // ColorSetting becomes "True", the counterpart of the "False" written on
                // activation.
                Dispatcher.Invoke(new Action(() =>
                {
                    this.ActivateGrid.Visibility = Visibility.Visible;
                    this.DeactivateGrid.Visibility = Visibility.Hidden;
                    this.isDeactivated = true;
                    BrinoVio.Properties.Settings.Default.ColorSetting = "True";
                    BrinoVio.Properties.Settings.Default.Save();
                    this.Close();
                }));
            }
        }

        private string DeactivateResultToString(MLicHelper.eDeActivateResult result)
        {
            string resultString = "";
            switch (result)
            {
                case MLicHelper.eDeActivateResult.FailedNetworkError:
                    resultString = Properties.Resources.DeFailedNetworkError;
                    break;
                case MLicHelper.eDeActivateResult.FailedNotActivated:
                    resultString = Properties.Resources.DeFailedNotActivated;
                    break;
                case MLicHelper.eDeActivateResult.FailedWrongArgs:
                    resultString = Properties.Resources.DeFailedWrongArgs;
                    break;
                case MLicHelper.eDeActivateResult.FailedWrongHwID:
                    resultString = Properties.Resources.DeFailedWrongHwID;
                    break;
                case MLicHelper.eDeActivateResult.FailedWrongSerial:
                    resultString = Properties.Resources.DeFailedWrongSerial;
                    break;
                case MLicHelper.eDeActivateResult.OkDeactivated:
                    resultString = Properties.Resources.OkDeactivated;
                    break;
                case MLicHelper.eDeActivateResult.FailedWrongChecksum:
                    // This result has no resource of its own, so the enum name is appended, giving
                    // the DeactivateError text followed by " FailedWrongChecksum".
                    resultString = Properties.Resources.DeactivateError + " " + result;
                    break;
                default:
                    break;
            }

            return resultString;
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                return Regex.IsMatch(email,
                    @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
                    RegexOptions.IgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
