/*
 * The application's main window, laid out entirely in code as five tabs (settings, service,
 * account, roster and ID request) plus a status line at the bottom. Button handlers pass their
 * work to the other parts: fentaTecXMPPServiceConfig, fentaTecXmppService, Account, RosterManager,
 * FentaTec and NamedPipeManager. The parts report back through the public setters and RosterManip.
 * Each of these posts itself onto the window's thread with BeginInvoke and then updates one
 * control. That posting only works because the constructor creates the window handle, even before
 * Application.Run shows the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace belriNix
{
    /// <summary>
    /// The main window: settings, the service, account activation, the roster and ID requests.
    /// Its Set/Append/RosterManip methods are called from the parts' threads and marshal
    /// themselves onto the window's thread.
    /// </summary>
    public class fentaTec_XMPP_GUI : System.Windows.Forms.Form
    {
        #region Controls
        // Read and written by fentaTecXMPPServiceConfig.
        internal CheckBox UseLocalStreamhostCheckbox;
        internal CheckBox AutodetectIPCheckbox;
        internal TextBox LocalStreamhostAddressTextbox;
        internal TextBox LocalStreamhostPortTextbox;
        internal CheckBox UseRemoteStreamhostCheckbox;
        internal TextBox RemoteStreamhostAddressTextbox;
        internal TextBox RemoteStreamhostPortTextbox;
        internal RadioButton LogLevelErrorRadio;
        internal RadioButton LogLevelWarningRadio;
        internal RadioButton LogLevelDebugRadio;
        internal RadioButton LogLevelTraceRadio;
        internal Button SaveSettingsButton;

        /// <summary>
        /// Filled in through SetServiceStatusText; it reads "Unknown" until the first status
        /// arrives.
        /// </summary>
        internal Label ServiceStatusLabel;
        internal Button ServiceStartButton;
        internal Button ServiceStopButton;
        internal Button ServiceRestartButton;

        internal TextBox AccountUsernameTextbox;
        internal TextBox AccountPasswordTextbox;
        internal TextBox AccountUrlTextbox;
        internal CheckBox AccountActivateExistingCheckbox;
        internal Button AccountActivateButton;
        internal TextBox AccountConsoleTextbox;

        /// <summary>
        /// Each item's Name is set to the contact's UserGUID, which lets RosterManip and the roster
        /// buttons find items by key.
        /// </summary>
        internal ListView RosterListView;
        internal Button RosterModifyPermissionsButton;
        internal Button RosterRemoveButton;
        internal Button RosterRefreshButton;

        internal TextBox IdRequestNickTextbox;
        internal CheckBox IdRequestFullAccessCheckbox;
        internal Button IdRequestButton;
        internal Label IdLabel;
        internal TextBox IdRequestConsoleTextbox;

        /// <summary>
        /// Sits on the form itself, outside the tabs, so it shows on every tab; only
        /// SetOnlineStatus changes it.
        /// </summary>
        internal Label OnlineStatusLabel;
        #endregion

        /// <summary>
        /// A single Random is shared by all ID requests; Random is not safe for concurrent use, so
        /// each draw takes the lock on the instance.
        /// </summary>
        private static Random IdRandom = new Random();

        /// <summary>
        /// Any exception from layout or from loading settings is logged and not rethrown, so Main
        /// still gets a form to run.
        /// </summary>
        public fentaTec_XMPP_GUI()
        {
            try
            {
                // Must run before fentaTecXMPPServiceConfig.Load, because Load reads and writes
                // these control fields, which are null until they are created here.
                InitializeComponent();
                fentaTecXMPPServiceConfig.Load(this);

                // Made now, so calls from the parts' threads can be marshalled before the window
                // is shown.
                CreateHandle();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #region Called from other threads
        /// <summary>
        /// These delegates match the signatures of the cross-thread methods, so BeginInvoke can
        /// call the same method again with its arguments boxed in an object array.
        /// </summary>
        public delegate void StringParameterDelegate(string value);
        public delegate void BoolParameterDelegate(bool value);
        public delegate void RosterManipDelegate(string action, List<RosterRow> rows);

        //---------------------------------------------------------------------------
        public void SetServiceStatusText(string status)
        {
            // InvokeRequired is true on any thread except the one that owns the handle.
            // BeginInvoke queues the call and returns without waiting, so the calling thread never
            // blocks on the window. When the call runs again on the window's thread,
            // InvokeRequired is false and execution falls through to the update.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new StringParameterDelegate(SetServiceStatusText), new object[] { status });
                return;
            }
            ServiceStatusLabel.Text = status;
        }

        //---------------------------------------------------------------------------
        public void SetAccountActivateButtonState(bool enabled)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new BoolParameterDelegate(SetAccountActivateButtonState), new object[] { enabled });
                return;
            }
            AccountActivateButton.Enabled = enabled;
        }

        //---------------------------------------------------------------------------
        public void AppendAccountConsoleText(string text)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new StringParameterDelegate(AppendAccountConsoleText), new object[] { text });
                return;
            }
            // Each call adds one line of text; the newline keeps successive messages on separate
            // lines.
            AccountConsoleTextbox.AppendText(text + Environment.NewLine);
        }

        //---------------------------------------------------------------------------
        public void AppendIdRequestConsoleText(string text)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new StringParameterDelegate(AppendIdRequestConsoleText), new object[] { text });
                return;
            }
            IdRequestConsoleTextbox.AppendText(text + Environment.NewLine);
        }

        //---------------------------------------------------------------------------
        public void SetIdText(string text)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new StringParameterDelegate(SetIdText), new object[] { text });
                return;
            }
            IdLabel.Text = text;
        }

        //---------------------------------------------------------------------------
        public void SetOnlineStatus(bool online)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new BoolParameterDelegate(SetOnlineStatus), new object[] { online });
                return;
            }
            // For example, online=true shows "Service online" in green, and false shows "Service
            // offline" in red.
            OnlineStatusLabel.Text = (online ? "Service online" : "Service offline");
            OnlineStatusLabel.ForeColor = (online ? Color.Green : Color.Red);
        }

        /// <summary>
        /// FullUpdate replaces the list; UserAdd adds a contact or renames a listed one and sets its
        /// status; UserUpdateStatus sets a listed contact's status; AccessType sets its access.
        /// Rows are matched by UserGUID, and the placeholder fields of a row are not shown: a
        /// contact added by UserAdd shows no access until the next FullUpdate.
        /// </summary>
        public void RosterManip(string action, List<RosterRow> rows)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new RosterManipDelegate(RosterManip), new object[] { action, rows });
                return;
            }
            try
            {
                // The list is cleared first, so after a FullUpdate it holds exactly the given rows
                // and nothing from earlier.
                if (action == "FullUpdate")
                    RosterListView.Items.Clear();

                foreach (RosterRow row in rows)
                {
                    // The string indexer looks an item up by its Name (set to UserGUID when the
                    // item is added) and returns null when no item has that key.
                    ListViewItem item = RosterListView.Items[row.UserGUID];
                    if (action == "FullUpdate" || (action == "UserAdd" && item == null))
                    {
                        // The cell order Contact, Status, Access follows the column order. For
                        // UserAdd the Access cell starts empty.
                        item = new ListViewItem(new string[] { row.Nick, row.Status, (action == "FullUpdate" ? row.AccessType : "") });
                        item.Name = row.UserGUID;
                        RosterListView.Items.Add(item);
                    }
                    else if (item == null)
                        continue;
                    else if (action == "UserAdd")
                    {
                        // SubItems[0] is the item's own text, which is the Contact column.
                        item.SubItems[0].Text = row.Nick;
                        item.SubItems[1].Text = row.Status;
                    }
                    else if (action == "UserUpdateStatus")
                        item.SubItems[1].Text = row.Status;
                    else if (action == "AccessType")
                        item.SubItems[2].Text = row.AccessType;
                }
            }
            catch (Exception ex)
            {
                // A failure partway through the loop leaves the rows handled so far in place.
                Log.Exception(ex);
            }
        }
        #endregion

        #region Events
        //---------------------------------------------------------------------------
        void StreamhostCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // The same rules as fentaTecXMPPServiceConfig.Load.
            bool useLocal = UseLocalStreamhostCheckbox.Checked;
            // For example, local on and autodetect on enables the port box and the autodetect box,
            // but disables the address box, since the address is then not typed in.
            LocalStreamhostPortTextbox.Enabled = useLocal;
            AutodetectIPCheckbox.Enabled = useLocal;
            LocalStreamhostAddressTextbox.Enabled = useLocal && !AutodetectIPCheckbox.Checked;
            RemoteStreamhostAddressTextbox.Enabled = UseRemoteStreamhostCheckbox.Checked;
            RemoteStreamhostPortTextbox.Enabled = UseRemoteStreamhostCheckbox.Checked;
        }

        //---------------------------------------------------------------------------
        void SaveSettingsButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The restart prompt appears only when Save returns true.
                if (fentaTecXMPPServiceConfig.Save(this))
                    fentaTecXmppService.PromptForRestart("Settings saved");
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        //---------------------------------------------------------------------------
        void ServiceStartButton_Click(object sender, EventArgs e)
        {
            fentaTecXmppService.Start(true);
        }

        void ServiceStopButton_Click(object sender, EventArgs e)
        {
            fentaTecXmppService.Stop(true);
        }

        void ServiceRestartButton_Click(object sender, EventArgs e)
        {
            fentaTecXmppService.Restart(true);
        }

        //---------------------------------------------------------------------------
        void AccountActivateButton_Click(object sender, EventArgs e)
        {
            // The box values are passed exactly as they are when the button is clicked; none of
            // them is trimmed or checked here.
            Account.Start(this, AccountUsernameTextbox.Text, AccountPasswordTextbox.Text, AccountUrlTextbox.Text, AccountActivateExistingCheckbox.Checked);
        }

        //---------------------------------------------------------------------------
        void RosterModifyPermissionsButton_Click(object sender, EventArgs e)
        {
            try
            {
                // MultiSelect is off, so at most one item is selected; its Name is the UserGUID
                // that the dialog receives.
                if (RosterListView.SelectedItems.Count == 0)
                    return;

                // ShowDialog blocks this handler until the dialog closes.
                ModifyPermissions modifyPermissions = new ModifyPermissions(RosterListView.SelectedItems[0].Name);
                modifyPermissions.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        //---------------------------------------------------------------------------
        void RosterRemoveButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (RosterListView.SelectedItems.Count == 0)
                    return;

                // The roster is refreshed only if RemoveUser returns without throwing; an
                // exception skips the refresh and shows its message to the user instead.
                FentaTec.RemoveUser(RosterListView.SelectedItems[0].Name);
                RosterManager.RefreshRoster();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                MessageBox.Show(this, "Unable to remove the contact: " + ex.Message);
            }
        }

        void RosterRefreshButton_Click(object sender, EventArgs e)
        {
            RosterManager.RefreshRoster();
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Sends the service a Register message with a new ID; the contact's acceptance comes back
        /// through IDResponse.
        /// </summary>
        void IdRequestButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The name is trimmed, so a name made only of spaces counts as empty and is
                // rejected.
                string nick = IdRequestNickTextbox.Text.Trim();
                if (nick.Length == 0)
                {
                    MessageBox.Show(this, "Please enter a name for the contact.");
                    return;
                }

                string id;
                lock (IdRandom)
                {
                    // The upper bound is exclusive, so the ID falls in 100000 to 999999 and always
                    // has six digits.
                    id = IdRandom.Next(100000, 1000000).ToString();
                }
                // "F" means the Full access box is checked; "R" is sent otherwise.
                string accessLevel = (IdRequestFullAccessCheckbox.Checked ? "F" : "R");

                // The request is recorded before Send queues the message, so it is already stored
                // when the service can first see the ID.
                IdRequestCollection.AddIdRequest(id, nick, accessLevel);

                XmlDocument doc = new XmlDocument();
                // The fixed skeleton is parsed first and the values are set through InnerText
                // afterwards, so markup characters in the name are escaped rather than breaking
                // the XML. For example, the name A&B is written as A&amp;B.
                doc.InnerXml = "<message><Register><id/><Nick/><AccessLevel/></Register></message>";
                doc.SelectSingleNode("//id").InnerText = id;
                doc.SelectSingleNode("//Nick").InnerText = nick;
                doc.SelectSingleNode("//AccessLevel").InnerText = accessLevel;
                // Send returns at once. If the service pipe cannot be opened, the send thread
                // drops the message and nothing reports back here, yet the console below still
                // shows the ID as requested.
                NamedPipeManager.Send(doc.InnerXml);

                // This runs on the window's thread, so SetIdText updates the label directly
                // without posting.
                SetIdText(id);
                AppendIdRequestConsoleText("Requested ID " + id + " for " + nick + ".");
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        #endregion

        #region Layout
        /// <summary>
        /// Every control is placed at fixed pixel positions relative to its parent. The
        /// CheckedChanged handlers are attached only after all five streamhost controls exist,
        /// because StreamhostCheckbox_CheckedChanged reads all of them.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            TabControl tabs = new TabControl();
            tabs.Location = new Point(8, 8);
            tabs.Size = new Size(504, 372);
            tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // Settings
            TabPage settingsPage = AddPage(tabs, "Settings");
            GroupBox localGroup = AddGroup(settingsPage, "Local streamhost", 8, 8, 480, 100);
            UseLocalStreamhostCheckbox = AddCheckBox(localGroup, "Use local streamhost", 12, 20);
            AutodetectIPCheckbox = AddCheckBox(localGroup, "Autodetect address", 240, 20);
            AddLabel(localGroup, "Address:", 12, 50);
            LocalStreamhostAddressTextbox = AddTextBox(localGroup, 80, 47, 200);
            AddLabel(localGroup, "Port:", 300, 50);
            LocalStreamhostPortTextbox = AddTextBox(localGroup, 340, 47, 70);
            GroupBox remoteGroup = AddGroup(settingsPage, "Remote streamhost", 8, 116, 480, 100);
            UseRemoteStreamhostCheckbox = AddCheckBox(remoteGroup, "Use remote streamhost", 12, 20);
            AddLabel(remoteGroup, "Address:", 12, 50);
            RemoteStreamhostAddressTextbox = AddTextBox(remoteGroup, 80, 47, 200);
            AddLabel(remoteGroup, "Port:", 300, 50);
            RemoteStreamhostPortTextbox = AddTextBox(remoteGroup, 340, 47, 70);
            GroupBox logGroup = AddGroup(settingsPage, "Log level", 8, 224, 480, 50);
            LogLevelErrorRadio = AddRadio(logGroup, "Error", 12);
            LogLevelWarningRadio = AddRadio(logGroup, "Warning", 112);
            LogLevelDebugRadio = AddRadio(logGroup, "Debug", 212);
            LogLevelTraceRadio = AddRadio(logGroup, "Trace", 312);
            SaveSettingsButton = AddButton(settingsPage, "Save", 408, 300, new EventHandler(SaveSettingsButton_Click));
            UseLocalStreamhostCheckbox.CheckedChanged += new EventHandler(StreamhostCheckbox_CheckedChanged);
            AutodetectIPCheckbox.CheckedChanged += new EventHandler(StreamhostCheckbox_CheckedChanged);
            UseRemoteStreamhostCheckbox.CheckedChanged += new EventHandler(StreamhostCheckbox_CheckedChanged);

            // Service
            TabPage servicePage = AddPage(tabs, "Service");
            AddLabel(servicePage, "Service status:", 12, 20);
            ServiceStatusLabel = AddLabel(servicePage, "Unknown", 120, 20);
            ServiceStatusLabel.Font = new Font(ServiceStatusLabel.Font, FontStyle.Bold);
            ServiceStartButton = AddButton(servicePage, "Start", 12, 56, new EventHandler(ServiceStartButton_Click));
            ServiceStopButton = AddButton(servicePage, "Stop", 100, 56, new EventHandler(ServiceStopButton_Click));
            ServiceRestartButton = AddButton(servicePage, "Restart", 188, 56, new EventHandler(ServiceRestartButton_Click));

            // Account
            TabPage accountPage = AddPage(tabs, "Account");
            AddLabel(accountPage, "User name:", 12, 15);
            AccountUsernameTextbox = AddTextBox(accountPage, 100, 12, 200);
            AddLabel(accountPage, "Password:", 12, 43);
            AccountPasswordTextbox = AddTextBox(accountPage, 100, 40, 200);
            AccountPasswordTextbox.UseSystemPasswordChar = true;
            AddLabel(accountPage, "Server URL:", 12, 71);
            AccountUrlTextbox = AddTextBox(accountPage, 100, 68, 380);
            AccountActivateExistingCheckbox = AddCheckBox(accountPage, "Activate existing account", 100, 96);
            AccountActivateButton = AddButton(accountPage, "Activate", 408, 94, new EventHandler(AccountActivateButton_Click));
            AccountConsoleTextbox = AddConsole(accountPage, 130);

            // Roster
            TabPage rosterPage = AddPage(tabs, "Roster");
            RosterListView = new ListView();
            RosterListView.Location = new Point(8, 8);
            RosterListView.Size = new Size(480, 290);
            RosterListView.View = View.Details;
            RosterListView.FullRowSelect = true;
            RosterListView.MultiSelect = false;
            RosterListView.HideSelection = false;
            RosterListView.Columns.Add("Contact", 220);
            RosterListView.Columns.Add("Status", 120);
            RosterListView.Columns.Add("Access", 120);
            rosterPage.Controls.Add(RosterListView);
            RosterModifyPermissionsButton = AddButton(rosterPage, "Permissions...", 8, 306, new EventHandler(RosterModifyPermissionsButton_Click));
            RosterModifyPermissionsButton.Width = 100;
            RosterRemoveButton = AddButton(rosterPage, "Remove", 116, 306, new EventHandler(RosterRemoveButton_Click));
            RosterRefreshButton = AddButton(rosterPage, "Refresh", 408, 306, new EventHandler(RosterRefreshButton_Click));

            // ID request
            TabPage idPage = AddPage(tabs, "ID Request");
            AddLabel(idPage, "Contact name:", 12, 15);
            IdRequestNickTextbox = AddTextBox(idPage, 100, 12, 200);
            IdRequestFullAccessCheckbox = AddCheckBox(idPage, "Full access", 100, 40);
            IdRequestButton = AddButton(idPage, "Request ID", 408, 10, new EventHandler(IdRequestButton_Click));
            AddLabel(idPage, "ID:", 12, 73);
            IdLabel = AddLabel(idPage, "", 100, 73);
            IdLabel.Font = new Font(IdLabel.Font, FontStyle.Bold);
            IdRequestConsoleTextbox = AddConsole(idPage, 100);

            OnlineStatusLabel = AddLabel(this, "Service offline", 12, 388);
            OnlineStatusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            this.Controls.Add(tabs);
            this.ClientSize = new Size(520, 410);
            this.Text = "fentaTec XMPP Settings";
            this.Name = "fentaTec_XMPP_GUI";
            this.ResumeLayout(false);
        }

        static TabPage AddPage(TabControl tabs, string text)
        {
            TabPage page = new TabPage(text);
            tabs.TabPages.Add(page);
            return page;
        }

        /// <summary>
        /// The position and size are relative to the parent control that receives the group.
        /// </summary>
        static GroupBox AddGroup(Control parent, string text, int x, int y, int width, int height)
        {
            GroupBox group = new GroupBox();
            group.Text = text;
            group.Location = new Point(x, y);
            group.Size = new Size(width, height);
            parent.Controls.Add(group);
            return group;
        }

        /// <summary>
        /// AutoSize makes the label fit its text; IdLabel starts empty and grows when SetIdText
        /// fills it.
        /// </summary>
        static Label AddLabel(Control parent, string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(x, y);
            label.AutoSize = true;
            parent.Controls.Add(label);
            return label;
        }

        static TextBox AddTextBox(Control parent, int x, int y, int width)
        {
            TextBox textBox = new TextBox();
            textBox.Location = new Point(x, y);
            textBox.Width = width;
            parent.Controls.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// Multiline is set before Height, because a single-line TextBox keeps its height fixed to
        /// the font. The height is 330 minus the top, so every console ends at y=330. For example,
        /// a top of 130 gives a height of 200, and a top of 100 gives 230.
        /// </summary>
        static TextBox AddConsole(Control parent, int y)
        {
            TextBox console = AddTextBox(parent, 8, y, 480);
            console.Multiline = true;
            console.ReadOnly = true;
            console.ScrollBars = ScrollBars.Vertical;
            console.Height = 330 - y;
            return console;
        }

        static CheckBox AddCheckBox(Control parent, string text, int x, int y)
        {
            CheckBox checkBox = new CheckBox();
            checkBox.Text = text;
            checkBox.Location = new Point(x, y);
            checkBox.AutoSize = true;
            parent.Controls.Add(checkBox);
            return checkBox;
        }

        /// <summary>
        /// The radios added to one group box are mutually exclusive with each other. Every radio
        /// sits at y=20 and differs only in x.
        /// </summary>
        static RadioButton AddRadio(Control parent, string text, int x)
        {
            RadioButton radio = new RadioButton();
            radio.Text = text;
            radio.Location = new Point(x, 20);
            radio.AutoSize = true;
            parent.Controls.Add(radio);
            return radio;
        }

        /// <summary>
        /// Every button is 80 by 23; the Permissions button is widened to 100 after it is created.
        /// </summary>
        static Button AddButton(Control parent, string text, int x, int y, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.Location = new Point(x, y);
            button.Size = new Size(80, 23);
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }
        #endregion
    }
}
