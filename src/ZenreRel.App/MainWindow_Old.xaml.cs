/*
 * Runs the board-provisioning window. On construction it shows a splash screen while sites load in
 * the background and the firmware file downloads. "Program Boards" then reads and validates the
 * form against the loaded sites, asks the user to confirm, builds one configuration per board, and
 * flashes and registers each board in turn on a worker thread. Flash status lines from the shared
 * PowerShell manager are appended to the info box on the UI thread. Sites must finish loading
 * before validation can succeed, because the site lookup depends on them.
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
using ZenreRel.Business.Services;
using ZenreRel.Types;
using ValidationResult = ZenreRel.Types.ValidationResult;
using File = System.IO.File;

namespace ZenreRel.App
{
    /// <summary>
    ///     Interaction logic for MainWindow_Old.xaml
    /// </summary>
    public partial class MainWindow_Old : Window
    {
        /// <summary>
        /// Static so the static ConfigureBoard can use it from a worker thread. The window
        /// subscribes to its status event in the constructor.
        /// </summary>
        private static PowerShellManager _powerShellManager = new PowerShellManager();
        /// <summary>
        /// Shared by Provision_Click, which builds the configurations, and ConfigureBoard, which
        /// turns each configuration into JSON.
        /// </summary>
        private static BoardConfigurationManager _boardConfigurationManager = new BoardConfigurationManager();

        /// <summary>
        /// Set from a thread-pool thread by LoadSitesComboBoxAsync and null until that finishes.
        /// While it is null, validation reports that no site is selected.
        /// </summary>
        private List<Site> _sites;

        public MainWindow_Old()
        {
            InitializeComponent();
            // Runs before the status handler is attached and before the constructor returns, so
            // the main window appears only after the splash sequence ends.
            PrepareApplication();
            _powerShellManager.PowerShellStatusUpdate += _powerShellManager_PowerShellStatusUpdate;
        }

        /// <summary>
        ///     This function is to run long running tasks at the start of the application.
        ///     Example: pull sites from the API.
        ///     It shows a slash screen while it's running and background app loads.
        /// </summary>
        private void PrepareApplication()
        {
            var splashScreen = new SplashScreen();
            var settings = Utilities.GetSettings();
            splashScreen.Show();
            splashScreen.Status = "Downloading sites data...";

            // Site loading runs in parallel with the splash sequence. Only a faulted load shows an
            // error, marshalled to the UI thread with the innermost exception message. A
            // successful load needs no continuation.
            Task.Run(() => LoadSitesComboBoxAsync()).ContinueWith(t => Dispatcher.Invoke(() =>
                MessageBox.Show(this, "Unable to load sites. " + t.Exception.GetBaseException().Message, "Application Error",
                    MessageBoxButton.OK, MessageBoxImage.Error)), TaskContinuationOptions.OnlyOnFaulted);

            // The progress values are timed steps: 1–24 at 10 ms each, then 25–89 at 25 ms, then
            // 90–100 at 50 ms. They do not track the actual work.
            for (var i = 1; i < 25; i++)
            {
                Thread.Sleep(10);
                splashScreen.Progress = i;
            }

            Thread.Sleep(500);
            splashScreen.Status = "Downloading latest firmware...";
            // A failed firmware download is reported but does not stop startup, so any firmware
            // file already on disk stays in place.
            try
            {
                Utilities.DownloadLatestFirmware(settings.FirmwareUrl);
            }
            catch (Exception)
            {
                MessageBox.Show(this, "Unable to download latest firmware.", "Application Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }

            for (var i = 25; i < 90; i++)
            {
                Thread.Sleep(25);
                splashScreen.Progress = i;
            }

            splashScreen.Status = "Staring application...";
            for (var i = 90; i <= 100; i++)
            {
                Thread.Sleep(50);
                splashScreen.Progress = i;
            }

            Thread.Sleep(1000);
            splashScreen.Close();
        }

        /// <summary>
        ///     This function handles the Powershell status events.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private void _powerShellManager_PowerShellStatusUpdate(object source, FlashEventArgs args)
        {
            // The event can be raised from the worker thread running ConfigureBoard, so the text
            // box is updated through the dispatcher. The forced redraw makes each line visible at
            // once.
            Dispatcher.Invoke(() =>
            {
                InfoTextBox.AppendText(Environment.NewLine + args.Message);
                Utilities.SynchronouslyRedraw(this);
            });
        }

        /// <summary>
        ///     This function handles the "Program Boards" button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Provision_Click(object sender, RoutedEventArgs e)
        {
            //Reset color.
            lblSite.Foreground = Brushes.Black;
            // Clears any red highlight left by an earlier failed validation, so only the field
            // that fails this time is marked.
            lblNumberReceivers.Foreground = Brushes.Black;
            lblStartingReceiver.Foreground = Brushes.Black;
            lblWiFiSSID.Foreground = Brushes.Black;
            lblPassword.Foreground = Brushes.Black;

            var config = GetConfigurationValues();

            // Validation stops at the first failing rule, so the user sees one problem per
            // submission.
            if (!config.IsValid)
            {
                MessageBox.Show(config.ValidationMessage + " Please fix the options and re submit.",
                    "Submission is not valid", MessageBoxButton.OK, MessageBoxImage.Error);
                lblTitle.Text = config.ValidationMessage + " Please fix the options and re submit.";
            }
            else
            {
                var configConfirmation = MessageBox.Show(
                    "Are the following settings correct?\n Site: " + config.Site.siteName + "\n Mqtt Topic: " +
                    config.Site.mqttTopic + "\n Mac Prefix: " + config.Site.macPrefix + "\n" +
                    $" # of Receivers: {config.NumberOfReceivers}\n" +
                    $" Starting Receiver: {config.StartingReceiverNumber}\n" +
                    " WiFi SSID: " + config.WifiSsid + "\n WiFi Password: " + config.WifiPassword + "\n" +
                    $" Is PoE: {config.IsPoe}",
                    "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (configConfirmation == MessageBoxResult.Yes)
                {
                    ProvisionButton.IsEnabled = false;
                    var configurations = new List<BoardConfiguration>();
                    try
                    {
                        // If this throws, configurations stays an empty list. The loop below is
                        // skipped and the button is enabled again.
                        configurations = await _boardConfigurationManager.CreateConfigurations(config);
                    }
                    catch (Exception ex)
                    {
                        InfoTextBox.Text = $"Cannot create board configuration {ex}..." + Environment.NewLine;
                    }
                    foreach (var configuration in configurations)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            InfoTextBox.Text = "Starting board configuration " + configuration.ReceiverMac + "...\r\n";
                            imgSpinner.Visibility = Visibility.Visible;
                        });
                        // Created on the UI thread, so Progress<T> posts each reported line back
                        // to the UI thread.
                        var progress = new Progress<string>(s => { InfoTextBox.AppendText(s + string.Empty); });
                        try
                        {
                            // Awaiting the single-task WhenAll rethrows any exception from
                            // ConfigureBoard here. That covers a failed flash step or a failed API
                            // save, the save arriving as an AggregateException from Wait;
                            // GetBaseException gives the innermost message.
                            await Task.WhenAll(Task.Run(() => { ConfigureBoard(progress, configuration); }));
                        }
                        catch (Exception ex)
                        {
                            InfoTextBox.AppendText(Environment.NewLine + $"Cannot configure board {configuration.ReceiverMac} {ex.GetBaseException().Message}...");
                            imgSpinner.Visibility = Visibility.Hidden;
                            // A failed board ends the whole run, and later boards are not
                            // attempted.
                            break;
                        }
                        Dispatcher.Invoke(() =>
                        {
                            InfoTextBox.AppendText(
                                "Board configuration complete " + configuration.ReceiverMac + "...");
                            lblTitle.Text =
                                $"Board {configuration.ReceiverMac} Configuration Complete! ({configurations.IndexOf(configuration) + 1} of {configurations.Count})";
                            imgSpinner.Visibility = Visibility.Hidden;
                        });

                        // The position comes from IndexOf. With 3 configurations, boards 1 and 2
                        // get a yes/no prompt and board 3 gets the final summary.
                        if (configurations.Count == configurations.IndexOf(configuration) + 1)
                        {
                            await Task.Delay(2000);
                            MessageBox.Show(
                                $"Configuration for {config.NumberOfReceivers} boards is complete.",
                                "Operation Complete", MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        }
                        else
                        {
                            await Task.Delay(2000);
                            var result =
                                MessageBox.Show(
                                    "Configuration for board " + configuration.ReceiverMac +
                                    " is complete. Would you like to configure the next board?",
                                    "Operation Complete", MessageBoxButton.YesNo,
                                    MessageBoxImage.Information);
                            // Any answer other than Yes stops the run, leaving the remaining
                            // boards unconfigured.
                            if (result == MessageBoxResult.Cancel || result == MessageBoxResult.No ||
                                result == MessageBoxResult.None)
                                break;
                        }
                    }

                    // Reached after a normal finish, a user stop, a board failure or an empty
                    // list, so the button is always enabled again.
                    ProvisionButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        ///     This function is to call the API and load the sites in the combobox.
        ///     The Combo Data will be used for validation.
        /// </summary>
        private async Task LoadSitesComboBoxAsync()
        {
            // Runs on a thread-pool thread. The blocking Wait turns any GetSites failure into a
            // faulted task, which the continuation in PrepareApplication reports.
            var settings = Utilities.GetSettings();
            if (settings != null)
            {
                var t = new VbAdminService(settings.AdminApiUrl).GetSites();
                t.Wait();
                _sites = t.Result;

                // Names are added in alphabetical order, one dispatcher call per site, because
                // combo box items may only be changed on the UI thread.
                foreach (var site in _sites.OrderBy(s => s.siteName))
                    Dispatcher.Invoke(() => SiteComboBox.Items.Add(site.siteName));
            }
            else
            {
                throw new Exception("Unable to retrieve settings. Setting object was null.");
            }
        }

        /// <summary>
        ///     This function retrieves the configuration values from the UI into a viewmodel.
        /// </summary>
        /// <returns></returns>
        private ValidationResult GetConfigurationValues()
        {
            // The site name is used exactly as shown in the combo box. The other text fields are
            // trimmed, and an indeterminate PoE checkbox counts as false.
            var configSubmission = new BoardConfigurationView
            {
                SiteName = SiteComboBox.Text,
                NumberOfReceivers = ReceiversTextBox.Text.Trim(),
                StartingReceiverNumber = StartingReceiverTextBox.Text.Trim(),
                WifiSsid = WifiSsidTextBox.Text.Trim(),
                WifiPassword = WifiPasswordTextBox.Text.Trim(),
                IsPoe = PoeCheckBox.IsChecked.GetValueOrDefault()
            };

            return ValidateFields(configSubmission);
        }

        /// <summary>
        ///     This function validates the fields mapped from the UI.
        /// </summary>
        /// <param name="configSubmission"></param>
        /// <returns></returns>
        private ValidationResult ValidateFields(BoardConfigurationView configSubmission)
        {
            // Both numbers are parsed before any check, and a parse failure leaves the value at 0.
            // Because 0 is out of range, bad text and zero give the same message.
            var numberOfReceiversValidFormat = int.TryParse(configSubmission.NumberOfReceivers, out var numReceivers);
            var startingReceiverValidFormat =
                int.TryParse(configSubmission.StartingReceiverNumber, out var startingReceiver);

            var settings = Utilities.GetSettings();
            // Matching is exact and case-sensitive against the loaded site names. The first match
            // wins.
            var selectedSite = _sites?.FirstOrDefault(s => s.siteName.Equals(configSubmission.SiteName));

            if (selectedSite == null)
            {
                lblSite.Foreground = Brushes.Red;
                return new ValidationResult {IsValid = false, ValidationMessage = "Please select a site."};
            }

            if (string.IsNullOrEmpty(selectedSite.mqttTopic))
                return new ValidationResult
                {
                    IsValid = false,
                    ValidationMessage = "MQTT Topic is not found. Please update admin site settings."
                };

            if (string.IsNullOrEmpty(selectedSite.macPrefix))
                return new ValidationResult
                {
                    IsValid = false,
                    ValidationMessage = "MAC Prefix is not found. Please update admin site settings."
                };

            // The count must be 1–100, so 0 and 101 are both rejected.
            if (!numberOfReceiversValidFormat || numReceivers < 1 || numReceivers > 100)
            {
                lblNumberReceivers.Foreground = Brushes.Red;
                return new ValidationResult
                    {IsValid = false, ValidationMessage = "Number of Receivers is invalid. Must be between 1 and 100."};
            }

            // The starting number must be 1–9999.
            if (!startingReceiverValidFormat || startingReceiver < 1 || startingReceiver > 9999)
            {
                lblStartingReceiver.Foreground = Brushes.Red;
                return new ValidationResult
                {
                    IsValid = false,
                    ValidationMessage = "Starting Receiver Number is invalid. Must be between 1 and 9999."
                };
            }

            // SSID and password are required only for Wi-Fi boards. A PoE board passes with both
            // empty.
            if (string.IsNullOrEmpty(configSubmission.WifiSsid) && !configSubmission.IsPoe)
            {
                lblWiFiSSID.Foreground = Brushes.Red;
                return new ValidationResult {IsValid = false, ValidationMessage = "WiFi SSID is invalid."};
            }

            if (string.IsNullOrEmpty(configSubmission.WifiPassword) && !configSubmission.IsPoe)
            {
                lblPassword.Foreground = Brushes.Red;
                return new ValidationResult {IsValid = false, ValidationMessage = "WifFi Password is invalid."};
            }

            // Settings are checked after all form rules, so a form error is reported before a
            // missing settings file.
            if (settings == null) return new ValidationResult {IsValid = false, ValidationMessage = "Settings file not found."};

            return new ValidationResult
            {
                IsValid = true,
                NumberOfReceivers = numReceivers,
                StartingReceiverNumber = startingReceiver,
                MqttTopic = selectedSite.mqttTopic,
                MacPrefix = selectedSite.macPrefix,
                WifiSsid = configSubmission.WifiSsid,
                WifiPassword = configSubmission.WifiPassword,
                IsPoe = configSubmission.IsPoe,
                Settings = settings,
                Site = selectedSite
            };
        }

        /// <summary>
        ///     This function allows us to step though the operations of flashing and configuring the board.
        ///     It's packages the receiver Config and calls the admin API to log it.
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="config"></param>
        public static void ConfigureBoard(IProgress<string> progress, BoardConfiguration config)
        {
            var receiverManager = new ReceiverManager();

            //Write config to config.json.
            string json = null;
            // The JSON shape depends on PoE versus Wi-Fi. The same string is written to the CLI
            // folder, sent to the admin API and archived.
            if (config.IsPoe)
            {
                // Build PoE Config
                json = _boardConfigurationManager.GetPoEConfigAsJson(config);
            }
            else
            {
                //Build WiFi Config
                json = _boardConfigurationManager.GetWiFiConfigAsJson(config);
            }
            // Overwrites the previous board's config.json before the flash step runs for this
            // board.
            File.WriteAllText(UtilityHelper.CLIFolder + "\\config.json", json);

            //Flash and Configure board.
            var result = _powerShellManager.FlashBoard(config.Settings.ComPort);

            // Each standard-error line from the flash is reported with a 500 ms gap. With 4 lines,
            // this adds about 2 seconds before the save.
            if (result.StandardError != null)
                foreach (var s in result.StandardError)
                {
                    Thread.Sleep(500);
                    progress.Report(s);
                }

            var receiverConfig = new ReceiverConfig
            {
                ReceiverMAC = config.ReceiverMac,
                SiteID = config.Site.siteID,
                ReceiverConfigJson = json,
                IsPoe = config.IsPoe
            };

            // Wait blocks this worker thread until the save finishes. A failed save throws here,
            // so the archive file below is written only after a successful save.
            receiverManager.SaveReceiverConfiguration(receiverConfig, Utilities.GetSettings().AdminApiUrl).Wait();

            //Archive config in case we need it.
            File.WriteAllText(UtilityHelper.CLIArchiveFolder + "\\" + config.Site.siteName + "-" +
                              config.DeviceName + "-" + (config.IsPoe ? "poe" : "wifi") + ".json", json);
        }

        private void ReceiversTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the last character of the composed text is checked. A non-digit marks the input
            // handled, so it is not inserted.
            if (!char.IsDigit(e.Text, e.Text.Length - 1)) e.Handled = true;
        }

        private void StartingReceiverTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsDigit(e.Text, e.Text.Length - 1)) e.Handled = true;
        }

        private void InfoTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest status line in view after every change.
            InfoTextBox.ScrollToEnd();
        }
    }
}
