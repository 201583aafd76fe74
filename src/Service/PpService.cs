/*
 * Runs the window of a service that talks to devices through AmbiNET, laid out as four tabs: a
 * carousel of received services, a web browser for a service's link, a running log, and a list of
 * associated accounts. The constructor builds the controls, loads images and stored accounts,
 * routes AmbiNET device and data events and ProfileManager events to Controller, subscribes this
 * form to Controller's command events and to connection events, then starts AmbiNET in a mode
 * chosen by platform. Those events can arrive off the UI thread, so each handler re-runs itself
 * there through Invoke, and returns at once after disposal or finalization sets the shared
 * m_bFinalizing flag. On the Accounts tab the text colour of the two input boxes records whether
 * each holds the placeholder, invalid or valid text; adding, prompting and resetting all read it,
 * and accounts are saved through Config.
 */
#define debug
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime;

using System.Reflection;
using System.Security.Authentication;

using PortablePersonality;
using PortablePersonality.Protocol;

using CF.ambiNET;
using System.IO;


namespace PortablePersonality.Service
{
	public class PpService : System.Windows.Forms.Form
	{
        /// <summary>
        /// The placeholder texts pair with the text colour, which carries each account box's state:
        /// Gray means the placeholder is showing, Red means the typed text failed a check, Black
        /// means it passed. AddAccount and CheckUnfinishedAccount read only the colour, so these
        /// colours must stay in step with them.
        /// </summary>
        private const string c_initialAccountName = "Enter Account Name..";
        private const string c_initialPassword    = "Enter Password..";
        private const string c_initialListViewItemText = "Add Account Names..";

        private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage m_tabServices;
		private System.Windows.Forms.TabPage m_tabServiceBrowser;
		private System.Windows.Forms.TabPage m_tabLog;
		private System.Windows.Forms.Label labelAvailableServices;
		private System.Windows.Forms.Label labelServiceInformation;
		private System.Windows.Forms.PictureBox pictureBoxServiceBarBackground;
		private System.Windows.Forms.TabPage m_tabAccounts;
		private System.Windows.Forms.Label labelServiceDescription;
		private System.Windows.Forms.Label labelServiceName;
		private System.Windows.Forms.Label labelServiceProvider;
		private System.Windows.Forms.Label labelServiceLink;
		private System.Windows.Forms.Panel panelServiceBrowser;
		private System.Windows.Forms.Label labelNoLinkSpecified;
		private System.Windows.Forms.WebBrowser webServiceBrowser;
		private System.Windows.Forms.Panel panelLog;
		private System.Windows.Forms.TextBox textBoxLog;
	    private System.Windows.Forms.Panel panelInfo;
		private System.Windows.Forms.TextBox textBoxInfo;
		private System.Windows.Forms.Label labelP2Info;
		private System.Windows.Forms.PictureBox pictureBoxIcon;
		private System.Windows.Forms.PictureBox pictureBoxIconDeactivated1;
		private System.Windows.Forms.PictureBox pictureBoxIconOver;
		private System.Windows.Forms.PictureBox pictureBoxIconDeactivated2;
		private System.Windows.Forms.PictureBox pictureBoxRightArrow;
		private System.Windows.Forms.PictureBox pictureBoxLeftArrow;
        public System.Windows.Forms.Panel panelServices;
		internal System.Windows.Forms.TextBox textBoxServiceDescription;
		internal System.Windows.Forms.TextBox textBoxServiceName;
		internal System.Windows.Forms.TextBox textBoxServiceProvider;
		internal System.Windows.Forms.TextBox textBoxServiceLink;
		private System.Windows.Forms.PictureBox pictureBoxRightArrowOver;
		private System.Windows.Forms.PictureBox pictureBoxLeftArrowOver;
		private System.Windows.Forms.TextBox m_textBoxPassword;
		private System.Windows.Forms.TextBox m_textBoxAccountName;
		private System.Windows.Forms.Button m_btnRemoveAccount;
		private System.Windows.Forms.Button m_btnAddAccount;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView m_listViewAccountNames;
		private System.Windows.Forms.LinkLabel m_linkLabelPassword;
		private System.Windows.Forms.LinkLabel m_linkLabelAccountName;

        private System.Windows.Forms.ImageList m_iconList;
		/// <summary>
		/// Created in GUI_OnLoad and attached to panelServices; each received service is added to
		/// it, and the arrow clicks rotate it.
		/// </summary>
		private ServiceIconRotator m_serviceRotator;

		/// <summary>
		/// Text and caption for the message box shown when the red "!" marker beside a box is
		/// clicked; the TextChanged handlers set them when they show the marker.
		/// </summary>
		private string m_errorMsgAccountName;
		private string m_errorCaptionAccountName;
		private string m_errorMsgPassword;
		private string m_errorCaptionPassword;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.m_tabServices = new System.Windows.Forms.TabPage();
			this.panelServices = new System.Windows.Forms.Panel();
			this.pictureBoxLeftArrow = new System.Windows.Forms.PictureBox();
			this.pictureBoxRightArrow = new System.Windows.Forms.PictureBox();
			this.pictureBoxLeftArrowOver = new System.Windows.Forms.PictureBox();
			this.pictureBoxRightArrowOver = new System.Windows.Forms.PictureBox();
			this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
			this.pictureBoxIconDeactivated2 = new System.Windows.Forms.PictureBox();
			this.pictureBoxIconDeactivated1 = new System.Windows.Forms.PictureBox();
			this.pictureBoxIconOver = new System.Windows.Forms.PictureBox();
			this.textBoxServiceLink = new System.Windows.Forms.TextBox();
			this.labelServiceLink = new System.Windows.Forms.Label();
			this.textBoxServiceProvider = new System.Windows.Forms.TextBox();
			this.labelServiceProvider = new System.Windows.Forms.Label();
			this.textBoxServiceDescription = new System.Windows.Forms.TextBox();
			this.textBoxServiceName = new System.Windows.Forms.TextBox();
			this.labelServiceDescription = new System.Windows.Forms.Label();
			this.labelServiceName = new System.Windows.Forms.Label();
			this.pictureBoxServiceBarBackground = new System.Windows.Forms.PictureBox();
			this.labelServiceInformation = new System.Windows.Forms.Label();
			this.labelAvailableServices = new System.Windows.Forms.Label();
			this.m_tabServiceBrowser = new System.Windows.Forms.TabPage();
			this.panelServiceBrowser = new System.Windows.Forms.Panel();
			this.labelNoLinkSpecified = new System.Windows.Forms.Label();
			this.webServiceBrowser = new System.Windows.Forms.WebBrowser();
			this.m_tabLog = new System.Windows.Forms.TabPage();
			this.panelLog = new System.Windows.Forms.Panel();
			this.textBoxLog = new System.Windows.Forms.TextBox();
			this.m_tabAccounts = new System.Windows.Forms.TabPage();
			this.panelInfo = new System.Windows.Forms.Panel();
			this.m_btnAddAccount = new System.Windows.Forms.Button();
			this.m_linkLabelPassword = new System.Windows.Forms.LinkLabel();
			this.m_linkLabelAccountName = new System.Windows.Forms.LinkLabel();
			this.m_listViewAccountNames = new System.Windows.Forms.ListView();
			this.m_iconList = new System.Windows.Forms.ImageList();
			this.m_textBoxPassword = new System.Windows.Forms.TextBox();
			this.m_textBoxAccountName = new System.Windows.Forms.TextBox();
			this.m_btnRemoveAccount = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxInfo = new System.Windows.Forms.TextBox();
			this.labelP2Info = new System.Windows.Forms.Label();
			this.tabControl.SuspendLayout();
			this.m_tabServices.SuspendLayout();
			this.panelServices.SuspendLayout();
			this.m_tabServiceBrowser.SuspendLayout();
			this.panelServiceBrowser.SuspendLayout();
			this.m_tabLog.SuspendLayout();
			this.panelLog.SuspendLayout();
			this.m_tabAccounts.SuspendLayout();
			this.panelInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.m_tabServices);
			this.tabControl.Controls.Add(this.m_tabServiceBrowser);
			this.tabControl.Controls.Add(this.m_tabLog);
			this.tabControl.Controls.Add(this.m_tabAccounts);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(246, 274);
			this.tabControl.TabIndex = 0;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// m_tabServices
			// 
			this.m_tabServices.Controls.Add(this.panelServices);
			this.m_tabServices.Location = new System.Drawing.Point(4, 25);
			this.m_tabServices.Name = "m_tabServices";
			this.m_tabServices.Size = new System.Drawing.Size(238, 245);
			this.m_tabServices.Text = "Main";
			// 
			// panelServices
			// 
			this.panelServices.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.panelServices.Controls.Add(this.pictureBoxLeftArrow);
			this.panelServices.Controls.Add(this.pictureBoxRightArrow);
			this.panelServices.Controls.Add(this.pictureBoxLeftArrowOver);
			this.panelServices.Controls.Add(this.pictureBoxRightArrowOver);
			this.panelServices.Controls.Add(this.pictureBoxIcon);
			this.panelServices.Controls.Add(this.pictureBoxIconDeactivated2);
			this.panelServices.Controls.Add(this.pictureBoxIconDeactivated1);
			this.panelServices.Controls.Add(this.pictureBoxIconOver);
			this.panelServices.Controls.Add(this.textBoxServiceLink);
			this.panelServices.Controls.Add(this.labelServiceLink);
			this.panelServices.Controls.Add(this.textBoxServiceProvider);
			this.panelServices.Controls.Add(this.labelServiceProvider);
			this.panelServices.Controls.Add(this.textBoxServiceDescription);
			this.panelServices.Controls.Add(this.textBoxServiceName);
			this.panelServices.Controls.Add(this.labelServiceDescription);
			this.panelServices.Controls.Add(this.labelServiceName);
			this.panelServices.Controls.Add(this.pictureBoxServiceBarBackground);
			this.panelServices.Controls.Add(this.labelServiceInformation);
			this.panelServices.Controls.Add(this.labelAvailableServices);
			this.panelServices.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelServices.Location = new System.Drawing.Point(0, 0);
			this.panelServices.Name = "panelServices";
			this.panelServices.Size = new System.Drawing.Size(238, 245);
			// 
			// pictureBoxLeftArrow
			// 
			this.pictureBoxLeftArrow.Location = new System.Drawing.Point(0, 36);
			this.pictureBoxLeftArrow.Name = "pictureBoxLeftArrow";
			this.pictureBoxLeftArrow.Size = new System.Drawing.Size(17, 75);
			this.pictureBoxLeftArrow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBoxLeftArrow_MouseDown);
			this.pictureBoxLeftArrow.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxLeftArrow_MouseUp);
			this.pictureBoxLeftArrow.Click += new System.EventHandler(this.pictureBoxLeftArrow_Click);
			// 
			// pictureBoxRightArrow
			// 
			this.pictureBoxRightArrow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBoxRightArrow.Location = new System.Drawing.Point(221, 36);
			this.pictureBoxRightArrow.Name = "pictureBoxRightArrow";
			this.pictureBoxRightArrow.Size = new System.Drawing.Size(17, 75);
			this.pictureBoxRightArrow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBoxRightArrow_MouseDown);
			this.pictureBoxRightArrow.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxRightArrow_MouseUp);
			this.pictureBoxRightArrow.Click += new System.EventHandler(this.pictureBoxRightArrow_Click);
			// 
			// pictureBoxLeftArrowOver
			// 
			this.pictureBoxLeftArrowOver.Location = new System.Drawing.Point(0, 36);
			this.pictureBoxLeftArrowOver.Name = "pictureBoxLeftArrowOver";
			this.pictureBoxLeftArrowOver.Size = new System.Drawing.Size(17, 75);
			this.pictureBoxLeftArrowOver.Visible = false;
			// 
			// pictureBoxRightArrowOver
			// 
			this.pictureBoxRightArrowOver.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBoxRightArrowOver.Location = new System.Drawing.Point(221, 36);
			this.pictureBoxRightArrowOver.Name = "pictureBoxRightArrowOver";
			this.pictureBoxRightArrowOver.Size = new System.Drawing.Size(17, 75);
			this.pictureBoxRightArrowOver.Visible = false;
			// 
			// pictureBoxIcon
			// 
			this.pictureBoxIcon.Location = new System.Drawing.Point(86, 32);
			this.pictureBoxIcon.Name = "pictureBoxIcon";
			this.pictureBoxIcon.Size = new System.Drawing.Size(67, 67);
			this.pictureBoxIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBoxIcon_MouseDown);
			this.pictureBoxIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxIcon_MouseUp);
			this.pictureBoxIcon.Click += new System.EventHandler(this.pictureBoxIcon_Click);
			// 
			// pictureBoxIconDeactivated2
			// 
			this.pictureBoxIconDeactivated2.Location = new System.Drawing.Point(165, 39);
			this.pictureBoxIconDeactivated2.Name = "pictureBoxIconDeactivated2";
			this.pictureBoxIconDeactivated2.Size = new System.Drawing.Size(46, 46);
			// 
			// pictureBoxIconDeactivated1
			// 
			this.pictureBoxIconDeactivated1.Location = new System.Drawing.Point(28, 39);
			this.pictureBoxIconDeactivated1.Name = "pictureBoxIconDeactivated1";
			this.pictureBoxIconDeactivated1.Size = new System.Drawing.Size(46, 46);
			// 
			// pictureBoxIconOver
			// 
			this.pictureBoxIconOver.Location = new System.Drawing.Point(86, 32);
			this.pictureBoxIconOver.Name = "pictureBoxIconOver";
			this.pictureBoxIconOver.Size = new System.Drawing.Size(67, 67);
			this.pictureBoxIconOver.Visible = false;
			// 
			// textBoxServiceLink
			// 
			this.textBoxServiceLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxServiceLink.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textBoxServiceLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.textBoxServiceLink.ForeColor = System.Drawing.SystemColors.Info;
			this.textBoxServiceLink.Location = new System.Drawing.Point(89, 221);
			this.textBoxServiceLink.Name = "textBoxServiceLink";
			this.textBoxServiceLink.Size = new System.Drawing.Size(149, 21);
			this.textBoxServiceLink.TabIndex = 13;
			// 
			// labelServiceLink
			// 
			this.labelServiceLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.labelServiceLink.ForeColor = System.Drawing.SystemColors.Info;
			this.labelServiceLink.Location = new System.Drawing.Point(7, 222);
			this.labelServiceLink.Name = "labelServiceLink";
			this.labelServiceLink.Size = new System.Drawing.Size(89, 20);
			this.labelServiceLink.Text = "Service Link:";
			// 
			// textBoxServiceProvider
			// 
			this.textBoxServiceProvider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxServiceProvider.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textBoxServiceProvider.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.textBoxServiceProvider.ForeColor = System.Drawing.SystemColors.Info;
			this.textBoxServiceProvider.Location = new System.Drawing.Point(89, 204);
			this.textBoxServiceProvider.Name = "textBoxServiceProvider";
			this.textBoxServiceProvider.Size = new System.Drawing.Size(149, 21);
			this.textBoxServiceProvider.TabIndex = 10;
			// 
			// labelServiceProvider
			// 
			this.labelServiceProvider.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.labelServiceProvider.ForeColor = System.Drawing.SystemColors.Info;
			this.labelServiceProvider.Location = new System.Drawing.Point(7, 205);
			this.labelServiceProvider.Name = "labelServiceProvider";
			this.labelServiceProvider.Size = new System.Drawing.Size(89, 20);
			this.labelServiceProvider.Text = "Provider:";
			// 
			// textBoxServiceDescription
			// 
			this.textBoxServiceDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxServiceDescription.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textBoxServiceDescription.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.textBoxServiceDescription.ForeColor = System.Drawing.SystemColors.Info;
			this.textBoxServiceDescription.Location = new System.Drawing.Point(88, 171);
			this.textBoxServiceDescription.Multiline = true;
			this.textBoxServiceDescription.Name = "textBoxServiceDescription";
			this.textBoxServiceDescription.Size = new System.Drawing.Size(150, 36);
			this.textBoxServiceDescription.TabIndex = 7;
			// 
			// textBoxServiceName
			// 
			this.textBoxServiceName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxServiceName.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textBoxServiceName.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.textBoxServiceName.ForeColor = System.Drawing.SystemColors.Info;
			this.textBoxServiceName.Location = new System.Drawing.Point(89, 153);
			this.textBoxServiceName.Name = "textBoxServiceName";
			this.textBoxServiceName.Size = new System.Drawing.Size(149, 21);
			this.textBoxServiceName.TabIndex = 6;
			// 
			// labelServiceDescription
			// 
			this.labelServiceDescription.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.labelServiceDescription.ForeColor = System.Drawing.SystemColors.Info;
			this.labelServiceDescription.Location = new System.Drawing.Point(7, 172);
			this.labelServiceDescription.Name = "labelServiceDescription";
			this.labelServiceDescription.Size = new System.Drawing.Size(89, 20);
			this.labelServiceDescription.Text = "Description:";
			// 
			// labelServiceName
			// 
			this.labelServiceName.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.labelServiceName.ForeColor = System.Drawing.SystemColors.Info;
			this.labelServiceName.Location = new System.Drawing.Point(7, 154);
			this.labelServiceName.Name = "labelServiceName";
			this.labelServiceName.Size = new System.Drawing.Size(89, 20);
			this.labelServiceName.Text = "Service Name:";
			// 
			// pictureBoxServiceBarBackground
			// 
			this.pictureBoxServiceBarBackground.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBoxServiceBarBackground.Location = new System.Drawing.Point(0, 19);
			this.pictureBoxServiceBarBackground.Name = "pictureBoxServiceBarBackground";
			this.pictureBoxServiceBarBackground.Size = new System.Drawing.Size(238, 111);
			this.pictureBoxServiceBarBackground.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// labelServiceInformation
			// 
			this.labelServiceInformation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelServiceInformation.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.labelServiceInformation.ForeColor = System.Drawing.SystemColors.Info;
			this.labelServiceInformation.Location = new System.Drawing.Point(2, 135);
			this.labelServiceInformation.Name = "labelServiceInformation";
			this.labelServiceInformation.Size = new System.Drawing.Size(238, 20);
			this.labelServiceInformation.Text = "Service Information";
			// 
			// labelAvailableServices
			// 
			this.labelAvailableServices.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelAvailableServices.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.labelAvailableServices.ForeColor = System.Drawing.SystemColors.Info;
			this.labelAvailableServices.Location = new System.Drawing.Point(3, 2);
			this.labelAvailableServices.Name = "labelAvailableServices";
			this.labelAvailableServices.Size = new System.Drawing.Size(235, 20);
			this.labelAvailableServices.Text = "Available Services";
			// 
			// m_tabServiceBrowser
			// 
			this.m_tabServiceBrowser.Controls.Add(this.panelServiceBrowser);
			this.m_tabServiceBrowser.Location = new System.Drawing.Point(4, 25);
			this.m_tabServiceBrowser.Name = "m_tabServiceBrowser";
			this.m_tabServiceBrowser.Size = new System.Drawing.Size(238, 245);
			this.m_tabServiceBrowser.Text = "Browser";
			// 
			// panelServiceBrowser
			// 
			this.panelServiceBrowser.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.panelServiceBrowser.Controls.Add(this.labelNoLinkSpecified);
			this.panelServiceBrowser.Controls.Add(this.webServiceBrowser);
			this.panelServiceBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelServiceBrowser.Location = new System.Drawing.Point(0, 0);
			this.panelServiceBrowser.Name = "panelServiceBrowser";
			this.panelServiceBrowser.Size = new System.Drawing.Size(238, 245);
			// 
			// labelNoLinkSpecified
			// 
			this.labelNoLinkSpecified.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.labelNoLinkSpecified.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.labelNoLinkSpecified.Location = new System.Drawing.Point(0, 104);
			this.labelNoLinkSpecified.Name = "labelNoLinkSpecified";
			this.labelNoLinkSpecified.Size = new System.Drawing.Size(238, 35);
			this.labelNoLinkSpecified.Text = "NO SERVICE LINK LOADED";
			this.labelNoLinkSpecified.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// webServiceBrowser
			// 
			this.webServiceBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webServiceBrowser.Location = new System.Drawing.Point(0, 0);
			this.webServiceBrowser.Name = "webServiceBrowser";
			this.webServiceBrowser.Size = new System.Drawing.Size(238, 245);
			this.webServiceBrowser.Visible = false;
			// 
			// m_tabLog
			// 
			this.m_tabLog.Controls.Add(this.panelLog);
			this.m_tabLog.Location = new System.Drawing.Point(4, 25);
			this.m_tabLog.Name = "m_tabLog";
			this.m_tabLog.Size = new System.Drawing.Size(238, 245);
			this.m_tabLog.Text = "Log";
			// 
			// panelLog
			// 
			this.panelLog.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.panelLog.Controls.Add(this.textBoxLog);
			this.panelLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelLog.Location = new System.Drawing.Point(0, 0);
			this.panelLog.Name = "panelLog";
			this.panelLog.Size = new System.Drawing.Size(238, 245);
			// 
			// textBoxLog
			// 
			this.textBoxLog.BackColor = System.Drawing.SystemColors.Info;
			this.textBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxLog.Font = new System.Drawing.Font("Courier New", 10F, System.Drawing.FontStyle.Regular);
			this.textBoxLog.Location = new System.Drawing.Point(0, 0);
			this.textBoxLog.Multiline = true;
			this.textBoxLog.Name = "textBoxLog";
			this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxLog.Size = new System.Drawing.Size(238, 245);
			this.textBoxLog.TabIndex = 0;
			// 
			// m_tabAccounts
			// 
			this.m_tabAccounts.Controls.Add(this.panelInfo);
			this.m_tabAccounts.Location = new System.Drawing.Point(4, 25);
			this.m_tabAccounts.Name = "m_tabAccounts";
			this.m_tabAccounts.Size = new System.Drawing.Size(238, 245);
			this.m_tabAccounts.Text = "Accounts";
			// 
			// panelInfo
			// 
			this.panelInfo.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.panelInfo.Controls.Add(this.m_btnAddAccount);
			this.panelInfo.Controls.Add(this.m_linkLabelPassword);
			this.panelInfo.Controls.Add(this.m_linkLabelAccountName);
			this.panelInfo.Controls.Add(this.m_listViewAccountNames);
			this.panelInfo.Controls.Add(this.m_textBoxPassword);
			this.panelInfo.Controls.Add(this.m_textBoxAccountName);
			this.panelInfo.Controls.Add(this.m_btnRemoveAccount);
			this.panelInfo.Controls.Add(this.label2);
			this.panelInfo.Controls.Add(this.label1);
			this.panelInfo.Controls.Add(this.textBoxInfo);
			this.panelInfo.Controls.Add(this.labelP2Info);
			this.panelInfo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelInfo.Location = new System.Drawing.Point(0, 0);
			this.panelInfo.Name = "panelInfo";
			this.panelInfo.Size = new System.Drawing.Size(238, 245);
			// 
			// m_btnAddAccount
			// 
			this.m_btnAddAccount.Location = new System.Drawing.Point(4, 109);
			this.m_btnAddAccount.Name = "m_btnAddAccount";
			this.m_btnAddAccount.Size = new System.Drawing.Size(18, 15);
			this.m_btnAddAccount.TabIndex = 12;
			this.m_btnAddAccount.Text = "+";
			this.m_btnAddAccount.Click += new System.EventHandler(this.m_btnAddAccount_Click);
			// 
			// m_linkLabelPassword
			// 
			this.m_linkLabelPassword.ForeColor = System.Drawing.Color.Red;
			this.m_linkLabelPassword.Location = new System.Drawing.Point(83, 169);
			this.m_linkLabelPassword.Name = "m_linkLabelPassword";
			this.m_linkLabelPassword.Size = new System.Drawing.Size(10, 20);
			this.m_linkLabelPassword.TabIndex = 24;
			this.m_linkLabelPassword.Text = "!";
			this.m_linkLabelPassword.Visible = false;
			this.m_linkLabelPassword.Click += new System.EventHandler(this.m_linkLabelPassword_Click);
			// 
			// m_linkLabelAccountName
			// 
			this.m_linkLabelAccountName.ForeColor = System.Drawing.Color.Red;
			this.m_linkLabelAccountName.Location = new System.Drawing.Point(83, 125);
			this.m_linkLabelAccountName.Name = "m_linkLabelAccountName";
			this.m_linkLabelAccountName.Size = new System.Drawing.Size(10, 20);
			this.m_linkLabelAccountName.TabIndex = 23;
			this.m_linkLabelAccountName.Text = "!";
			this.m_linkLabelAccountName.Visible = false;
			this.m_linkLabelAccountName.Click += new System.EventHandler(this.m_linkLabelAccountName_Click);
			// 
			// m_listViewAccountNames
			// 
			this.m_listViewAccountNames.BackColor = System.Drawing.Color.White;
			this.m_listViewAccountNames.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.m_listViewAccountNames.LargeImageList = this.m_iconList;
			this.m_listViewAccountNames.Location = new System.Drawing.Point(0, 20);
			this.m_listViewAccountNames.Name = "m_listViewAccountNames";
			this.m_listViewAccountNames.Size = new System.Drawing.Size(238, 83);
			this.m_listViewAccountNames.TabIndex = 19;
			// 
			// m_iconList
			// 
			this.m_iconList.ImageSize = new System.Drawing.Size(16, 16);
			// 
			// m_textBoxPassword
			// 
			this.m_textBoxPassword.ForeColor = System.Drawing.Color.Gray;
			this.m_textBoxPassword.Location = new System.Drawing.Point(93, 166);
			this.m_textBoxPassword.MaxLength = 16;
			this.m_textBoxPassword.Name = "m_textBoxPassword";
			this.m_textBoxPassword.Size = new System.Drawing.Size(142, 23);
			this.m_textBoxPassword.TabIndex = 15;
			this.m_textBoxPassword.LostFocus += new System.EventHandler(this.m_textBoxPassword_LostFocus);
			this.m_textBoxPassword.GotFocus += new System.EventHandler(this.m_textBoxPassword_GotFocus);
			this.m_textBoxPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_textBoxPassword_KeyPress);
			this.m_textBoxPassword.TextChanged += new System.EventHandler(this.m_textBoxPassword_TextChanged);
			// 
			// m_textBoxAccountName
			// 
			this.m_textBoxAccountName.BackColor = System.Drawing.Color.White;
			this.m_textBoxAccountName.ForeColor = System.Drawing.Color.Gray;
			this.m_textBoxAccountName.Location = new System.Drawing.Point(93, 123);
			this.m_textBoxAccountName.MaxLength = 16;
			this.m_textBoxAccountName.Name = "m_textBoxAccountName";
			this.m_textBoxAccountName.Size = new System.Drawing.Size(142, 23);
			this.m_textBoxAccountName.TabIndex = 14;
			this.m_textBoxAccountName.LostFocus += new System.EventHandler(this.m_textBoxAccountName_LostFocus);
			this.m_textBoxAccountName.GotFocus += new System.EventHandler(this.m_textBoxAccountName_GotFocus);
			this.m_textBoxAccountName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.m_textBoxAccountName_KeyPress);
			this.m_textBoxAccountName.TextChanged += new System.EventHandler(this.m_textBoxAccountName_TextChanged);
			// 
			// m_btnRemoveAccount
			// 
			this.m_btnRemoveAccount.Location = new System.Drawing.Point(27, 109);
			this.m_btnRemoveAccount.Name = "m_btnRemoveAccount";
			this.m_btnRemoveAccount.Size = new System.Drawing.Size(16, 15);
			this.m_btnRemoveAccount.TabIndex = 13;
			this.m_btnRemoveAccount.Text = "-";
			this.m_btnRemoveAccount.Click += new System.EventHandler(this.m_btnRemoveAccount_Click);
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label2.Location = new System.Drawing.Point(140, 150);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(107, 20);
			this.label2.Text = "Enter Password:";
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label1.Location = new System.Drawing.Point(112, 106);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(137, 20);
			this.label1.Text = "Enter Account Name:";
			// 
			// textBoxInfo
			// 
			this.textBoxInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxInfo.BackColor = System.Drawing.SystemColors.ControlText;
			this.textBoxInfo.Location = new System.Drawing.Point(0, 20);
			this.textBoxInfo.Multiline = true;
			this.textBoxInfo.Name = "textBoxInfo";
			this.textBoxInfo.Size = new System.Drawing.Size(238, 225);
			this.textBoxInfo.TabIndex = 2;
			// 
			// labelP2Info
			// 
			this.labelP2Info.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelP2Info.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.labelP2Info.ForeColor = System.Drawing.SystemColors.Info;
			this.labelP2Info.Location = new System.Drawing.Point(0, 0);
			this.labelP2Info.Name = "labelP2Info";
			this.labelP2Info.Size = new System.Drawing.Size(239, 20);
			this.labelP2Info.Text = "Portable Personality Config";
			// 
			// PpService
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(246, 274);
			this.Controls.Add(this.tabControl);
			this.Name = "PpService";
			this.Text = "P2-Service";
			this.tabControl.ResumeLayout(false);
			this.m_tabServices.ResumeLayout(false);
			this.panelServices.ResumeLayout(false);
			this.m_tabServiceBrowser.ResumeLayout(false);
			this.panelServiceBrowser.ResumeLayout(false);
			this.m_tabLog.ResumeLayout(false);
			this.panelLog.ResumeLayout(false);
			this.m_tabAccounts.ResumeLayout(false);
			this.panelInfo.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Source of the embedded images and icon loaded by GUI_OnLoad and InitializePictureBoxes.
		/// </summary>
		private System.Reflection.Assembly thisAppAssembly = System.Reflection.Assembly.GetExecutingAssembly();
		/// <summary>
		/// Index of the tab showing before the current change; it starts at 0 to match the
		/// designer's SelectedIndex and tells tabControl_SelectedIndexChanged which tab is being
		/// left.
		/// </summary>
		private int m_iSelectedTabIndex = 0;
		/// <summary>
		/// Placeholder row shown while no account exists. The same instance is added back each time
		/// the list empties, so AddAccount can recognise it by reference at Items[0].
		/// </summary>
		private ListViewItem m_initialListViewItem = null;

		/// <summary>
		/// Set by disposal or finalization; the framework callbacks and loggers below return at
		/// once when it is true, so they touch no control after teardown.
		/// </summary>
		private bool m_bFinalizing = false;
		public PpService()
		{
            // InitializeComponent must run first, since GUI_OnLoad fills controls it creates.
            InitializeComponent();
			GUI_OnLoad();

            // Bind AmbiNET events to local handler
            AmbiNET.Instance.OnDeviceAvailable      += new DeviceHandler(Controller.Instance.Callback_ClientAvailable);
            AmbiNET.Instance.OnDeviceUnavailable    += new DeviceHandler(Controller.Instance.Callback_ClientUnavailable);
            AmbiNET.Instance.OnDeviceConnected      += new DeviceHandler(Controller.Instance.Callback_ClientConnected);
            AmbiNET.Instance.OnDeviceDisconnected   += new DeviceHandler(Controller.Instance.Callback_ClientDisconnected);
            AmbiNET.Instance.OnDataReceived         += new DataReceivedHandler(Controller.Instance.Callback_RecvDataFromClient);
            ProfileManager.Instance.OnProfileUpdated+= new ProfileChangedHandler(Controller.Instance.Callback_ProfileChanged);
            ProfileManager.Instance.OnProfileCreated+= new ProfileChangedHandler(Controller.Instance.Callback_ProfileChanged);
            // Controller's command events come back to this form; received commands also reach
            // LogCommandReceivedEventToGui below, so each one is both parsed and logged.
            Controller.Instance.OnCommandSent       += new CommandSentHandler(this.Callback_CommandSent);
            Controller.Instance.OnCommandReceived   += new CommandReceivedHandler(this.Callback_CommandReceived);

			// Create Loggers
			Controller.Instance.OnCommandReceived   += new CommandReceivedHandler(this.LogCommandReceivedEventToGui);
			// Connection and disconnection get a second subscriber here that only writes to the
			// Log tab; the first, bound above, goes to Controller.
			AmbiNET.Instance.OnDeviceConnected      += new DeviceHandler(LogDeviceConnectedEventToGui);
			AmbiNET.Instance.OnDeviceDisconnected   += new DeviceHandler(LogDeviceDisconnectedEventToGui);

            // Disposal sets the same guard flag as the finalizer and stops the framework, so events
            // arriving after the window closes are ignored.
            this.Disposed += new EventHandler(PpService_Disposed);

            // Start runs after every subscription above, so events raised once the framework is
            // running find their handlers.
            Start();
			// Runs on the UI thread during construction, so LogMessageToGui may touch the log box
			// directly.
			LogMessageToGui("Waiting for connections...");
		}

		~PpService()
		{
			// Raising the flag before Stop makes any handler still being called return without
			// touching controls.
			m_bFinalizing = true;
			Stop();
		}

		static void Main()
		{
			try
			{
                // Run blocks until the form closes; an exception escaping the form or its
                // constructor is only logged through Config, after which Main returns.
                Application.Run(new PpService());
			}
			catch(Exception e)
			{
				Config.Instance.Log(e.Message);
			}
		}

        void Callback_CommandReceived(object sender, Command command, Client client)
        {
            // Only SendService is acted on; other command types fall to default and are ignored
            // here, though LogCommandReceivedEventToGui still logs them.
            if(m_bFinalizing)
                return;
            // Parse Command
            switch(command.CommandType)
            {
                case PpCommand.SendService:
                    AddServiceToGui(sender, command, client);
                    break;
                default:
                    break;
            }
        }

        void Callback_CommandSent (object sender, PpCommand commandType, Client client)
        {
            if(m_bFinalizing)
                return;
            // Sent commands are only logged; LogCommandSentEventToGui does its own switch to the
            // UI thread.
            LogCommandSentEventToGui(sender, commandType, client);
        }

        void LogCommandReceivedEventToGui(object sender, Command command, Client client)
        {
			if(m_bFinalizing)
				return;
			// Framework events can arrive on a non-UI thread. Invoke re-runs this method on the UI
			// thread with the same arguments and blocks the caller until it returns; on that
			// second pass InvokeRequired is false and the else branch runs.
			if(this.InvokeRequired == true)
			{
				this.Invoke(new CommandReceivedHandler(this.LogCommandReceivedEventToGui), new object[]{sender, command, client});
			}
			else
			{
				// The stamp holds only minutes and seconds, so 14:05:09 prints "[05:09]" and lines
				// an hour apart share a stamp; "--->" marks a received command.
				string msg = "[" + DateTime.Now.ToString("mm:ss") + "] ---> " +
								command.CommandType.ToString();
				LogMessageToGui(msg);
			}
			
		}

		void LogCommandSentEventToGui(object sender, PpCommand commandType, Client client)
		{
			if(m_bFinalizing)
				return;
			if(this.InvokeRequired == true)
			{
				this.Invoke(new CommandSentHandler(this.LogCommandSentEventToGui), new object[]{sender, commandType, client});
			}
			else
			{
				// "<---" marks a sent command; after SendServices a blank line separates that
				// exchange from what follows.
				string msg = "[" + DateTime.Now.ToString("mm:ss") + "] <--- " +
					commandType.ToString();
				LogMessageToGui(msg);
				if(commandType == PpCommand.SendServices)
					LogMessageToGui("");
			}
		}

		void LogDeviceConnectedEventToGui(object sender, Device device)
		{
			if(m_bFinalizing)
				return;
			if(this.InvokeRequired == true)
			{
				this.Invoke(new DeviceHandler(this.LogDeviceConnectedEventToGui), new object[]{sender, device});
			}
			else
			{
				// Only the first four characters of the GUID's string form are shown, followed by
				// "..".
				string msg = "[" + DateTime.Now.ToString("mm:ss") + "] -><- Connected to " +
					device.GUID.ToString().Substring(0,4) + "..";
				LogMessageToGui(msg);
            }
		}

		void LogDeviceDisconnectedEventToGui(object sender, Device device)
		{
			if(m_bFinalizing)
				return;
			if(this.InvokeRequired == true)
			{
				this.Invoke(new DeviceHandler(this.LogDeviceDisconnectedEventToGui), new object[]{sender, device});
			}
			else
			{
				string msg = "[" + DateTime.Now.ToString("mm:ss") + "] <--> Disconnected from " +
					device.GUID.ToString().Substring(0,4) + "..";
				LogMessageToGui(msg);
				// The blank line separates this device's lines from whatever is logged next.
				LogMessageToGui("");
			}
		}

		/// <summary>
		/// It touches textBoxLog directly, so callers must be on the UI thread; the handlers above
		/// marshal before calling it.
		/// </summary>
		public void LogMessageToGui(string msg)
		{
			// Appending to Text rebuilds the whole string, so each log line costs more as the log
			// grows. Nothing here trims old lines. The caret goes to the end, the newest line.
			this.textBoxLog.Text += msg + "\r\n";
			textBoxLog.SelectionStart = textBoxLog.Text.Length;
			textBoxLog.ScrollToCaret();
		}

		public void AddServiceToGui(object sender, Command command, Client client)
		{
			if(m_bFinalizing)
				return;
			if(this.InvokeRequired == true)
			{
				// Same marshalling as the log handlers: the method runs again on the UI thread
				// with the same arguments.
				this.Invoke(new CommandReceivedHandler(AddServiceToGui), new object[]{sender, command, client});
			}
			else
			{
				// Args must hold, by position, name, description and provider as strings, the link
				// as a Uri, the icon file name as a string and the icon bytes as a byte array; any
				// other type at a slot makes its cast throw InvalidCastException on the UI thread.
				string name			= (string)command.Args[0];
				string description	= (string)command.Args[1];
				string provider		= (string)command.Args[2];
				Uri link			= (Uri)command.Args[3];
				string fileName		= (string)command.Args[4];
				byte[] fileArray	= (byte[])command.Args[5];

				// The received bytes are wrapped in a MemoryStream so ServiceIcon can read them as
				// a stream, with nothing written to disk.
				MemoryStream fileStream = new MemoryStream(fileArray);

				ServiceIcon icon = new ServiceIcon(fileName, fileStream);

				// The link is kept as its AbsoluteUri string; a null link throws
				// NullReferenceException here.
				ProvidedService newService = new ProvidedService(name, description, provider, link.AbsoluteUri, icon);

				m_serviceRotator.AddServiceProvider(newService);
				// The rotator is attached to panelServices again after every addition.
				m_serviceRotator.AddToControl(this.panelServices);
			}
		}

		protected void Start()
		{
			AmbiNET.Instance.Init("cf.ambinet.communicator.*.dll");

			// The execution mode follows the platform: Windows CE only listens, Windows NT listens
			// and probes. On any other platform neither branch runs, so the framework is
			// initialised but not started, yet the start time below is still written.
			if(Config.PlatformID == PlatformID.WinCE)
			{
				AmbiNET.Instance.Start(ExecutionMode.Listening);
                Config.Instance.LogInfo("P2 Application Online. Execution Mode: Listening Only");
			}
			else if(Config.PlatformID == PlatformID.Win32NT)
			{
                AmbiNET.Instance.Start(ExecutionMode.ListeningAndProbing);
                Config.Instance.LogInfo("P2 Service Online. Execution Mode: Listening and Discovering");
			} 

			// ToOADate stores the time as an OLE Automation date, a double whose whole part counts
			// days and whose fraction is the time of day, so a start at noon ends in .5.
			Config.Instance.SetServiceRegProperty("StartTime", DateTime.Now.ToOADate());
		}

		protected void Stop()
		{
			// Stop runs on every platform, unlike the Start calls; only the log text depends on
			// the platform.
			AmbiNET.Instance.Stop();
			if(Config.PlatformID == PlatformID.WinCE)
			{
			    Config.Instance.LogInfo("P2 Application Offline");
			}
			else if(Config.PlatformID == PlatformID.Win32NT)
			{
				Config.Instance.LogInfo("P2 Service Offline");
			}
		}

		private void PpService_Disposed(object sender, EventArgs e)
		{
			// Raising the flag before Stop keeps callbacks that arrive during shutdown off the
			// form's disposed controls.
			m_bFinalizing = true;
			Stop();
		}

		private void GUI_OnLoad()
		{
			// Images go in first, then the rotator is created and attached to the services panel.
			InitializePictureBoxes();

			m_serviceRotator = new ServiceIconRotator(this);
			m_serviceRotator.AddToControl(this.panelServices);

			// GetManifestResourceStream returns null when no resource has this name, and the Icon
			// constructor then throws, so the name must match the embedded file exactly.
			System.IO.Stream stream = thisAppAssembly.GetManifestResourceStream("PortablePersonality.Resources.user16x256C.ico");

			Icon icon = new Icon(stream);
			stream.Close();

			// This icon is the list's only image, index 0, which every account row uses through
			// ImageIndex.
			m_iconList.Images.Add(icon);

			m_initialListViewItem = new ListViewItem();
			m_initialListViewItem.Tag = c_initialListViewItemText;
			m_initialListViewItem.Text = c_initialListViewItemText;
			m_initialListViewItem.BackColor = m_listViewAccountNames.BackColor;
			m_initialListViewItem.ForeColor = Color.Gray;

			// BeginUpdate and EndUpdate keep the list from redrawing once per added row.
			m_listViewAccountNames.BeginUpdate();
			m_listViewAccountNames.Items.Clear();
			// Each stored account becomes a row whose Tag is the P2UserAccount itself, which
			// RemoveSelectedAccount reads back. With no accounts the placeholder row is shown in
			// List view with the list disabled, the same state RemoveSelectedAccount restores when
			// the last row goes.
			if(Config.Instance.AssociatedAccounts.Length != 0)
			{
				m_listViewAccountNames.ForeColor = Color.Black;
				foreach(P2UserAccount symAccount in Config.Instance.AssociatedAccounts)
				{
					ListViewItem temp = new ListViewItem(symAccount.AccountName);
					temp.Tag = symAccount;
					temp.ImageIndex = 0;
					m_listViewAccountNames.Items.Add(temp);
				}
			}
			else
			{
				m_listViewAccountNames.ForeColor = Color.Gray;
				m_listViewAccountNames.Items.Add(m_initialListViewItem);
				m_listViewAccountNames.View = View.List;
				m_listViewAccountNames.Enabled = false;
			}
			m_listViewAccountNames.EndUpdate();
		}

		private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Valid credentials not yet added are offered for adding when the Accounts tab is left.
			if(tabControl.TabPages[m_iSelectedTabIndex] == m_tabAccounts)
			{
				CheckUnfinishedAccount();
			}

			// Entering the Accounts tab always restores both placeholders, discarding whatever was
			// left in the boxes.
			if(tabControl.TabPages[tabControl.SelectedIndex] == m_tabAccounts)
			{
				TabPageAccount_OnEnter();
			}

			// Recorded last, so the next change can tell which tab it is leaving.
			m_iSelectedTabIndex = tabControl.SelectedIndex;
		}

        #region GUI_Element_Handlers

		private void InitializePictureBoxes()
		{
			// Each stream stays open while its Bitmap is in use; a Bitmap built from a stream
			// reads from it for the Bitmap's lifetime.
			System.IO.Stream stream1 = thisAppAssembly.GetManifestResourceStream("PortablePersonality.Resources.ServiceBarBackGround.png");
			Bitmap bitmap1 = new Bitmap(stream1);
			pictureBoxServiceBarBackground.Image = bitmap1;

			System.IO.Stream stream2 = thisAppAssembly.GetManifestResourceStream("PortablePersonality.Resources.ServiceIconBackGround.png");
			Bitmap bitmap2 = new Bitmap(stream2);
			pictureBoxIcon.Image = bitmap2;

			System.IO.Stream stream3 = thisAppAssembly.GetManifestResourceStream("PortablePersonality.Resources.ServiceIconBackGroundOver.png");
			Bitmap bitmap3 = new Bitmap(stream3);
			pictureBoxIconOver.Image = bitmap3;

			System.IO.Stream stream4 = thisAppAssembly.GetManifestResourceStream("PortablePersonality.Resources.ServiceIconBackGroundDeactive.png");
			Bitmap bitmap4 = new Bitmap(stream4);
			// One Bitmap serves both side slots.
			pictureBoxIconDeactivated1.Image = bitmap4;
			pictureBoxIconDeactivated2.Image = bitmap4;

			System.IO.Stream stream5 = thisAppAssembly.GetManifestResourceStream("PortablePersonality.Resources.LeftArrow.png");
			System.IO.Stream stream6 = thisAppAssembly.GetManifestResourceStream("PortablePersonality.Resources.RightArrow.png");
			Bitmap bitmap5 = new Bitmap(stream5);
			Bitmap bitmap6 = new Bitmap(stream6);
			pictureBoxLeftArrow.Image = bitmap5;
			pictureBoxRightArrow.Image = bitmap6;

			System.IO.Stream stream7 = thisAppAssembly.GetManifestResourceStream("PortablePersonality.Resources.LeftArrowGlow.png");
			System.IO.Stream stream8 = thisAppAssembly.GetManifestResourceStream("PortablePersonality.Resources.RightArrowGlow.png"); 
			Bitmap bitmap7 = new Bitmap(stream7);
			Bitmap bitmap8 = new Bitmap(stream8);
			// The glow images go to the hidden twin boxes that sit at the same spot and size as
			// each arrow.
			pictureBoxLeftArrowOver.Image = bitmap7;
			pictureBoxRightArrowOver.Image = bitmap8;
		}

		/// <summary>
		/// The normal and highlighted icon boxes share position and size; pressing swaps in the
		/// highlighted one and the MouseUp handler swaps back. The Visible test keeps a repeated
		/// event from flipping the pair twice.
		/// </summary>
		public void pictureBoxIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(pictureBoxIcon.Visible)
			{
				pictureBoxIcon.Visible = false;
				pictureBoxIconOver.Visible = true;
			}
		}

		public void pictureBoxIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(!pictureBoxIcon.Visible)
			{
				pictureBoxIcon.Visible = true;
				pictureBoxIconOver.Visible = false;
			}
		}

		public void pictureBoxIcon_Click(object sender, System.EventArgs e)
		{
			// Make sure we have a value for link before attempting to browse to it
			if(textBoxServiceLink.Text != "")
			{
				if(!webServiceBrowser.Visible)
				{
					// The "no link" label is swapped for the browser only once; later clicks find
					// the browser already visible.
					labelNoLinkSpecified.Visible = false;
					webServiceBrowser.Visible = true;
				}

				// Index 1 is the Browser tab because of the order in which InitializeComponent
				// adds the pages; setting it also raises tabControl_SelectedIndexChanged.
				tabControl.SelectedIndex = 1;
				tabControl.Show();

				webServiceBrowser.Navigate(textBoxServiceLink.Text);
			}
		}

		/// <summary>
		/// Same pressed-image swap as the icon, for the right arrow and its glow twin.
		/// </summary>
		private void pictureBoxRightArrow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(pictureBoxRightArrow.Visible)
			{
				pictureBoxRightArrow.Visible = false;
				pictureBoxRightArrowOver.Visible = true;
			}
		}

		private void pictureBoxRightArrow_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(!pictureBoxRightArrow.Visible)
			{
				pictureBoxRightArrow.Visible = true;
				pictureBoxRightArrowOver.Visible = false;
			}
		}

		private void pictureBoxLeftArrow_MouseDown(object sender, MouseEventArgs e)
		{
			if(pictureBoxLeftArrow.Visible)
			{
				pictureBoxLeftArrow.Visible = false;
				pictureBoxLeftArrowOver.Visible = true;
			}
		}

		private void pictureBoxLeftArrow_MouseUp(object sender, MouseEventArgs e)
		{
			if(!pictureBoxLeftArrow.Visible)
			{
				pictureBoxLeftArrow.Visible = true;
				pictureBoxLeftArrowOver.Visible = false;
			}
		}

		private void pictureBoxRightArrow_Click(object sender, System.EventArgs e)
		{
			// The arrows only ask the rotator to turn; what is shown afterwards is decided by
			// ServiceIconRotator.
			m_serviceRotator.RotateRight();
		}

		private void pictureBoxLeftArrow_Click(object sender, EventArgs e)
		{
			m_serviceRotator.RotateLeft();
		}

		private void m_btnRemoveAccount_Click(object sender, System.EventArgs e)
		{
			RemoveSelectedAccount();
		}

		private void m_btnAddAccount_Click(object sender, System.EventArgs e)
		{
			AddAccount();
		}

		/// <summary>
		/// Enter in either box tries to add the account, with the same checks as the + button.
		/// </summary>
		private void m_textBoxAccountName_KeyPress(object sender, KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{
				AddAccount();
			}
		}

		private void m_textBoxAccountName_TextChanged(object sender, System.EventArgs e)
		{
			TextBox temp = ((TextBox)sender);

            // Both the placeholder and an empty box are skipped, which covers the clear done by
            // GotFocus and the placeholder set by LostFocus.
            if(temp.Text == c_initialAccountName || temp.Text == "")
                return;

			// Gray means the placeholder was still showing when typing began, so only the last
			// character, the one just typed, is kept: "Enter Account Name..a" becomes "a".
			// Assigning Text here raises TextChanged again with the shorter text.
			if(temp.ForeColor == Color.Gray)
			{
				temp.Text = temp.Text.Remove(0, temp.Text.Length - 1); //hack: remove characters courant to initial txt
			}

			// A format failure turns the text red and shows the "!" marker; red alone is enough
			// for AddAccount to refuse.
			if(!PpConverter.IsValidUsernameFormat(temp.Text))
			{
				temp.ForeColor = Color.Red;
				if(!m_linkLabelAccountName.Visible)
				{
					m_linkLabelAccountName.Visible = true;
				}
				// The error text is set even while the marker is visible, as its cause may have
				// changed.
				m_errorMsgAccountName = "User name must consist of 8-16 alphanumeric characters";
				m_errorCaptionAccountName = "Invalid User Name";
			}
			else
			{
				temp.ForeColor = Color.Black;
				m_linkLabelAccountName.Visible = false;
			}

			// If the format is correcting, check if the entered account name is already in use
			if(temp.ForeColor == Color.Black)
			{
				// A name already among Config's associated accounts turns red even though its
				// format is valid.
				if(Config.Instance.IsAccountAssociated(temp.Text))
				{
					temp.ForeColor = Color.Red;
					// The format branch has just hidden the marker, so this test always passes and
					// the duplicate message replaces the format message.
					if(!m_linkLabelAccountName.Visible)
					{
						m_linkLabelAccountName.Visible = true;
						m_errorMsgAccountName = "Account name already exists";
						m_errorCaptionAccountName = "Invalid User Name";
					}
				}
				else
				{
					temp.ForeColor = Color.Black;
					m_linkLabelAccountName.Visible = false;
				}
			}
		}

		private void m_textBoxAccountName_GotFocus(object sender, EventArgs e)
		{
			TextBox temp = (TextBox)sender;
			// A grey box still shows the placeholder, so focusing it clears it; a red or black box
			// keeps what was typed.
			if(temp.ForeColor == Color.Gray)
			{
				temp.Text = "";
			}
		}

		private void m_textBoxAccountName_LostFocus(object sender, EventArgs e)
		{
			TextBox temp = (TextBox)sender;
			// Only an empty account box gets its placeholder back on leaving; a red name stays for
			// the user to correct.
			if(temp.Text == "")
			{
				temp.Text = c_initialAccountName;
				temp.ForeColor = Color.Gray;
				m_linkLabelAccountName.Visible = false;
			}
		}

		private void m_textBoxPassword_KeyPress(object sender, KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{
				AddAccount();
			}
		}

		private void m_textBoxPassword_TextChanged(object sender, System.EventArgs e)
		{
			TextBox temp = ((TextBox)sender);

            if(temp.Text == c_initialPassword || temp.Text == "")
                return;

			// The same last-character trim as the account box; masking starts with the first typed
			// character, while the placeholder itself stays readable.
			if(temp.ForeColor == Color.Gray)
			{
				// hack: remove characters courant to initial txt
				temp.Text = temp.Text.Remove(0, temp.Text.Length - 1);
				temp.PasswordChar = '*';
			}

			// Passwords go through the same PpConverter check as account names; with one possible
			// message, setting it only when the marker first appears never leaves it stale.
			if(!PpConverter.IsValidUsernameFormat(temp.Text))
			{
				temp.ForeColor = Color.Red;
				if(!m_linkLabelPassword.Visible)
				{
					m_linkLabelPassword.Visible = true;
					m_errorMsgPassword = "Password must consist of 8-16 alphanumeric characters";
					m_errorCaptionPassword = "Invalid password";
				}
			}
			else
			{
				temp.ForeColor = Color.Black;
				m_linkLabelPassword.Visible = false;
			}
		}

		private void m_textBoxPassword_GotFocus(object sender, EventArgs e)
		{
			TextBox temp = (TextBox)sender;
			if(temp.ForeColor == Color.Gray)
			{
				temp.Text = "";
			}
		}

		private void m_textBoxPassword_LostFocus(object sender, EventArgs e)
		{
			TextBox temp = (TextBox)sender;
			// Unlike the account box, a password that is not black, red or placeholder alike, is
			// wiped on leaving and unmasked so the placeholder reads plainly.
			if(temp.ForeColor != Color.Black)
			{
				temp.Text = c_initialPassword;
				temp.ForeColor = Color.Gray;
				temp.PasswordChar = '\0';
				m_linkLabelPassword.Visible = false;
			}
		}

		private void m_linkLabelAccountName_Click(object sender, EventArgs e)
		{
			MessageBox.Show(m_errorMsgAccountName, m_errorCaptionAccountName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		private void m_linkLabelPassword_Click(object sender, EventArgs e)
		{
			MessageBox.Show(m_errorMsgPassword, m_errorCaptionPassword, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		private void AddAccount()
		{
			// Black in both boxes means both passed the format check and the name was not already
			// associated.
			if(m_textBoxAccountName.ForeColor	== Color.Black
			&& m_textBoxPassword.ForeColor	 == Color.Black
			) 
			{
				P2UserAccount tempAccount = new P2UserAccount(m_textBoxAccountName.Text, m_textBoxPassword.Text);

				ListViewItem tempItem = new ListViewItem(tempAccount.AccountName);
				tempItem.Tag = tempAccount;
				tempItem.ImageIndex = 0;

				if(m_listViewAccountNames.Items.Contains(tempItem))
				{
					MessageBox.Show("An Account with the same name already exists", "Account Name taken", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				}
				else
				{
					// Items[0] always exists here, since the list holds either accounts or the
					// placeholder row. When it is the placeholder, the list leaves its empty state
					// before the first real row goes in.
					if(m_listViewAccountNames.Items[0] == m_initialListViewItem)
					{
						m_listViewAccountNames.Items.Clear();
						m_listViewAccountNames.ForeColor = Color.Black;
						m_listViewAccountNames.View = View.LargeIcon;
						m_listViewAccountNames.Enabled = true;
					}

					// The account is stored in Config before its row is added; the reset that
					// follows greys both boxes, so CheckUnfinishedAccount will not prompt for it
					// again.
					Config.Instance.AddAssociatedAccount(tempAccount);
					m_listViewAccountNames.Items.Add(tempItem);

					TabPageAccount_OnEnter();
				}
			}
			else
			{
				MessageBox.Show("Type in a valid account name and password", "Invalid Credentials", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
		}

		private void RemoveSelectedAccount()
		{
			// Indices are copied out and removed from highest to lowest so each removal leaves the
			// lower ones in place: with rows 1 and 3 selected, row 3 goes first and index 1 still
			// names the same item.
			if(m_listViewAccountNames.SelectedIndices.Count != 0)
			{
				int[] selectedIndices = new int[m_listViewAccountNames.SelectedIndices.Count];
				m_listViewAccountNames.SelectedIndices.CopyTo(selectedIndices, 0);
				Array.Sort(selectedIndices);
				Array.Reverse(selectedIndices);
				foreach(int accountIndex in selectedIndices)
				{
					// The Tag holds the P2UserAccount set when the row was made; Config drops the
					// account by its name.
					P2UserAccount account = (P2UserAccount)m_listViewAccountNames.Items[accountIndex].Tag;
					m_listViewAccountNames.Items.RemoveAt(accountIndex);
					Config.Instance.RemoveAssociatedAccount(account.AccountName);
					// Once the last row is gone the placeholder returns with the list disabled,
					// the same empty state GUI_OnLoad builds, and the loop stops.
					if(m_listViewAccountNames.Items.Count == 0)
					{
						m_listViewAccountNames.ForeColor = Color.Gray;
						m_listViewAccountNames.Items.Add(m_initialListViewItem);
						m_listViewAccountNames.View = View.List;
						m_listViewAccountNames.Enabled = false;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Called on entering the tab and after each add. PasswordChar is cleared so the
		/// placeholder reads plainly, and the grey colour puts both boxes back in placeholder
		/// state.
		/// </summary>
		private void TabPageAccount_OnEnter()
		{
			m_textBoxAccountName.Text = c_initialAccountName;
			m_textBoxAccountName.ForeColor = Color.Gray;
			m_textBoxPassword.PasswordChar = '\0';
			m_textBoxPassword.ForeColor = Color.Gray;
			m_textBoxPassword.Text = c_initialPassword;
		}

		private void CheckUnfinishedAccount()
		{
			// Both boxes black means valid credentials were typed but not added. Yes runs the
			// normal AddAccount path; No leaves the text, which TabPageAccount_OnEnter clears on
			// the next visit.
			if(m_textBoxAccountName.ForeColor == Color.Black
			&& m_textBoxPassword.ForeColor == Color.Black
			)
			{
				if(DialogResult.Yes == MessageBox.Show("You did not add account \"" 
													   + m_textBoxAccountName.Text 
													   + "\" to the list. Would you like do that first?",
				"Unfinished Account",
				 MessageBoxButtons.YesNo, 
				 MessageBoxIcon.Question, 
				 MessageBoxDefaultButton.Button1)
				)
				{
					AddAccount();
				}
			}
		}

		#endregion GUI_Element_Handlers

		/// <summary>
		/// Pairs a Uri with a display name; ToString returns the name, so list controls that show
		/// items through ToString show the name.
		/// </summary>
		private class Url
	{
		private Uri m_uri;
		private string m_linkName;

		/// <summary>
		/// The parameterless constructor leaves both fields null.
		/// </summary>
		protected Url() {}

		public Url(Uri uri, string linkName)
		{
			m_uri = uri;
			m_linkName = linkName;
		}

		public override string ToString()
		{
			return m_linkName;
		}

		public Uri Uri
		{
			get { return m_uri; }
		}

		public string LinkName
		{
			get { return m_linkName; }
		}
	}
	}
}
