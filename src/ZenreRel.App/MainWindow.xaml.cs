/*
 * Starts the app and switches its pages. The constructor checks that settings load and that a
 * connection exists, and ends startup with an error box if either fails. It then builds the flash
 * and sites pages once. PrepareApplication downloads the site list behind a splash screen, sorts
 * it and gives it to both pages before the flash page is shown. Afterwards the side menu swaps the
 * frame between those two kept pages, shows the version, downloads firmware or confirms exit.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZenreRel.App.Pages;
using ZenreRel.Business;
using ZenreRel.Business.Services;
using ZenreRel.Types;

namespace ZenreRel.App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static PowerShellManager _powerShellManager = new PowerShellManager();
        private static BoardConfigurationManager _boardConfigurationManager = new BoardConfigurationManager();

        /// <summary>
        /// Built once in the constructor and reassigned to FrameMain on each menu switch, so a page
        /// keeps its state between visits instead of being recreated.
        /// </summary>
        private LocationReceivers _locationReceivers;
        private ReceiverFlash _receiversFlash;

        #region Startup

        /// <summary>
        /// Order matters: pages are created after the checks, since ReceiverFlash reads
        /// settings.json, and before PrepareApplication, which hands them the sites. A failed check
        /// ends startup before any network call.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            if (!ValidSettings())
            {
                Application.Current.Shutdown();
                return;
            }

            if (!ValidInternet())
            {
                Application.Current.Shutdown();
                return;
            }

            _receiversFlash = new ReceiverFlash();
            _locationReceivers = new LocationReceivers();

            PrepareApplication();

            FrameMain.Content = _receiversFlash;

        }

        /// <summary>
        /// Loads settings only to see whether that throws; the loaded object is dropped and
        /// PrepareApplication loads it again. Any exception's message is shown and false is
        /// returned.
        /// </summary>
        private bool ValidSettings()
        {
            try
            {
                Utilities.GetSettings();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "ERROR: " + ex.Message,
                    "IxvadorBadge Board Utility",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
                return false;
            }
        }

        /// <summary>
        /// True only when wininet reports a connection; a false report or an exception from the
        /// native call shows an error box and returns false.
        /// </summary>
        private bool ValidInternet()
        {
            try
            {
                if (IsInternetAvailable())
                    return true;

                MessageBox.Show(
                    "ERROR: Internet not connected. Connection required for app functionality.",
                    "IxvadorBadge Board Utility",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "ERROR: " + ex.Message,
                    "IxvadorBadge Board Utility",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
                return false;
            }
        }

        public static bool IsInternetAvailable()
        {
            // The connection flags written to desc are ignored, and the second argument is the
            // reserved value, which the API requires to be 0.
            return InternetGetConnectedState(out int desc, 0);
        }
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int description, int reservedValue);

        private void PrepareApplication()
        {
            var splashScreen = new SplashScreen();
            // With null settings the download block is skipped, the pages get no sites, and the
            // splash still runs its timed steps.
            var settings = Utilities.GetSettings();

            splashScreen.Show();

            splashScreen.Status = "Downloading sites data...";

            if (settings != null)
            {
                var vbAdminService = new VbAdminService(settings.AdminApiUrl);
                // GetSites runs on a pool thread while the UI thread waits. A failure ends startup
                // like a failed check, since neither page works without the sites.
                var t = Task.Run(() => vbAdminService.GetSites());
                try
                {
                    t.Wait();
                }
                catch (Exception ex)
                {
                    splashScreen.Close();
                    // Wait wraps a failure from GetSites in an AggregateException, so
                    // GetBaseException reaches the innermost exception for a readable message.
                    MessageBox.Show(
                        "ERROR: " + ex.GetBaseException().Message,
                        "IxvadorBadge Board Utility",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                    Application.Current.Shutdown();
                    return;
                }
                var sites = t.Result;

                // Sorting happens once here, and both pages receive this same sorted list object.
                sites = sites.OrderBy(s => s.siteName).ToList();

                _locationReceivers.IxvadorBadgeSites = sites;
                _receiversFlash.IxvadorBadgeSites = sites;
            }

            // The splash timing is fixed and blocks the UI thread. Progress goes from 1 to 24 in
            // 24 steps of 10 ms (about 0.24 s). After 0.5 s it jumps to 90 and climbs to 100 in 11
            // steps of 50 ms (0.55 s). One more second passes before closing, about 2.3 s in all.
            for (int i = 1; i < 25; i++)
            {
                Thread.Sleep(10);
                splashScreen.Progress = i;
            }

            Thread.Sleep(500);
            splashScreen.Status = "Staring application...";

            for (int i = 90; i <= 100; i++)
            {
                Thread.Sleep(50);
                splashScreen.Progress = i;
            }

            Thread.Sleep(1000);
            splashScreen.Close();

        }

        #endregion Startup
        #region UI
        /// <summary>
        /// The two menu buttons swap visibility in these handlers, so only one of them shows at a
        /// time.
        /// </summary>
        private void ButtonOpenMenu_Click(object sender, RoutedEventArgs e)
        {
            ButtonCloseMenu.Visibility = Visibility.Visible;
            ButtonOpenMenu.Visibility = Visibility.Collapsed;
        }

        private void ButtonCloseMenu_Click(object sender, RoutedEventArgs e)
        {
            ButtonCloseMenu.Visibility = Visibility.Collapsed;
            ButtonOpenMenu.Visibility = Visibility.Visible;
        }

        private void ListViewMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = (sender as ListView).SelectedItem as ListViewItem;

            // Items are matched by their Name exactly, case included, so "ItemFLash" must be
            // spelled that way; any other name falls to default and does nothing.
            switch (selectedItem.Name)
            {
                case "ItemFLash":
                    FrameMain.Content = _receiversFlash;
                    break;

                case "ItemSites":
                    FrameMain.Content = _locationReceivers;
                    break;

                case "ItemAbout":
                    MessageBox.Show(this, "Version " + Utilities.GetVersion().ToString(), "About", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;

                case "ItemDownloadFirmware":
                    try
                    {
                        // Starting from a new AppSettings means that when loading fails, after its
                        // error box the download is still tried with that object's FirmwareUrl.
                        var settings = new AppSettings();

                        try
                        {
                            settings = Utilities.GetSettings();
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(this, "Unable to get settings file.", "Application Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        }

                        Utilities.DownloadLatestFirmware(settings.FirmwareUrl);
                        MessageBox.Show(this, "Successfully downloaded latest firmware.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception)
                    {
                        // Any failure of the download shows this one message; the exception's
                        // details are not shown.
                        MessageBox.Show(this, "Unable to download latest firmware.", "Application Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    break;

                case "ItemExit":
                    // Unlike ExitButton_Click, which shuts down at once, this menu item asks
                    // first.
                    var result = MessageBox.Show("Exit Application?", "IxvadorBadge Board Utility", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        Application.Current.Shutdown();
                    }

                    break;
                default:
                    break;
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        #endregion UI
    }
}
