/*
 * Dialog that shows the current Shared Downloads UDP settings and lists peers found on the network
 * for each local application that takes part. The constructor copies the port, group address and
 * time-to-live from the global settings into read-only labels. Discovery runs once when the form
 * loads and again on each Refresh click. DiscoverPeers asks
 * GetSharedDownloadApplicationDescriptors for the qualifying applications, queries the service
 * proxy once per application, and adds one row per reported peer, then sums the rows in the status
 * line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Intuit.Spc.Esd.Client.BusinessLogic.Specific.SharedDownloads;
using Intuit.Spc.Esd.WinClient.Api;

namespace Intuit.Spc.Esd.WinClient.Application.ConfigUX
{
	public class DiscoverPeersForm : Form
	{
		private IContainer components;

		private Button mDiscoverPeers;

		private Button setDefaultsButton;

		private MaskedTextBox udpTimeToLiveMaskedTextBox;

		private MaskedTextBox serverUdpPortMaskedTextBox;

		private MaskedTextBox udpGroupAddressPart4MaskedTextBox;

		private MaskedTextBox udpGroupAddressPart3MaskedTextBox;

		private MaskedTextBox udpGroupAddressPart2MaskedTextBox;

		private MaskedTextBox udpGroupAddressPart1MaskedTextBox;

		private Label serverUdpPortLabel;

		private Label udpGroupAddressLabel;

		private Label udpTimeToLiveLabel;

		private Label dotLabel;

		private Label label2;

		private Label label1;

		private Label label3;

		private Label label4;

		private Label label5;

		private Label mUdpPort;

		private Label mGroupAddress;

		private Label mTimeToLive;

		private Button mOK;

		private Button mRetryButton;

		private Label mStatus;

		private ListView mDiscoveredPeersView;

		private ColumnHeader applicationColumn;

		private ColumnHeader machineColumn;

		private ColumnHeader versionColumn;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			mDiscoverPeers = new Button();
			setDefaultsButton = new Button();
			udpTimeToLiveMaskedTextBox = new MaskedTextBox();
			serverUdpPortMaskedTextBox = new MaskedTextBox();
			udpGroupAddressPart4MaskedTextBox = new MaskedTextBox();
			udpGroupAddressPart3MaskedTextBox = new MaskedTextBox();
			udpGroupAddressPart2MaskedTextBox = new MaskedTextBox();
			udpGroupAddressPart1MaskedTextBox = new MaskedTextBox();
			serverUdpPortLabel = new Label();
			udpGroupAddressLabel = new Label();
			udpTimeToLiveLabel = new Label();
			dotLabel = new Label();
			label2 = new Label();
			label1 = new Label();
			label3 = new Label();
			label4 = new Label();
			label5 = new Label();
			mUdpPort = new Label();
			mGroupAddress = new Label();
			mTimeToLive = new Label();
			mOK = new Button();
			mRetryButton = new Button();
			mStatus = new Label();
			mDiscoveredPeersView = new ListView();
			applicationColumn = new ColumnHeader();
			machineColumn = new ColumnHeader();
			versionColumn = new ColumnHeader();
			SuspendLayout();
			mDiscoverPeers.Location = new System.Drawing.Point(122, 87);
			mDiscoverPeers.Name = "mDiscoverPeers";
			mDiscoverPeers.Size = new System.Drawing.Size(91, 23);
			mDiscoverPeers.TabIndex = 11;
			mDiscoverPeers.Text = "Discover Peers";
			mDiscoverPeers.UseVisualStyleBackColor = true;
			setDefaultsButton.FlatStyle = FlatStyle.System;
			setDefaultsButton.Location = new System.Drawing.Point(6, 87);
			setDefaultsButton.Margin = new Padding(3, 13, 3, 3);
			setDefaultsButton.Name = "setDefaultsButton";
			setDefaultsButton.Size = new System.Drawing.Size(110, 23);
			setDefaultsButton.TabIndex = 10;
			setDefaultsButton.Text = "Restore Defaults";
			setDefaultsButton.UseVisualStyleBackColor = true;
			udpTimeToLiveMaskedTextBox.HidePromptOnLeave = true;
			udpTimeToLiveMaskedTextBox.Location = new System.Drawing.Point(197, 58);
			udpTimeToLiveMaskedTextBox.Mask = "######";
			udpTimeToLiveMaskedTextBox.Name = "udpTimeToLiveMaskedTextBox";
			udpTimeToLiveMaskedTextBox.Size = new System.Drawing.Size(47, 20);
			udpTimeToLiveMaskedTextBox.TabIndex = 6;
			serverUdpPortMaskedTextBox.HidePromptOnLeave = true;
			serverUdpPortMaskedTextBox.Location = new System.Drawing.Point(197, 6);
			serverUdpPortMaskedTextBox.Mask = "######";
			serverUdpPortMaskedTextBox.Name = "serverUdpPortMaskedTextBox";
			serverUdpPortMaskedTextBox.Size = new System.Drawing.Size(44, 20);
			serverUdpPortMaskedTextBox.TabIndex = 1;
			udpGroupAddressPart4MaskedTextBox.HidePromptOnLeave = true;
			udpGroupAddressPart4MaskedTextBox.Location = new System.Drawing.Point(296, 32);
			udpGroupAddressPart4MaskedTextBox.Mask = "###";
			udpGroupAddressPart4MaskedTextBox.Name = "udpGroupAddressPart4MaskedTextBox";
			udpGroupAddressPart4MaskedTextBox.Size = new System.Drawing.Size(27, 20);
			udpGroupAddressPart4MaskedTextBox.TabIndex = 5;
			udpGroupAddressPart3MaskedTextBox.HidePromptOnLeave = true;
			udpGroupAddressPart3MaskedTextBox.Location = new System.Drawing.Point(263, 32);
			udpGroupAddressPart3MaskedTextBox.Mask = "###";
			udpGroupAddressPart3MaskedTextBox.Name = "udpGroupAddressPart3MaskedTextBox";
			udpGroupAddressPart3MaskedTextBox.Size = new System.Drawing.Size(27, 20);
			udpGroupAddressPart3MaskedTextBox.TabIndex = 4;
			udpGroupAddressPart2MaskedTextBox.HidePromptOnLeave = true;
			udpGroupAddressPart2MaskedTextBox.Location = new System.Drawing.Point(230, 32);
			udpGroupAddressPart2MaskedTextBox.Mask = "###";
			udpGroupAddressPart2MaskedTextBox.Name = "udpGroupAddressPart2MaskedTextBox";
			udpGroupAddressPart2MaskedTextBox.Size = new System.Drawing.Size(27, 20);
			udpGroupAddressPart2MaskedTextBox.TabIndex = 3;
			udpGroupAddressPart1MaskedTextBox.HidePromptOnLeave = true;
			udpGroupAddressPart1MaskedTextBox.Location = new System.Drawing.Point(197, 32);
			udpGroupAddressPart1MaskedTextBox.Mask = "###";
			udpGroupAddressPart1MaskedTextBox.Name = "udpGroupAddressPart1MaskedTextBox";
			udpGroupAddressPart1MaskedTextBox.Size = new System.Drawing.Size(27, 20);
			udpGroupAddressPart1MaskedTextBox.TabIndex = 2;
			serverUdpPortLabel.AutoSize = true;
			serverUdpPortLabel.Location = new System.Drawing.Point(6, 9);
			serverUdpPortLabel.Name = "serverUdpPortLabel";
			serverUdpPortLabel.Size = new System.Drawing.Size(89, 13);
			serverUdpPortLabel.TabIndex = 1;
			serverUdpPortLabel.Text = "Server UDP Port:";
			udpGroupAddressLabel.AutoSize = true;
			udpGroupAddressLabel.Location = new System.Drawing.Point(6, 35);
			udpGroupAddressLabel.Name = "udpGroupAddressLabel";
			udpGroupAddressLabel.Size = new System.Drawing.Size(106, 13);
			udpGroupAddressLabel.TabIndex = 1;
			udpGroupAddressLabel.Text = "UDP Group Address:";
			udpTimeToLiveLabel.AutoSize = true;
			udpTimeToLiveLabel.Location = new System.Drawing.Point(6, 61);
			udpTimeToLiveLabel.Name = "udpTimeToLiveLabel";
			udpTimeToLiveLabel.Size = new System.Drawing.Size(185, 13);
			udpTimeToLiveLabel.TabIndex = 1;
			udpTimeToLiveLabel.Text = "UDP Multicast Message Time to Live:";
			dotLabel.AutoSize = true;
			dotLabel.Location = new System.Drawing.Point(256, 37);
			dotLabel.Name = "dotLabel";
			dotLabel.Size = new System.Drawing.Size(10, 13);
			dotLabel.TabIndex = 7;
			dotLabel.Text = ".";
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(289, 37);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(10, 13);
			label2.TabIndex = 9;
			label2.Text = ".";
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(223, 38);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(10, 13);
			label1.TabIndex = 8;
			label1.Text = ".";
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(12, 19);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(89, 13);
			label3.TabIndex = 4;
			label3.Text = "Server UDP Port:";
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(12, 45);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(106, 13);
			label4.TabIndex = 3;
			label4.Text = "UDP Group Address:";
			label5.AutoSize = true;
			label5.Location = new System.Drawing.Point(12, 71);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(185, 13);
			label5.TabIndex = 2;
			label5.Text = "UDP Multicast Message Time to Live:";
			mUdpPort.AutoSize = true;
			mUdpPort.Location = new System.Drawing.Point(221, 19);
			mUdpPort.Name = "mUdpPort";
			mUdpPort.Size = new System.Drawing.Size(35, 13);
			mUdpPort.TabIndex = 5;
			mUdpPort.Text = "label6";
			mGroupAddress.AutoSize = true;
			mGroupAddress.Location = new System.Drawing.Point(221, 45);
			mGroupAddress.Name = "mGroupAddress";
			mGroupAddress.Size = new System.Drawing.Size(35, 13);
			mGroupAddress.TabIndex = 6;
			mGroupAddress.Text = "label7";
			mTimeToLive.AutoSize = true;
			mTimeToLive.Location = new System.Drawing.Point(221, 71);
			mTimeToLive.Name = "mTimeToLive";
			mTimeToLive.Size = new System.Drawing.Size(35, 13);
			mTimeToLive.TabIndex = 7;
			mTimeToLive.Text = "label8";
			mOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			mOK.DialogResult = DialogResult.OK;
			mOK.Location = new System.Drawing.Point(378, 218);
			mOK.Name = "mOK";
			mOK.Size = new System.Drawing.Size(75, 23);
			mOK.TabIndex = 0;
			mOK.Text = "OK";
			mOK.UseVisualStyleBackColor = true;
			mOK.Click += mOK_Click;
			mRetryButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			mRetryButton.Location = new System.Drawing.Point(297, 218);
			mRetryButton.Name = "mRetryButton";
			mRetryButton.Size = new System.Drawing.Size(75, 23);
			mRetryButton.TabIndex = 1;
			mRetryButton.Text = "Refresh";
			mRetryButton.UseVisualStyleBackColor = true;
			mRetryButton.Click += mRetryButton_Click;
			mStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			mStatus.AutoSize = true;
			mStatus.Location = new System.Drawing.Point(15, 223);
			mStatus.Name = "mStatus";
			mStatus.Size = new System.Drawing.Size(35, 13);
			mStatus.TabIndex = 12;
			mStatus.Text = "label6";
			mDiscoveredPeersView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			mDiscoveredPeersView.Columns.AddRange(new ColumnHeader[] { applicationColumn, machineColumn, versionColumn });
			mDiscoveredPeersView.Location = new System.Drawing.Point(15, 98);
			mDiscoveredPeersView.Name = "mDiscoveredPeersView";
			mDiscoveredPeersView.Size = new System.Drawing.Size(438, 112);
			mDiscoveredPeersView.TabIndex = 13;
			mDiscoveredPeersView.UseCompatibleStateImageBehavior = false;
			mDiscoveredPeersView.View = View.Details;
			applicationColumn.Text = "Application Name";
			applicationColumn.Width = 163;
			machineColumn.Text = "Machine Name";
			machineColumn.Width = 142;
			versionColumn.Text = "Update Service Version";
			versionColumn.Width = 164;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(467, 253);
			base.Controls.Add(mDiscoveredPeersView);
			base.Controls.Add(mStatus);
			base.Controls.Add(mRetryButton);
			base.Controls.Add(mOK);
			base.Controls.Add(mTimeToLive);
			base.Controls.Add(mGroupAddress);
			base.Controls.Add(mUdpPort);
			base.Controls.Add(label3);
			base.Controls.Add(label4);
			base.Controls.Add(label5);
			base.Name = "DiscoverPeersForm";
			base.SizeGripStyle = SizeGripStyle.Hide;
			base.StartPosition = FormStartPosition.CenterParent;
			Text = "Discover Peers";
			ResumeLayout(false);
			PerformLayout();
		}

		public DiscoverPeersForm()
		{
			InitializeComponent();
			// If the settings cannot be read, the exception text is shown and the form still
			// opens, with the labels keeping their designer text such as "label6".
			try
			{
				Intuit.Spc.Esd.WinClient.Api.Configuration.GlobalSettings globalSettings = Intuit.Spc.Esd.WinClient.Api.Configuration.ConfigurationManager.GetGlobalSettings();
				mUdpPort.Text = globalSettings.SharedDownloads.ServerUdpPort.ToString();
				mGroupAddress.Text = globalSettings.SharedDownloads.UdpGroupAddress.ToString();
				mTimeToLive.Text = globalSettings.SharedDownloads.TimeToLive.ToString();
				applicationColumn.AutoResize(ColumnHeaderAutoResizeStyle.None);
				machineColumn.AutoResize(ColumnHeaderAutoResizeStyle.None);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "Program Error");
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Discovery runs synchronously after the base load, so the dialog waits on the network
			// query before it becomes usable.
			DiscoverPeers();
		}

		private void mRetryButton_Click(object sender, EventArgs e)
		{
			DiscoverPeers();
		}

		private void DiscoverPeers()
		{
			mStatus.Text = "";
			// The previous cursor is saved here so the finally block can restore it on every exit,
			// including the early return when the service is unavailable.
			Cursor current = Cursor.Current;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// Rows are cleared before any query, so a failed or aborted refresh leaves an
				// empty list rather than stale results.
				mDiscoveredPeersView.Items.Clear();
				List<ApplicationDescriptor> sharedDownloadApplicationDescriptors = GetSharedDownloadApplicationDescriptors();
				CachedFileClientServiceProxy cachedFileClientServiceProxy = new CachedFileClientServiceProxy();
				if (!cachedFileClientServiceProxy.Available)
				{
					MessageBox.Show("The required service is not responding.\r\n Please make sure the Intuit Update Service v4 is running.");
					return;
				}
				foreach (ApplicationDescriptor application in sharedDownloadApplicationDescriptors)
				{
					List<string> peers = cachedFileClientServiceProxy.DiscoverPeers(application.ApplicationId);
					foreach (string peer in peers)
					{
						ListViewItem listViewItem = new ListViewItem(application.DisplayName, 0);
						// Each peer string is split on ':', with the first part going to the
						// Machine Name column and the second, if present, to the version column.
						// For example, "HOST:4.0" gives "HOST" and "4.0". A string with no colon
						// leaves the version column empty, and any parts after the second are
						// ignored.
						string[] peerParts = peer.Split(':');
						listViewItem.SubItems.Add(peerParts[0]);
						if (peerParts.Length > 1)
						{
							listViewItem.SubItems.Add(peerParts[1]);
						}
						mDiscoveredPeersView.Items.Add(listViewItem);
					}
				}
				// The count covers rows from all applications, so one machine reported for two
				// applications is counted twice.
				if (mDiscoveredPeersView.Items.Count == 0)
				{
					mStatus.Text = "No peers were discovered.";
				}
				else if (mDiscoveredPeersView.Items.Count == 1)
				{
					mStatus.Text = "Found 1 peer.";
				}
				else
				{
					mStatus.Text = "Found " + mDiscoveredPeersView.Items.Count + " peers.";
				}
			}
			catch (Exception ex)
			{
				string text = "An error occurred while trying to discover peers. This may occur when a firewall is blocking communication.\n\nAdditional details:\n" + ex;
				MessageBox.Show(text, "Shared Downloads Discovery Error");
			}
			finally
			{
				Cursor.Current = current;
			}
		}

		private List<ApplicationDescriptor> GetSharedDownloadApplicationDescriptors()
		{
			List<ApplicationDescriptor> sharedDownloadApplicationDescriptors = new List<ApplicationDescriptor>();
			List<ApplicationDescriptor> allRegisteredApplications = ApplicationDescriptor.GetAllRegisteredApplications();
			// With nothing registered, the message is shown and an empty list is returned, so the
			// caller queries nothing and reports that no peers were found.
			if (allRegisteredApplications.Count == 0)
			{
				MessageBox.Show("There are no applications registered on this machine.");
				return sharedDownloadApplicationDescriptors;
			}
			foreach (ApplicationDescriptor application in allRegisteredApplications)
			{
				// Only applications for which this check passes are returned and queried for
				// peers.
				if (Utilities.IsClientLanCommunicationAllowed(application.ApplicationId))
				{
					sharedDownloadApplicationDescriptors.Add(application);
				}
			}
			if (sharedDownloadApplicationDescriptors.Count == 0)
			{
				MessageBox.Show("There are no Shared Downloads client applications registered on this machine.");
				return sharedDownloadApplicationDescriptors;
			}
			return sharedDownloadApplicationDescriptors;
		}

		private void mOK_Click(object sender, EventArgs e)
		{
			// mOK also has DialogResult set to OK. Close runs the normal form closing sequence.
			Close();
		}
	}
}
