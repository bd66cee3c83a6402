/*
 * Checks how the main window loads, edits and stores the global settings. Load fills the controls
 * from the data file, and Apply and OK store them. Restore Defaults refills the defaults without
 * storing, while Cancel and a validation error store nothing. Each test lays the data file with
 * Ui.Given, then reads values back through Ui.Stored or compares the whole file text.
 */
using System;
using System.Windows.Forms;
using Intuit.Spc.Esd.WinClient.Application.ConfigUX;
using Xunit;

namespace ConfigUX.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Settings that differ from every default.
        /// </summary>
        private static String CustomSettings(String shipped)
        {
            return shipped.Replace(">true<", ">false<")
                .Replace("<SharedDownloads>", "<InstallLoggingMode>Debug</InstallLoggingMode><ServerLoggingMode>Enabled</ServerLoggingMode><SharedDownloads>")
                .Replace("54437", "60001").Replace("233.1.10.210", "239.2.3.4").Replace("<TimeToLive>1<", "<TimeToLive>5<");
        }

        private static String Shown(MainForm form)
        {
            // One string lets a single assertion compare every control, with the four address
            // boxes joined by dots.
            return Ui.Find<CheckBox>(form, "permitDiagnosticDataUploadCheckBox").Checked + " "
                + Ui.Find<ComboBox>(form, "installLoggingModeComboBox").Text + " / "
                + Ui.Find<ComboBox>(form, "serverLoggingModeComboBox").Text + " "
                + Ui.Find<MaskedTextBox>(form, "serverUdpPortMaskedTextBox").Text + " "
                + Ui.Find<MaskedTextBox>(form, "udpGroupAddressPart1MaskedTextBox").Text + "."
                + Ui.Find<MaskedTextBox>(form, "udpGroupAddressPart2MaskedTextBox").Text + "."
                + Ui.Find<MaskedTextBox>(form, "udpGroupAddressPart3MaskedTextBox").Text + "."
                + Ui.Find<MaskedTextBox>(form, "udpGroupAddressPart4MaskedTextBox").Text + " "
                + Ui.Find<MaskedTextBox>(form, "udpTimeToLiveMaskedTextBox").Text;
        }

        [Fact]
        public void LoadFillsTheControlsFromTheStoredSettingsAndLeavesApplyDisabled()
        {
            Ui.Given(CustomSettings);
            using (MainForm form = Ui.Open())
            {
                Assert.Equal("False Debug / Enabled 60001 239.2.3.4 5", Shown(form));
                // Filling the controls on Load does not count as a change, so Apply starts
                // disabled.
                Assert.False(Ui.Find<Button>(form, "applyButton").Enabled);
                Assert.True(Ui.Find<Button>(form, "mDiscoverPeersButton").Enabled);
            }
        }

        [Fact]
        public void LoadSelectsApplicationSettingsWhereNoLoggingModeIsStored()
        {
            Ui.Given();
            using (MainForm form = Ui.Open())
            {
                // The shipped file has no logging mode elements, so both boxes show the
                // no-override entry.
                Assert.Equal("True Use application settings / Use application settings 54437 233.1.10.210 1", Shown(form));
                Assert.Equal("The application setting is used instead.", Ui.Find<Label>(form, "installLoggingModeLabel").Text);
            }
        }

        [Fact]
        public void ApplyStoresEveryValueAndApplicationSettingsAsNoOverride()
        {
            Ui.Given(CustomSettings);
            using (MainForm form = Ui.Open())
            {
                Ui.Find<CheckBox>(form, "permitDiagnosticDataUploadCheckBox").Checked = true;
                // Index 0 is the no-override entry, which Apply stores by removing the element, as
                // the null check below confirms.
                Ui.Find<ComboBox>(form, "installLoggingModeComboBox").SelectedIndex = 0;
                Ui.Find<ComboBox>(form, "serverLoggingModeComboBox").SelectedItem = "Disabled";
                Ui.Find<MaskedTextBox>(form, "serverUdpPortMaskedTextBox").Text = "60002";
                Ui.Find<MaskedTextBox>(form, "udpGroupAddressPart2MaskedTextBox").Text = "9";
                Ui.Find<MaskedTextBox>(form, "udpTimeToLiveMaskedTextBox").Text = "6";
                // Discover Peers is disabled while changes are unsaved and enabled again once
                // Apply stores them.
                Assert.False(Ui.Find<Button>(form, "mDiscoverPeersButton").Enabled);

                // An empty result means no modal window opened during Apply.
                Assert.Empty(Ui.Click(form, "applyButton"));

                Assert.Equal("true", Ui.Stored("GlobalSettings", "PermitDiagnosticDataUpload"));
                Assert.Null(Ui.Stored("GlobalSettings", "InstallLoggingMode"));
                Assert.Equal("Disabled", Ui.Stored("GlobalSettings", "ServerLoggingMode"));
                Assert.Equal("60002", Ui.Stored("GlobalSettings", "SharedDownloads", "ServerUdpPort"));
                Assert.Equal("239.9.3.4", Ui.Stored("GlobalSettings", "SharedDownloads", "UdpGroupAddress"));
                Assert.Equal("6", Ui.Stored("GlobalSettings", "SharedDownloads", "TimeToLive"));
                Assert.False(Ui.Find<Button>(form, "applyButton").Enabled);
                Assert.True(Ui.Find<Button>(form, "mDiscoverPeersButton").Enabled);
            }
        }

        [Fact]
        public void OkStoresTheValuesRestartsTheServiceAndExits()
        {
            Ui.Given();
            // There is no using block because OK disposes the form itself, which the last
            // assertion checks.
            MainForm form = Ui.Open();
            Ui.Find<MaskedTextBox>(form, "udpTimeToLiveMaskedTextBox").Text = "2";

            Assert.Empty(Ui.Click(form, "okButton"));

            Assert.Equal("2", Ui.Stored("GlobalSettings", "SharedDownloads", "TimeToLive"));
            // StartTime is written only by Start, and the shipped file lacks it, so its presence
            // shows the service was restarted.
            Assert.Equal("Running", Ui.Stored("Status"));
            Assert.NotNull(Ui.Stored("StartTime"));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void CancelExitsAndStoresNothing()
        {
            // Given returns the laid text, so comparing the whole file text proves nothing was
            // written.
            String before = Ui.Given();
            MainForm form = Ui.Open();
            Ui.Find<MaskedTextBox>(form, "serverUdpPortMaskedTextBox").Text = "60002";

            Assert.Empty(Ui.Click(form, "cancelButton"));

            Assert.Equal(before, Ui.DataFileText());
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void RestoreDefaultsFillsTheDefaultValuesAndStoresNothing()
        {
            String before = Ui.Given(CustomSettings);
            using (MainForm form = Ui.Open())
            {
                Assert.Empty(Ui.Click(form, "setDefaultsButton"));

                Assert.Equal("True Use application settings / Use application settings 54437 233.1.10.210 1", Shown(form));
                // The defaults differ from the stored values, so Apply is enabled even though
                // nothing is stored yet.
                Assert.True(Ui.Find<Button>(form, "applyButton").Enabled);
                Assert.Equal(before, Ui.DataFileText());
            }
        }

        [Fact]
        public void AnEmptyPortGivesAValidationErrorAndStoresNothing()
        {
            String before = Ui.Given();
            using (MainForm form = Ui.Open())
            {
                // A valid TimeToLive change is also pending, and the error must keep it from being
                // stored as well.
                Ui.Find<MaskedTextBox>(form, "udpTimeToLiveMaskedTextBox").Text = "3";
                Ui.Find<MaskedTextBox>(form, "serverUdpPortMaskedTextBox").Text = "";

                // The entry is the message box caption followed by its message.
                Assert.Equal(new[] { "Validation Error: Server UDP Port value must be a number" }, Ui.Click(form, "applyButton"));

                Assert.Equal(before, Ui.DataFileText());
                Assert.True(Ui.Find<Button>(form, "applyButton").Enabled);
            }
        }
    }
}
