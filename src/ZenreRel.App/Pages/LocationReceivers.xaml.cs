/*
 * Lists the receivers of a chosen site and opens a re-flash window for one of them. Setting the
 * site list fills the combo box sorted by name, with siteID as its selected value. Choosing a site
 * loads that site's receiver configs from the admin API into the grid. A row's button opens
 * FlashPopup modally with that receiver and the full site list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZenreRel.Business;
using ZenreRel.Types;

namespace ZenreRel.App.Pages
{
    /// <summary>
    /// Interaction logic for LocationReceivers.xaml
    /// </summary>
    public partial class LocationReceivers : UserControl
    {
        List<Site> _sites;
        /// <summary>
        /// Write-only. Assigning it stores the list for later popups and fills the combo box.
        /// </summary>
        public List<Site> IxvadorBadgeSites
        {
            set
            {
                _sites = value;

                this.LoadSites(value);
            }
        }

        public LocationReceivers()
        {
            InitializeComponent();
        }

        private void LoadSites(List<Site> sites)
        {
            SiteComboBox.ItemsSource = sites.OrderBy(s => s.siteName);
            SiteComboBox.DisplayMemberPath = "siteName";
            // SelectedValue is therefore the site's integer ID, which LoadReceivers compares
            // against.
            SiteComboBox.SelectedValuePath = "siteID";
        }

        private async Task LoadReceivers(int siteID)
        {
            var receiverManager = new ReceiverManager();

            List<ReceiverConfig> receivers = new List<ReceiverConfig>();
            try
            {
                receivers = await receiverManager.GetReceiverConfigurations(siteID, Utilities.GetSettings().AdminApiUrl);
            }
            catch (Exception ex)
            {
                // The grid is emptied, so the previous site's receivers are not shown for this one.
                MessageBox.Show("Unable to load receivers." + Environment.NewLine + Environment.NewLine + ex.Message,
                    "Application Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // A slower load for a site that is no longer selected leaves the newer grid alone.
            if (siteID.Equals(SiteComboBox.SelectedValue))
                grdReceivers.ItemsSource = receivers;
        }

        private async void SiteComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the selection leaves AddedItems empty, and the index throws. That
                // exception, like any other from the load, is swallowed by the empty catch.
                var site = (Site)e.AddedItems[0];
                await LoadReceivers(site.siteID);
            }
            catch
            {
            }
        }

        private void btnReFlash_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button has that row's ReceiverConfig as its data context.
            ReFlashReceiver((ReceiverConfig)((Button)sender).DataContext);
        }

        private void ReFlashReceiver(ReceiverConfig receiver)
        {
            FlashPopup flashWindow = new FlashPopup(receiver, _sites);
            // ShowDialog blocks until the popup closes. The grid is not reloaded afterwards, so it
            // keeps the receiver data loaded before the re-flash.
            flashWindow.ShowDialog();
        }
    }
}
