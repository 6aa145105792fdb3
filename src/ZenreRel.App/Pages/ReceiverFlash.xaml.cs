/*
 * Drives a WPF page that provisions a batch of receiver boards for a chosen site. Site data
 * arrives through the IxvadorBadgeSites setter, which fills the combo box. Provision_Click reads
 * and checks the form through GetConfigurationValues and ValidateFields, asks for confirmation,
 * saves settings, and has the board configuration manager build a list of configurations. Each
 * configuration goes to ConfigureBoard, which writes config.json, flashes the board over the COM
 * port through the PowerShell manager, posts the configuration to the admin API and archives the
 * JSON. The two managers are static and shared by every page instance, and PowerShell status
 * messages are marshalled onto the UI thread into the log box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZenreRel.Business;
using ZenreRel.Business.Helpers;
using ZenreRel.Types;
using ValidationResult = ZenreRel.Types.ValidationResult;

namespace ZenreRel.App.Pages
{
    /// <summary>
    /// Interaction logic for ReceiverFlash.xaml
    /// </summary>
    public partial class ReceiverFlash : Page
    {
        // 32-byte AES key; supply the real value
        private static readonly byte[] EncryptionKey = new byte[32];

        /// <summary>
        /// Static so that ConfigureBoard, itself static and run on a thread-pool thread, can reach
        /// both managers without a page instance.
        /// </summary>
        private static PowerShellManager _powerShellManager = new PowerShellManager();
        private static BoardConfigurationManager _boardConfigurationManager = new BoardConfigurationManager();

        /// <summary>
        /// Null until IxvadorBadgeSites is set; ValidateFields searches this list for the selected
        /// site by name.
        /// </summary>
        private List<Site> _sites = null;

        /// <summary>
        /// Write-only: storing the list and binding it to the combo box happen together, so
        /// validation searches the same sites the user picked from.
        /// </summary>
        public List<Site> IxvadorBadgeSites { set { _sites = value; LoadSites(value); } }

        public ReceiverFlash()
        {
            InitializeComponent();
            // Each constructed page adds its own handler to the shared static manager's event, so
            // status messages from a flash reach this page's log.
            _powerShellManager.PowerShellStatusUpdate += _powerShellManager_PowerShellStatusUpdate;

            // Prefills the COM port with the value SaveSettings last wrote to the settings file.
            var settings = Utilities.GetSettings();
            ComPortTextBox.Text = settings.ComPort;
        }

        private void LoadSites(List<Site> sites)
        {
            // Sorted by siteName for display; ValidateFields later matches the combo box text
            // against siteName, so the displayed name is what identifies the site.
            SiteComboBox.ItemsSource = sites.OrderBy(s => s.siteName);
            SiteComboBox.DisplayMemberPath = "siteName";
            SiteComboBox.SelectedValuePath = "siteID";
        }

        private void _powerShellManager_PowerShellStatusUpdate(object source, FlashEventArgs args)
        {
            // The event can fire off the UI thread while the flash runs inside Task.Run, so the
            // text box is touched only through Dispatcher.Invoke; the synchronous redraw lets each
            // line appear while flashing is still under way.
            Dispatcher.Invoke(() =>
            {
                InfoTextBox.AppendText(Environment.NewLine + args.Message);
                Utilities.SynchronouslyRedraw(this);
            });
        }

        private async void Provision_Click(object sender, RoutedEventArgs e)
        {
            //reset red label (error) back to black
            lblSite.Foreground = System.Windows.Media.Brushes.Black;
            lblNumberReceivers.Foreground = System.Windows.Media.Brushes.Black;
            lblStartingReceiver.Foreground = System.Windows.Media.Brushes.Black;
            lblWiFiSSID.Foreground = System.Windows.Media.Brushes.Black;
            lblPassword.Foreground = System.Windows.Media.Brushes.Black;
            lblComPort.Foreground = System.Windows.Media.Brushes.Black;

            //validate
            var config = GetConfigurationValues();
            // ValidateFields stops at its first failing check, so each submit turns at most one
            // label red and shows one message.
            if (!config.IsValid)
            {
                MessageBox.Show($"{config.ValidationMessage} Please fix the options and re submit.", "Submission is not valid", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                lblTitle.Text = $"{config.ValidationMessage} Please fix the options and re submit.";
                return;
            }

            // Shows the validated values, including the site's MQTT topic and MAC prefix, so the
            // user can back out before anything is saved or flashed.
            var confirm = MessageBox.Show("Are the following settings correct?" +
                $"\n Site: {config.Site.siteName}" +
                $"\n Mqtt Topic: {config.Site.mqttTopic}" +
                $"\n Mac Prefix: {config.Site.macPrefix}" +
                $"\n # of Receivers: {config.NumberOfReceivers}" +
                $"\n Starting Receiver: {config.StartingReceiverNumber}" +
                $"\n WiFi SSID: {config.WifiSsid}" +
                $"\n WiFi Password: {config.WifiPassword}" +
                $"\n COM Port: {config.Settings.ComPort}" +
                $"\n Is PoE: {config.IsPoe}", 
                "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (confirm != MessageBoxResult.Yes)
                return;

            //save the settings
            ProvisionButton.IsEnabled = false;
            // Settings are saved before any board is touched, so the COM port is kept even if
            // creating configurations or flashing fails later.
            SaveSettings(config);

            List<BoardConfiguration> configurations = new List<BoardConfiguration>();

            //create board data
            try
            {
                // If creation throws, the list stays empty, the loop below does nothing, and the
                // button is re-enabled with the error left in the log.
                configurations = await _boardConfigurationManager.CreateConfigurations(config);
            }
            catch (Exception ex)
            {
                InfoTextBox.Text = $"Cannot create board configuration {ex}..." + Environment.NewLine;
            }

            // Boards run in list order. With 3 configurations, boards 1 and 2 each end in a Yes/No
            // prompt after a 2-second pause, and board 3 ends in the final summary box.
            foreach (var configuration in configurations)
            {
                Dispatcher.Invoke(() =>
                {
                    // Assigning Text rather than appending clears the log at the start of each
                    // board.
                    InfoTextBox.Text = "Starting board configuration " + configuration.ReceiverMac + "..." + Environment.NewLine;
                    imgSpinner.Visibility = Visibility.Visible;
                });

                //flash, set settings, upload config
                var progress = new Progress<string>(s =>
                {
                    // Progress<string> was created here on the UI thread, so reports from
                    // ConfigureBoard's worker thread are posted back to it and can touch the text
                    // box directly.
                    InfoTextBox.AppendText(s + string.Empty);
                });

                // ConfigureBoard runs on a thread-pool thread so its sleeps, the flash and the
                // blocking Wait do not freeze the page. Each board's work finishes before the loop
                // moves on, so boards are done one at a time. A failed board ends the batch.
                try
                {
                    await Task.WhenAll(Task.Run(() => { ConfigureBoard(progress, configuration); }));
                }
                catch (Exception ex)
                {
                    // GetBaseException reaches the innermost exception, for example one wrapped by
                    // the blocking Wait inside ConfigureBoard.
                    InfoTextBox.AppendText(Environment.NewLine + $"Cannot configure board {configuration.ReceiverMac} {ex.GetBaseException().Message}...");
                    imgSpinner.Visibility = Visibility.Hidden;
                    break;
                }

                Dispatcher.Invoke(() =>
                {
                    InfoTextBox.AppendText("Board configuration complete " + configuration.ReceiverMac + "...");
                    // IndexOf is zero-based, so one is added; the second of five boards shows "(2
                    // of 5)".
                    lblTitle.Text = $"Board {configuration.ReceiverMac} Configuration Complete! ({configurations.IndexOf(configuration) + 1} of {configurations.Count})";
                    imgSpinner.Visibility = Visibility.Hidden;
                });

                //delay so the user can see output and message boxes will not interrupt UI updates
                if (configurations.Count == configurations.IndexOf(configuration) + 1)
                {
                    // On the last board the summary reports the requested NumberOfReceivers, not
                    // how many configurations were processed.
                    await Task.Delay(2000);
                    MessageBox.Show($"Configuration for {config.NumberOfReceivers} boards is complete.", "Operation Complete", MessageBoxButton.OK,
                        MessageBoxImage.Question);
                    break;
                }

                await Task.Delay(2000);
                MessageBoxResult result = MessageBox.Show($"Configuration for board {configuration.ReceiverMac} is complete. Would you " +
                    $"like to configure the next board?",
                    "Operation Complete", MessageBoxButton.YesNo, MessageBoxImage.Question);

                // Only Yes continues; closing the box gives None or Cancel, which stops the batch
                // like No.
                if (result == MessageBoxResult.No || result == MessageBoxResult.None || result == MessageBoxResult.Cancel)
                    break;
            }

            // Reached after every break, after a finished list, and when no configurations were
            // created.
            ProvisionButton.IsEnabled = true;
        }

        private void SaveSettings(ValidationResult config)
        {
            try
            {
                var encryptionHelper = new AesHelper(EncryptionKey);

                //update settings
                var settings = Utilities.GetSettings();
                settings.ComPort = config.Settings.ComPort;
                // The three stored credentials pass through EncryptToString before the file is
                // rewritten; the COM port is the only value taken from the form.
                settings.MqttSettings.MqttUser = encryptionHelper.EncryptToString(settings.MqttSettings.MqttUser, true);
                settings.MqttSettings.MqttPassword = encryptionHelper.EncryptToString(settings.MqttSettings.MqttPassword, true);
                settings.VconSettings.VconToken = encryptionHelper.EncryptToString(settings.VconSettings.VconToken, true);
                // Overwrites settings.json in the root folder. Any failure in reading, encrypting
                // or writing goes to the catch below, and provisioning still continues.
                File.WriteAllText(UtilityHelper.RootFolder + "\\settings.json", UtilityHelper.SerializeJson(settings));
         
            }
            catch (Exception ex)
            {
                // Shown in a box, since the log is cleared when the first board starts.
                MessageBox.Show($"Cannot save settings.json {ex.Message}", "Application Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private ValidationResult GetConfigurationValues()
        {
            // Text fields are trimmed, and the site is taken by its displayed text rather than
            // SelectedValue. A null IsChecked counts as not PoE.
            var configSubmission = new BoardConfigurationView()
            {
                SiteName = SiteComboBox.Text,
                NumberOfReceivers = ReceiversTextBox.Text.Trim(),
                StartingReceiverNumber = StartingReceiverTextBox.Text.Trim(),
                WifiSsid = WifiSsidTextBox.Text.Trim(),
                WifiPassword = WifiPasswordTextBox.Text.Trim(),
                IsPoe = PoeCheckBox.IsChecked.GetValueOrDefault(),
                ComPort = ComPortTextBox.Text.Trim()
            };

            return ValidateFields(configSubmission);
        }

        private ValidationResult ValidateFields(BoardConfigurationView configSubmission)
        {
            var ssid = configSubmission.WifiSsid;
            var password = configSubmission.WifiPassword;
            var receiverNumberOfBoards = configSubmission.NumberOfReceivers;
            var startingReceiverNumber = configSubmission.StartingReceiverNumber;

            // TryParse leaves 0 on failure, which the range checks below also reject; an empty box
            // gives false and 0.
            bool isNumberOfReceivers = int.TryParse(receiverNumberOfBoards, out int numberOfReceivers);
            bool isStartingReceiverNo = int.TryParse(startingReceiverNumber, out int startingReceiverNo);
            var settings = Utilities.GetSettings();

            // Exact, case-sensitive match on siteName; if two sites share a name, the first in the
            // list is used.
            Site selectedSite = _sites.FirstOrDefault(s => s.siteName.Equals(configSubmission.SiteName));

            if (selectedSite == null)
            {
                lblSite.Foreground = System.Windows.Media.Brushes.Red;
                return new ValidationResult() { IsValid = false, ValidationMessage = "Please select a site." };
            }
            // No label turns red here, because the missing value is in the site's stored data, not
            // in a form field.
            if (string.IsNullOrEmpty(selectedSite.mqttTopic))
            {
                return new ValidationResult() { IsValid = false, ValidationMessage = "MQTT Topic is not found. Please update admin site settings." };
            }

            if (!isNumberOfReceivers || numberOfReceivers < 1 || numberOfReceivers > 100)
            {
                lblNumberReceivers.Foreground = System.Windows.Media.Brushes.Red;
                return new ValidationResult() { IsValid = false, ValidationMessage = "Number of Receivers is invalid. Must be between 1 and 100." };
            }

            if (!isStartingReceiverNo || startingReceiverNo < 1 || startingReceiverNo > 9999)
            {
                lblStartingReceiver.Foreground = System.Windows.Media.Brushes.Red;
                return new ValidationResult() { IsValid = false, ValidationMessage = "Starting Receiver Number is invalid. Must be between 1 and 9999." };
            }

            // SSID and password are required only when PoE is unchecked; with PoE on, empty values
            // pass through to the result.
            if (string.IsNullOrEmpty(ssid) && !configSubmission.IsPoe)
            {
                lblWiFiSSID.Foreground = System.Windows.Media.Brushes.Red;
                return new ValidationResult() { IsValid = false, ValidationMessage = "WiFi SSID is invalid." };
            }

            if (string.IsNullOrEmpty(password) && !configSubmission.IsPoe)
            {
                lblPassword.Foreground = System.Windows.Media.Brushes.Red;
                return new ValidationResult() { IsValid = false, ValidationMessage = "WifFi Password is invalid." };
            }

            // Checked after the form fields, so a missing settings file is reported only when
            // every field is valid.
            if (settings == null)
                return new ValidationResult() { IsValid = false, ValidationMessage = "Settings file not found." };

            // The entered COM port is placed on the freshly loaded settings object, which travels
            // in the result as Settings; Provision_Click reads config.Settings.ComPort for the
            // confirmation box and SaveSettings.
            settings.ComPort = configSubmission.ComPort;


            return new ValidationResult()
            {
                IsValid = true,
                NumberOfReceivers = numberOfReceivers,
                StartingReceiverNumber = startingReceiverNo,
                MqttTopic = selectedSite.mqttTopic,
                MacPrefix = selectedSite.macPrefix,
                WifiSsid = ssid,
                WifiPassword = password,
                IsPoe = configSubmission.IsPoe,
                Settings = settings,
                Site = selectedSite
            };
        }

        public static void ConfigureBoard(IProgress<string> progress, BoardConfiguration config)
        {
            ReceiverManager receiverManager = new ReceiverManager();

            //create config.json
            string configJson = null;
            // IsPoe picks which JSON layout the manager produces; the same string is then written,
            // posted and archived.
            if(config.IsPoe)
            {
                configJson = _boardConfigurationManager.GetPoEConfigAsJson(config);
            }
            else
            {
                configJson = _boardConfigurationManager.GetWiFiConfigAsJson(config);
            }
            // config.json in the CLI folder is shared by every board and overwritten on each call.
            File.WriteAllText(UtilityHelper.CLIFolder + "\\config.json", configJson);

            var result = _powerShellManager.FlashBoard(config.Settings.ComPort);
            // Each line of standard error is reported with a half-second gap. These lines are only
            // reported; the method still goes on to save the configuration.
            if(result.StandardError != null)
            {
                foreach (var err in result.StandardError)
                {
                    Thread.Sleep(500);
                    progress.Report(err);
                }
            }

            
            var receiverConfig = new ZenreRel.Types.ReceiverConfig()
            {
                ReceiverMAC = config.ReceiverMac,
                SiteID = config.Site.siteID,
                ReceiverConfigJson = configJson,
                IsPoe = config.IsPoe
            };

            // Wait blocks this worker thread until the API call ends. If the call fails, the
            // exception stops the batch in Provision_Click before the archive copy is written.
            receiverManager.SaveReceiverConfiguration(receiverConfig,
                Utilities.GetSettings().AdminApiUrl).Wait();

            //save for posterity
            File.WriteAllText(UtilityHelper.CLIArchiveFolder + "\\" + config.Site.siteName + "-" + config.DeviceName + "-" + (config.IsPoe ? "poe" : "wifi") + ".json", configJson);
        }

        //only allow number
        private void ReceiversTextBox_PreviewTextInput(Object sender, TextCompositionEventArgs e)
        {
            // Checks only the last character of the composed text, and drops it by marking the
            // event handled. ValidateFields still parses the value, so a non-number that gets in
            // is rejected there.
            if (!Char.IsDigit(e.Text, e.Text.Length - 1))
                e.Handled = true;
        }

        //only allow number
        private void StartingReceiverTextBox_PreviewTextInput(Object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsDigit(e.Text, e.Text.Length - 1))
                e.Handled = true;
        }

        private void InfoTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest log line in view as text is appended or replaced.
            InfoTextBox.ScrollToEnd();
        }
    }
}
