/*
 * Shows a dialog for editing the global update settings. On load it fills the controls from the
 * object returned by ConfigurationManager.GetGlobalSettings, then marks the form clean. Edits mark
 * the form dirty through RegisterValueModified, which enables Apply and disables Discover Peers.
 * OK and Apply first run ValidateSettings and then ApplySettings, which assigns the control values
 * to a freshly fetched settings object. After that, RestartServiceIfNecessary restarts the update
 * service, but only when a shared-download field changed. ValidateSettings must run first, because
 * ApplySettings parses with methods that throw on bad text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.ServiceProcess;

using Intuit.Spc.Esd.WinClient.Api.Configuration;

namespace Intuit.Spc.Esd.WinClient.Application.ConfigUX
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// This text becomes item 0 of both logging combo boxes. It is not an enum member name, so
        /// selecting it makes ApplySettings store null for that logging mode.
        /// </summary>
        private const String SET_IN_APP_CONFIG = "Use application settings";
        /// <summary>
        /// Set true by the server port, group address and time-to-live text handlers, and cleared
        /// whenever RegisterValueModified(false) runs. It decides whether the service is restarted.
        /// </summary>
        private bool mSharedDownloadsSettingModified;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the combo boxes before reading the settings, because the saved values are selected
        /// by matching item text.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            Icon warningIcon = SystemIcons.Warning;
            // The picture box shows the system warning icon, converted to a bitmap.
            warningIconPictureBox.Image = warningIcon.ToBitmap();

            // Replaces the designer font with a bold version of the default control font.
            warningLabel.Font = new Font(Control.DefaultFont, FontStyle.Bold);

            // Adds each InstallLoggingMode member by name, so item text equals the enum name that
            // ApplySettings later parses.
            foreach (object installLoggingMode in Enum.GetValues(typeof(Intuit.Spc.Esd.Core.Specific.Installation.InstallLoggingMode)))
            {
                installLoggingModeComboBox.Items.Add(installLoggingMode.ToString());
            }
            // Inserting at index 0 after the loop puts the app-config entry first and moves every
            // enum name down by one index.
            installLoggingModeComboBox.Items.Insert(0, SET_IN_APP_CONFIG);
            foreach (object serverLoggingMode in Enum.GetValues(typeof(Intuit.Spc.Esd.Client.DataAccess.Portable.ServerLoggingMode)))
            {
                serverLoggingModeComboBox.Items.Add(serverLoggingMode.ToString());
            }
            serverLoggingModeComboBox.Items.Insert(0, SET_IN_APP_CONFIG);

            try
            {
                Intuit.Spc.Esd.WinClient.Api.Configuration.GlobalSettings globalSettings = ConfigurationManager.GetGlobalSettings();

                permitDiagnosticDataUploadCheckBox.Checked = globalSettings.PermitDiagnosticDataUpload;

                // An exact text match selects the stored mode. When nothing matches, index 0, the
                // app-config entry, is chosen below.
                installLoggingModeComboBox.SelectedIndex = installLoggingModeComboBox.FindStringExact(globalSettings.InstallLoggingMode.ToString());
                if (installLoggingModeComboBox.SelectedIndex == -1)
                {
                    // Select default value
                    installLoggingModeComboBox.SelectedIndex = 0;
                }
                serverLoggingModeComboBox.SelectedIndex = serverLoggingModeComboBox.FindStringExact(globalSettings.ServerLoggingMode.ToString());
                if (serverLoggingModeComboBox.SelectedIndex == -1)
                {
                    // Select default value
                    serverLoggingModeComboBox.SelectedIndex = 0;
                }

                // Setting these texts fires the TextChanged handlers, which mark the form dirty
                // and set the shared-download flag; the call at the end of this block undoes that.
                serverUdpPortMaskedTextBox.Text = globalSettings.SharedDownloads.ServerUdpPort.ToString();

                IPAddress udpGroupAddress = globalSettings.SharedDownloads.UdpGroupAddress;
                String[] udpGroupAddressList = udpGroupAddress.ToString().Split(new char[] { '.' });
                udpGroupAddressPart1MaskedTextBox.Text = udpGroupAddressList[0];
                udpGroupAddressPart2MaskedTextBox.Text = udpGroupAddressList[1];
                udpGroupAddressPart3MaskedTextBox.Text = udpGroupAddressList[2];
                udpGroupAddressPart4MaskedTextBox.Text = udpGroupAddressList[3];

                udpTimeToLiveMaskedTextBox.Text = globalSettings.SharedDownloads.TimeToLive.ToString();

                // Clears the dirty state caused by loading, so Apply starts disabled and no
                // restart is pending.
                RegisterValueModified(false);
            }
            catch (Exception ex)
            {
                // Any load failure shows the full exception text and ends the application.
                MessageBox.Show(ex.ToString(), "Program Error");
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Ends the application without calling ApplySettings, so unapplied edits are not assigned
        /// to the settings.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Checks only that the text parses, in the order port, address, time to live, and stops at
        /// the first failure with a message. Range is not checked: a six-digit port such as 999999,
        /// which the mask allows, passes.
        /// </summary>
        private bool ValidateSettings()
        {
            int serverUdpPort;
            bool success = Int32.TryParse(serverUdpPortMaskedTextBox.Text, out serverUdpPort);
            if (!success)
            {
                MessageBox.Show("Server UDP Port value must be a number", "Validation Error");
                return false;
            }

            // The four boxes are joined with dots; a part such as "300" makes IPAddress.TryParse
            // fail.
            String udpGroupAddressStr = udpGroupAddressPart1MaskedTextBox.Text + "."
                                          + udpGroupAddressPart2MaskedTextBox.Text + "."
                                          + udpGroupAddressPart3MaskedTextBox.Text + "."
                                          + udpGroupAddressPart4MaskedTextBox.Text;
            IPAddress udpGroupAddress;
            success = IPAddress.TryParse(udpGroupAddressStr, out udpGroupAddress);
            if (!success)
            {
                MessageBox.Show("UDP Group Address must be a valid address", "Validation Error");
                return false;
            }

            int udpTimeToLive;
            success = Int32.TryParse(udpTimeToLiveMaskedTextBox.Text, out udpTimeToLive);
            if (!success)
            {
                MessageBox.Show("Time to Live value must be a number", "Validation Error");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fetches the settings object again and assigns every field from the controls. Int32.Parse
        /// and IPAddress.Parse throw on text that ValidateSettings would reject, and both callers
        /// catch that.
        /// </summary>
        private void ApplySettings()
        {
            Intuit.Spc.Esd.WinClient.Api.Configuration.GlobalSettings globalSettings = ConfigurationManager.GetGlobalSettings();
            globalSettings.PermitDiagnosticDataUpload = permitDiagnosticDataUploadCheckBox.Checked;
            // Enum.IsDefined with a string is true only for an exact member name, so the
            // app-config entry falls to the else branch and yields null.
            if (Enum.IsDefined(typeof(Intuit.Spc.Esd.Core.Specific.Installation.InstallLoggingMode), installLoggingModeComboBox.SelectedItem.ToString()))
            {
                globalSettings.InstallLoggingMode = 
                    (Intuit.Spc.Esd.Core.Specific.Installation.InstallLoggingMode) Enum.Parse(
                        typeof(Intuit.Spc.Esd.Core.Specific.Installation.InstallLoggingMode), 
                        installLoggingModeComboBox.SelectedItem.ToString()
                    );
            }
            else
            {
                globalSettings.InstallLoggingMode = null;
            }
            if (Enum.IsDefined(typeof(Intuit.Spc.Esd.Client.DataAccess.Portable.ServerLoggingMode), serverLoggingModeComboBox.SelectedItem.ToString()))
            {
                globalSettings.ServerLoggingMode =
                    (Intuit.Spc.Esd.Client.DataAccess.Portable.ServerLoggingMode) Enum.Parse(
                        typeof(Intuit.Spc.Esd.Client.DataAccess.Portable.ServerLoggingMode), 
                        serverLoggingModeComboBox.SelectedItem.ToString()
                    );
            }
            else
            {
                globalSettings.ServerLoggingMode = null;
            }
            globalSettings.SharedDownloads.ServerUdpPort = Int32.Parse(serverUdpPortMaskedTextBox.Text);

            String udpGroupAddressStr = udpGroupAddressPart1MaskedTextBox.Text + "."
                                            + udpGroupAddressPart2MaskedTextBox.Text + "."
                                            + udpGroupAddressPart3MaskedTextBox.Text + "."
                                            + udpGroupAddressPart4MaskedTextBox.Text;
            globalSettings.SharedDownloads.UdpGroupAddress = IPAddress.Parse(udpGroupAddressStr);

            globalSettings.SharedDownloads.TimeToLive = Int32.Parse(udpTimeToLiveMaskedTextBox.Text);
        }

        /// <summary>
        /// Validation failure returns and leaves the dialog open. On success the service restart is
        /// attempted before the application exits.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                Boolean valid = ValidateSettings();
                if (!valid)
                {
                    return;
                }
                ApplySettings();
                RestartServiceIfNecessary();
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Program Error");
            }
        }

        /// <summary>
        /// Does nothing unless a shared-download field changed since the form was last clean. It
        /// also does nothing if the service is not running. Errors are shown, not rethrown, so the
        /// caller goes on to exit or clear the dirty state anyway.
        /// </summary>
        private void RestartServiceIfNecessary()
        {
            try
            {
                if (!mSharedDownloadsSettingModified)
                {
                    return;
                }

                using (ServiceController serviceController = new ServiceController("IntuitUpdateService"))
                {
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        // The cursor in use is restored in the finally block even if Stop, the
                        // wait or Start throws.
                        Cursor currentCursor = Cursor.Current;
                        try
                        {
                            Cursor.Current = Cursors.WaitCursor;

                            serviceController.Stop();
                            // Waits at most 30 seconds; if the service has not stopped by then,
                            // WaitForStatus throws, and the message below asks for a machine
                            // restart.
                            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                            serviceController.Start(); // do not wait for status - do not hold up the UX thread
                        }
                        finally
                        {
                            Cursor.Current = currentCursor;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to restart IntuitUpdateService. Please restart your machine in order for your changes to take effect. "+ex.ToString(), "Program Error");
            }
        }

        /// <summary>
        /// Works like OK but keeps the dialog open. Clearing the dirty state afterwards also resets
        /// the shared-download flag, so a second Apply with no new edits does not restart the
        /// service again.
        /// </summary>
        private void applyButton_Click(object sender, EventArgs e)
        {
            try
            {
                Boolean valid = ValidateSettings();
                if (!valid)
                {
                    return;
                }
                ApplySettings();
                RestartServiceIfNecessary();
                RegisterValueModified(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Program Error");
            }
        }

        private void setDefaultsButton_Click(object sender, EventArgs e)
        {
            permitDiagnosticDataUploadCheckBox.Checked = true;
            // FindString does a prefix match, and the app-config entry sits at index 0, so this
            // selects it.
            installLoggingModeComboBox.SelectedIndex = installLoggingModeComboBox.FindString(SET_IN_APP_CONFIG);
            serverLoggingModeComboBox.SelectedIndex = serverLoggingModeComboBox.FindString(SET_IN_APP_CONFIG);
            serverUdpPortMaskedTextBox.Text = "54437";
            udpGroupAddressPart1MaskedTextBox.Text = "233";
            udpGroupAddressPart2MaskedTextBox.Text = "1";
            udpGroupAddressPart3MaskedTextBox.Text = "10";
            udpGroupAddressPart4MaskedTextBox.Text = "210";
            udpTimeToLiveMaskedTextBox.Text = "1";
        }

        private void serverUdpPortMaskedTextBox_TextChanged(object sender, EventArgs e)
        {
            RegisterValueModified(true);
            mSharedDownloadsSettingModified = true;
        }

        /// <summary>
        /// A dirty form enables Apply and disables Discover Peers until the edits are applied. Only
        /// the clean state clears the shared-download flag; marking dirty leaves it as it is.
        /// </summary>
        private void RegisterValueModified(Boolean dirty)
        {
            applyButton.Enabled = dirty;
            mDiscoverPeersButton.Enabled = !dirty;
            if (!dirty)
            {
                mSharedDownloadsSettingModified = false;
            }
        }

        /// <summary>
        /// Each octet box, like the port and time-to-live boxes, marks the form dirty and schedules
        /// a service restart on apply.
        /// </summary>
        private void udpGroupAddressPart1MaskedTextBox_TextChanged(object sender, EventArgs e)
        {
            RegisterValueModified(true);
            mSharedDownloadsSettingModified = true;
        }

        private void udpGroupAddressPart2MaskedTextBox_TextChanged(object sender, EventArgs e)
        {
            RegisterValueModified(true);
            mSharedDownloadsSettingModified = true;
        }

        private void udpGroupAddressPart3MaskedTextBox_TextChanged(object sender, EventArgs e)
        {
            RegisterValueModified(true);
            mSharedDownloadsSettingModified = true;
        }

        private void udpGroupAddressPart4MaskedTextBox_TextChanged(object sender, EventArgs e)
        {
            RegisterValueModified(true);
            mSharedDownloadsSettingModified = true;
        }

        /// <summary>
        /// Time to live is a shared-download setting, so changing it also triggers the restart.
        /// </summary>
        private void udpTimeToLiveMaskedTextBox_TextChanged(object sender, EventArgs e)
        {
            RegisterValueModified(true);
            mSharedDownloadsSettingModified = true;
        }

        /// <summary>
        /// Marks the form dirty without setting the shared-download flag, so applying only this
        /// change never restarts the service.
        /// </summary>
        private void permitDiagnosticDataUploadCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            RegisterValueModified(true);
        }

        /// <summary>
        /// Shows the peer dialog modally and disposes it after it closes.
        /// </summary>
        private void mDiscoverPeersButton_Click(object sender, EventArgs e)
        {
            using (DiscoverPeersForm discoverPeersForm = new DiscoverPeersForm())
            {
                discoverPeersForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Marks the form dirty without scheduling a restart. It then shows a description chosen by
        /// comparing the selected text with the Debug, Enabled and Disabled names; any other item,
        /// which is the app-config entry, gets the fallback text.
        /// </summary>
        private void installLoggingModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            RegisterValueModified(true);
            if (installLoggingModeComboBox.SelectedItem.ToString() == Intuit.Spc.Esd.Core.Specific.Installation.InstallLoggingMode.Debug.ToString())
            {
                installLoggingModeLabel.Text = "Update installation logging of warning messages, error messages, installer actions, user actions, with extended information about handle creation.";
            }
            else if (installLoggingModeComboBox.SelectedItem.ToString() == Intuit.Spc.Esd.Core.Specific.Installation.InstallLoggingMode.Enabled.ToString())
            {
                installLoggingModeLabel.Text = "Update installation logging of warning messages, error messages, installer actions and user requests.";
            }
            else if (installLoggingModeComboBox.SelectedItem.ToString() == Intuit.Spc.Esd.Core.Specific.Installation.InstallLoggingMode.Disabled.ToString())
            {
                installLoggingModeLabel.Text = "No installation logging occurs.";
            }
            else
            {
                installLoggingModeLabel.Text = "The application setting is used instead.";
            }
        }

        /// <summary>
        /// Mirrors the install logging handler for the server logging modes. It also does not set
        /// the shared-download flag.
        /// </summary>
        private void serverLoggingModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            RegisterValueModified(true);
            if (serverLoggingModeComboBox.SelectedItem.ToString() == Intuit.Spc.Esd.Client.DataAccess.Portable.ServerLoggingMode.Debug.ToString())
            {
                serverLoggingModeLabel.Text = "Internet response headers are logged during Check for Updates, preinstall file downloading, and content downloading.";
            }
            else if (serverLoggingModeComboBox.SelectedItem.ToString() == Intuit.Spc.Esd.Client.DataAccess.Portable.ServerLoggingMode.Enabled.ToString())
            {
                serverLoggingModeLabel.Text = "Internet response headers are logged during Check for Updates and preinstall file downloading.";
            }
            else if (serverLoggingModeComboBox.SelectedItem.ToString() == Intuit.Spc.Esd.Client.DataAccess.Portable.ServerLoggingMode.Disabled.ToString())
            {
                serverLoggingModeLabel.Text = "No logging of internet response headers occurs.";
            }
            else
            {
                serverLoggingModeLabel.Text = "The application setting is used instead.";
            }
        }
    }
}
