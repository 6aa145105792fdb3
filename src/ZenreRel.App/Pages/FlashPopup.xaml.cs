/*
 * Re-flashes one receiver from its stored configuration. On load, the receiver's JSON is parsed to
 * fill in the site, the PoE flag and the WiFi credentials. Provisioning validates the form, asks
 * the user to confirm, and builds a BoardConfiguration whose device name ends in the number taken
 * from the last MAC segment. ConfigureBoard then runs on a worker thread. It writes the JSON for
 * the command line, flashes over the COM port through the shared PowerShell manager, reports
 * errors through a Progress callback, saves the config through the admin API and archives the
 * file. PowerShell status messages are marshalled onto the UI thread into the info box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZenreRel.Business;
using ZenreRel.Business.Helpers;
using ZenreRel.Types;
using ValidationResult = ZenreRel.Types.ValidationResult;
using ZenreRel.Types.vcon;
using Newtonsoft.Json;

namespace ZenreRel.App.Pages
{
    /// <summary>
    /// Interaction logic for FlashPopup.xaml
    /// </summary>
    public partial class FlashPopup : Window
    {
        /// <summary>
        /// Static, so every popup shares this manager; each popup adds a handler to its status
        /// event and removes it when it closes.
        /// </summary>
        private static PowerShellManager _powerShellManager = new PowerShellManager();
        /// <summary>
        /// Shared across popups. It produces the PoE or WiFi JSON inside ConfigureBoard, which is
        /// static and so can reach only static state.
        /// </summary>
        private static BoardConfigurationManager _boardConfigurationManager = new BoardConfigurationManager();

        /// <summary>
        /// The receiver being re-flashed: supplies the MAC, the site ID and the stored JSON that
        /// holds the mdash token.
        /// </summary>
        private ReceiverConfig _receiverConfig;
        /// <summary>
        /// Used to find the site by ID when the form is filled, and by name during validation.
        /// </summary>
        private List<Site> _sites;

        public FlashPopup(ReceiverConfig receiver, List<Site> sites)
        {
            InitializeComponent();

            _receiverConfig = receiver;
            _sites = sites;

            _powerShellManager.PowerShellStatusUpdate += _powerShellManager_PowerShellStatusUpdate;
            // Without this removal, the static event would keep a reference to each closed popup
            // and keep writing into its text box.
            Closed += (s, e) => _powerShellManager.PowerShellStatusUpdate -= _powerShellManager_PowerShellStatusUpdate;
        }

        #region events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // PrepareForm returns false when the stored JSON cannot be read, and the window then
            // closes before it is shown.
            bool success = this.PrepareForm(_receiverConfig);

            if (!success)
            {
                this.Close();
                return;
            }

            this.Visibility = Visibility.Visible;
        }

        private bool PrepareForm(ReceiverConfig receiver)
        {
            try
            {
                string wifissid;
                string wifipass;

                // FirstOrDefault gives null when no site has this ID, and the site label is then
                // left unset.
                var site = _sites.Where((s) => s.siteID == receiver.SiteID).FirstOrDefault();

                if (receiver.IsPoe)
                {
                    // PoE
                    var poeConfig = JsonConvert.DeserializeObject<VconConfigPoe>(receiver.ReceiverConfigJson);

                    // PoE receivers start with empty WiFi boxes, yet ValidateFields still requires
                    // a non-empty SSID and password before provisioning.
                    wifissid = string.Empty;
                    wifipass = string.Empty;
                }
                else // WiFi
                {
                    // Malformed JSON, or a config with no wifi.sta section, throws here and is
                    // caught below.
                    var wifiConfig = JsonConvert.DeserializeObject<VconConfigWifi>(receiver.ReceiverConfigJson);

                    wifissid = wifiConfig.wifi.sta.ssid;
                    wifipass = wifiConfig.wifi.sta.pass;
                }

                if (site != null)
                {
                    lblSite.Content = site.siteName;
                }

                lblReceiver.Content = "Re-Flash " + receiver.ReceiverMAC;
                PoeCheckBox.IsChecked = receiver.IsPoe;
                WifiSsidTextBox.Text = wifissid;
                WifiPasswordTextBox.Text = wifipass;
                
                return true;
            }
            catch (Exception ex)
            {
                // Any exception while parsing or filling controls ends here, and the caller closes
                // the window.
                MessageBox.Show("Error parsing receiver configuration JSON" + Environment.NewLine + Environment.NewLine + ex.Message,
                    "Unable to Re-Flash", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

        }

        private void _powerShellManager_PowerShellStatusUpdate(object source, FlashEventArgs args)
        {
            // Status events can arrive from the worker thread that runs ConfigureBoard, so the
            // append is marshalled to the UI thread. Invoke is synchronous, so the flashing thread
            // waits until the text is appended and redrawn.
            this.Dispatcher.Invoke(() =>
            {
                InfoTextBox.AppendText(Environment.NewLine + args.Message);
                Utilities.SynchronouslyRedraw(this);
            });
        }

        private async void Provision_Click(object sender, RoutedEventArgs e)
        {
            // Resets colours that an earlier failed validation may have turned red.
            lblWiFiSSID.Foreground = System.Windows.Media.Brushes.Black;
            lblPassword.Foreground = System.Windows.Media.Brushes.Black;
            string mdashToken;

            var result = GetConfigurationValues();

            if (!result.IsValid)
            {
                MessageBox.Show(result.ValidationMessage + " Please fix the options and re submit.", "Submission is not valid", MessageBoxButton.OK, MessageBoxImage.Error);
                lblTitle.Text = (result.ValidationMessage + " Please fix the options and re submit.");
                return;
            }

            // Lists every value, including the WiFi password in plain text, so the user can check
            // it before the board is written.
            var warning = MessageBox.Show(
                "Are the following settings correct?\n Site: " + result.Site.siteName + "\n Mqtt Topic: " + result.Site.mqttTopic + "\n Mac Prefix: " + result.Site.macPrefix
                + "\n WiFi SSID: " + result.WifiSsid + "\n WiFi Password: " + result.WifiPassword + "\n" + $" Is PoE: { result.IsPoe }",
                "Confirmation",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (warning == MessageBoxResult.No)
            {
                return;
            }

            // Prevents a second concurrent flash. The button is re-enabled after a bad MAC number,
            // after a flash failure and on completion.
            ProvisionButton.IsEnabled = false;

            // Get Mdash token from reEnlist receiver config
            if (_receiverConfig.IsPoe)
            {
                //POE
                var config = JsonConvert.DeserializeObject<Types.vcon.VconConfigPoe>(_receiverConfig.ReceiverConfigJson);
                // The token is taken from the stored config rather than the form, so the
                // re-flashed board keeps its existing mdash password.
                mdashToken = config.dash.pass;
            }
            else
            {
                // WiFi
                var config = JsonConvert.DeserializeObject<Types.vcon.VconConfigWifi>(_receiverConfig.ReceiverConfigJson);
                mdashToken = config.dash.pass;
            }

            // We have to get the serial number from the receiver Mac because the AP reEnlist endpoint does not save it to the database
            bool success = int.TryParse(_receiverConfig.ReceiverMAC.Split(':').ToList().Last(), out int receiverNumber);

            // A MAC ending in ":12" gives 12, so the device becomes "<prefix>-12". A segment with
            // hex letters, such as "1A", fails decimal parsing and stops the flash here.
            if (!success)
            {
                MessageBox.Show("Invalid Receiver Number Found in " + _receiverConfig.ReceiverMAC,
                                "Unable to Re-Flash", MessageBoxButton.OK, MessageBoxImage.Error);
                ProvisionButton.IsEnabled = true;
                return;
            }

            // Build the BoardConfiguration
            BoardConfiguration configuration = new BoardConfiguration
            {
                IsPoe = result.IsPoe,
                WifiSsid = result.WifiSsid,
                WifiPassword = result.WifiPassword,
                ReceiverMac = _receiverConfig.ReceiverMAC,
                DeviceName = $"{result.NamePrefix}-{receiverNumber}",
                LocationName = $"{result.NamePrefix}-{receiverNumber}",
                MqttTopic = result.MqttTopic,
                Settings = result.Settings,
                Site = result.Site,
                MdashToken = mdashToken
            };

            // clear InfoBox
            this.Dispatcher.Invoke(() =>
            {
                // Assigning Text rather than appending clears the output of any earlier run.
                InfoTextBox.Text = "Starting board configuration " + configuration.ReceiverMac + "...\r\n";
                imgSpinner.Visibility = Visibility.Visible;
            });

            // Progress<T> captures the UI thread's context when it is created here, so Report
            // calls from the worker thread append on the UI thread.
            IProgress<string> progress = new Progress<string>(s => { InfoTextBox.AppendText(s + string.Empty); });

            // Start processing the Board configuration
            try
            {
                // ConfigureBoard blocks on flashing and on the API save, so Task.Run keeps the
                // window responsive. Its exceptions surface at this await.
                await Task.WhenAll(Task.Run(() => { ConfigureBoard(progress, configuration); }));
            }
            catch (Exception ex)
            {
                imgSpinner.Visibility = Visibility.Hidden;
                // GetBaseException unwraps the AggregateException raised by the blocking save, so
                // the user sees the inner message.
                MessageBox.Show("Configuration Re-Flash for " + configuration.ReceiverMac + " failed." + Environment.NewLine + Environment.NewLine + ex.GetBaseException().Message,
                    "Unable to Re-Flash", MessageBoxButton.OK, MessageBoxImage.Error);
                ProvisionButton.IsEnabled = true;
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                InfoTextBox.AppendText("Board configuration complete " + configuration.ReceiverMac + "...");
                lblTitle.Text = "Board " + configuration.ReceiverMac + " Configuration Re-Flash Complete!";
                imgSpinner.Visibility = Visibility.Hidden;
            });

            await Task.Delay(2000);   //delay for aesthetic value

            MessageBox.Show("Configuration Re-FLash for " + configuration.ReceiverMac + " boards is complete.", "Operation Complete", MessageBoxButton.OK, MessageBoxImage.Information);

            ProvisionButton.IsEnabled = true;
        }
        #endregion

        /// <summary>
        /// Runs on a worker thread and touches no controls; all output goes through progress or the
        /// status event. The steps run in order: the JSON is written, the board is flashed, then
        /// the config is saved and archived. Errors reported by the flash do not stop the save.
        /// </summary>
        public static void ConfigureBoard(IProgress<string> progress, BoardConfiguration config)
        {
            var manager = new ReceiverManager();

            // Get the json string to pass through to the powershell, either Poe or not
            string json = null;

            if (config.IsPoe)
            {
                // The same JSON string is flashed, stored as ReceiverConfigJson and archived.
                json = _boardConfigurationManager.GetPoEConfigAsJson(config);
            }
            else
            {
                json = _boardConfigurationManager.GetWiFiConfigAsJson(config);
            }

            // Write out our config file to be used by the command line
            File.WriteAllText(UtilityHelper.CLIFolder + @"\config.json", json);

            // Flash the board
            var result = _powerShellManager.FlashBoard(config.Settings.ComPort);

            // Notify our progress if there are errors
            if (result.StandardError != null)
            {
                // Each error line is reported after a 500 ms pause, so four lines add two seconds
                // before the save.
                foreach (var error in result.StandardError)
                {
                    System.Threading.Thread.Sleep(500);
                    progress.Report(error);
                }
            }

            // Process all artifacts from flashing the board

            // First update the Attach api that we flashed the board
            ReceiverConfig receiverConfig = new ReceiverConfig
            {
                ReceiverMAC = config.ReceiverMac,
                SiteID = config.Site.siteID,
                ReceiverConfigJson = json,
                IsPoe = config.IsPoe
            };

            // Wait blocks the worker thread until the API save finishes. A failure is thrown as an
            // AggregateException, which Provision_Click unwraps.
            manager.SaveReceiverConfiguration(receiverConfig, Utilities.GetSettings().AdminApiUrl).Wait();

            // Save to Archive folder
            File.WriteAllText(UtilityHelper.CLIArchiveFolder + @"\" + config.Site.siteName + "-" + config.DeviceName + "-" + (config.IsPoe ? "poe" : "wifi") + ".json", json);
        }

        /// <summary>
        /// Only one receiver is re-flashed here, so the receiver count and the starting number are
        /// fixed at "1".
        /// </summary>
        private ValidationResult GetConfigurationValues()
        {
            var boardConfig = new BoardConfigurationView
            {
                SiteName = lblSite.Content?.ToString(),
                NumberOfReceivers = "1",
                StartingReceiverNumber = "1",
                WifiSsid = WifiSsidTextBox.Text.Trim(),
                WifiPassword = WifiPasswordTextBox.Text.Trim(),
                IsPoe = PoeCheckBox.IsChecked.GetValueOrDefault()
            };

            return ValidateFields(boardConfig);
        }

        private ValidationResult ValidateFields(BoardConfigurationView configSubmission)
        {
            // The return values are ignored. With the fixed inputs both parse to 1, and a failed
            // parse would leave 0.
            int.TryParse(configSubmission.NumberOfReceivers, out int numberOfReceivers);
            int.TryParse(configSubmission.StartingReceiverNumber, out int startingReceiverNumber);
            var settings = Utilities.GetSettings();

            // Matches by the name shown in the label; if two sites share a name, the first in the
            // list is used.
            var site = _sites.FirstOrDefault(s => s.siteName.Equals(configSubmission.SiteName));

            // A receiver whose site ID matches no site leaves the label empty, so no site is found.
            if (site == null)
            {
                return new ValidationResult { IsValid = false, ValidationMessage = "Site is not found." };
            }

            if (string.IsNullOrEmpty(site.mqttTopic))
            {
                return new ValidationResult { IsValid = false, ValidationMessage = $"MQTT Topic is not found. Please update admin site settings." };
            }

            if (string.IsNullOrEmpty(site.mqttTopic))
            {
                return new ValidationResult { IsValid = false, ValidationMessage = $"MQTT Topic is not found. Please update admin site settings." };
            }

            // The SSID and password checks apply to PoE receivers too.
            if (string.IsNullOrEmpty(configSubmission.WifiSsid))
            {
                // The red highlight stays until the next click on Provision resets it.
                lblWiFiSSID.Foreground = System.Windows.Media.Brushes.Red;
                return new ValidationResult { IsValid = false, ValidationMessage = "WiFi SSID is invalid." };
            }

            if (string.IsNullOrEmpty(configSubmission.WifiPassword))
            {
                lblPassword.Foreground = System.Windows.Media.Brushes.Red;
                return new ValidationResult { IsValid = false, ValidationMessage = "WifFi Password is invalid." };
            }

            // Settings are checked last, so form errors are reported before a missing settings
            // file.
            if (settings == null)
            {
                return new ValidationResult { IsValid = false, ValidationMessage = "Settings file not found." };
            }

            return new ValidationResult
            {
                IsValid = true,
                NumberOfReceivers = numberOfReceivers,
                StartingReceiverNumber = startingReceiverNumber,
                MqttTopic = site.mqttTopic,
                MacPrefix = site.macPrefix,
                WifiSsid = configSubmission.WifiSsid,
                WifiPassword = configSubmission.WifiPassword,
                IsPoe = configSubmission.IsPoe,
                Settings = settings,
                Site = site
            };
        }

        private void InfoTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every append raises TextChanged, so the newest output stays in view.
            InfoTextBox.ScrollToEnd();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
