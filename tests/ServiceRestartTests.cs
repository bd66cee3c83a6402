/*
 * Checks when Apply restarts the update service. It restarts after a Shared Downloads change while
 * the service runs, but not after a general setting change or while the service is stopped.
 * StartTime, which only Start writes and the shipped file lacks, marks a restart.
 */
using System;
using System.Windows.Forms;
using Intuit.Spc.Esd.WinClient.Application.ConfigUX;
using Xunit;

namespace ConfigUX.Tests
{
    public class ServiceRestartTests
    {
        [Fact]
        public void ApplyAfterAPortOnlyChangeRestartsTheService()
        {
            Ui.Given();
            using (MainForm form = Ui.Open())
            {
                // Only the port changes, from the shipped 54437.
                Ui.Find<MaskedTextBox>(form, "serverUdpPortMaskedTextBox").Text = "54438";

                Assert.Empty(Ui.Click(form, "applyButton"));

                Assert.Equal("Running", Ui.Stored("Status"));
                Assert.NotNull(Ui.Stored("StartTime"));
            }
        }

        [Fact]
        public void ApplyAfterAGeneralOnlyChangeLeavesTheServiceAlone()
        {
            Ui.Given();
            using (MainForm form = Ui.Open())
            {
                Ui.Find<CheckBox>(form, "permitDiagnosticDataUploadCheckBox").Checked = false;

                Assert.Empty(Ui.Click(form, "applyButton"));

                Assert.Equal("false", Ui.Stored("GlobalSettings", "PermitDiagnosticDataUpload"));
                // No StartTime means Start was never called.
                Assert.Null(Ui.Stored("StartTime"));
            }
        }

        [Fact]
        public void ApplyLeavesAStoppedServiceStopped()
        {
            Ui.Given(shipped => shipped.Replace("<Status>Running<", "<Status>Stopped<"));
            using (MainForm form = Ui.Open())
            {
                // The group address's last octet changes from 210 to 211.
                Ui.Find<MaskedTextBox>(form, "udpGroupAddressPart4MaskedTextBox").Text = "211";

                Assert.Empty(Ui.Click(form, "applyButton"));

                Assert.Equal("233.1.10.211", Ui.Stored("GlobalSettings", "SharedDownloads", "UdpGroupAddress"));
                // A Shared Downloads change alone does not start a stopped service.
                Assert.Equal("Stopped", Ui.Stored("Status"));
                Assert.Null(Ui.Stored("StartTime"));
            }
        }
    }
}
