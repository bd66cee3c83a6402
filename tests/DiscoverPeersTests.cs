/*
 * Checks the Discover Peers dialog opened from the Shared Downloads tab, over a data file that
 * Ui.Given lays fresh in each test. Ui.Click hands every modal window to the look callback and
 * then closes it. Values are therefore captured inside that callback and asserted only after the
 * click returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Intuit.Spc.Esd.WinClient.Application.ConfigUX;
using Xunit;

namespace ConfigUX.Tests
{
    public class DiscoverPeersTests
    {
        /// <summary>
        /// Opens Discover Peers from the Shared Downloads tab; look sees each modal window before it
        /// is closed.
        /// </summary>
        private static List<String> DiscoverPeers(Action<Form> look = null)
        {
            using (MainForm form = Ui.Open())
            {
                Ui.Find<TabControl>(form, "tabControl1").SelectedTab = Ui.Find<TabPage>(form, "sharedDownloadsTab");
                return Ui.Click(form, "mDiscoverPeersButton", look);
            }
        }

        /// <summary>
        /// Flattens each list row to its subitem texts joined by "|", so a row with fewer columns
        /// yields a shorter string.
        /// </summary>
        private static List<String> Rows(Form dialog)
        {
            return Ui.Find<ListView>(dialog, "mDiscoveredPeersView").Items.Cast<ListViewItem>()
                .Select(item => String.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(subItem => subItem.Text)))
                .ToList();
        }

        [Fact]
        public void ListsEachPeerOfTheApplicationsThatAllowLanCommunication()
        {
            // TimeToLive becomes 3 so that the dialog's label can be told apart from the shipped
            // value 1.
            Ui.Given(shipped => shipped.Replace("<TimeToLive>1<", "<TimeToLive>3<"));
            List<String> rows = null;
            List<String> refreshed = null;
            String shown = null;

            List<String> modals = DiscoverPeers(dialog =>
            {
                rows = Rows(dialog);
                shown = Ui.Find<Label>(dialog, "mUdpPort").Text + " " + Ui.Find<Label>(dialog, "mGroupAddress").Text + " "
                    + Ui.Find<Label>(dialog, "mTimeToLive").Text + " " + Ui.Find<Label>(dialog, "mStatus").Text;
                // Retry runs discovery again while the dialog stays open, and the last assertion
                // requires the same rows afterwards rather than added duplicates.
                Ui.Find<Button>(dialog, "mRetryButton").PerformClick();
                refreshed = Rows(dialog);
            });

            // The dialog is not a message box, so its entry is its caption followed by an empty
            // message after the colon.
            Assert.Equal(new[] { "Discover Peers: " }, modals);
            // The second peer has no version, so its row joins only two texts.
            Assert.Equal(new[] { "Sample Ledger|OFFICE-PC1|4.2.0", "Sample Ledger|OFFICE-PC2" }, rows);
            Assert.Equal("54437 233.1.10.210 3 Found 2 peers.", shown);
            Assert.Equal(rows, refreshed);
        }

        [Theory]
        [InlineData("<Applications>[\\s\\S]*</Applications>", "", "There are no applications registered on this machine.", "No peers were discovered.")]
        [InlineData("LanCommunicationAllowed=\"true\"", "LanCommunicationAllowed=\"false\"", "There are no Shared Downloads client applications registered on this machine.", "No peers were discovered.")]
        [InlineData("<Status>Running<", "<Status>Stopped<", "The required service is not responding.", "")]
        public void TellsWhyNoPeerCanBeListed(String shippedPattern, String replacement, String message, String status)
        {
            // The first case's pattern spans line breaks and removes the whole Applications
            // element.
            Ui.Given(shipped => Regex.Replace(shipped, shippedPattern, replacement));
            String shownStatus = null;

            List<String> modals = DiscoverPeers(dialog =>
            {
                // The message box passes through here too, but only the dialog has the status
                // label.
                if (dialog is DiscoverPeersForm)
                {
                    shownStatus = Ui.Find<Label>(dialog, "mStatus").Text;
                }
            });

            // A message box with an empty caption opens first, then the dialog itself.
            Assert.Equal(2, modals.Count);
            Assert.StartsWith(": " + message, modals[0]);
            Assert.Equal("Discover Peers: ", modals[1]);
            // A service that does not respond leaves the status label empty.
            Assert.Equal(status, shownStatus);
        }
    }
}
