/*
 * Lets the user edit a list of server entries in memory and writes them back only when the dialog
 * closes with OK. ShowDialog(string) loads the file into the servers field, fills the list box in
 * the same order, shows the form and saves on OK. The list box and servers.Items stay
 * index-aligned: every add, change and remove touches both at the same position, and selecting an
 * entry copies it into the edit fields. SetServer copies the fields back and clears the preferred
 * flag elsewhere when it is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorraTra.Helper
{
    /// <summary>
    /// Edits the server list of an ACEServers.xml file: add, change, remove and the preferred
    /// server. The file is saved only on OK.
    /// </summary>
    public class ServerManager : Form
    {
        /// <summary>
        /// Assigned only by ShowDialog(string); entry n matches list box item n, and every handler
        /// relies on that when it indexes Items with SelectedIndex.
        /// </summary>
        private ctreeACEServers servers;

        private ListBox serversLB;
        private TextBox friendlyNameTB;
        private TextBox hostTB;
        private ComboBox connectByCB;
        private TextBox serverNameTB;
        private TextBox isamPortTB;
        private TextBox userNameTB;
        private TextBox passwordTB;
        private ComboBox sslModeCB;
        private TextBox sslCertTB;
        private CheckBox preferredCB;
        private Button addButton;
        private Button changeButton;
        private Button removeButton;
        private Button okButton;
        private Button cancelButton;

        public ServerManager()
        {
            InitializeComponent();
            connectByCB.SelectedIndex = 0;
            sslModeCB.SelectedIndex = 0;
        }

        public DialogResult ShowDialog(string xmlFile)
        {
            servers = ACEServers.Load(xmlFile);
            foreach (ACEServer server in servers.Items)
            {
                serversLB.Items.Add(server.FriendlyName);
            }
            // Selecting the first entry fires serversLB_SelectedIndexChanged, so the edit fields
            // open filled; an empty file leaves them at their defaults.
            if (serversLB.Items.Count > 0)
                serversLB.SelectedIndex = 0;

            DialogResult result = ShowDialog();
            if (result == DialogResult.OK)
                ACEServers.Save(servers, xmlFile);
            return result;
        }

        private void serversLB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after the last entry is
            // removed.
            if (serversLB.SelectedIndex < 0)
                return;
            ACEServer server = servers.Items[serversLB.SelectedIndex];
            friendlyNameTB.Text = server.FriendlyName;
            hostTB.Text = server.HostOrIP;
            connectByCB.SelectedIndex = server.UsePort ? 1 : 0;
            serverNameTB.Text = server.ServerName;
            isamPortTB.Text = server.IsamPortNumber;
            userNameTB.Text = server.UserName;
            passwordTB.Text = server.UserPassword;
            // A stored mode outside 0 to 2 would make SelectedIndex throw.
            sslModeCB.SelectedIndex = server.SslIsamMode;
            sslCertTB.Text = server.SslIsamCert;
            preferredCB.Checked = server.IsPreferred;
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            if (friendlyNameTB.Text.Trim().Length == 0)
            {
                MessageBox.Show("Enter a server name", "Servers Manager");
                return;
            }
            ACEServer server = new ACEServer();
            // The entry goes to the end of both lists, keeping their indexes aligned; selecting it
            // then reloads the fields from what was just stored.
            servers.Items.Add(server);
            SetServer(server);
            // Uses the trimmed name SetServer stored, not the raw text.
            serversLB.Items.Add(server.FriendlyName);
            serversLB.SelectedIndex = serversLB.Items.Count - 1;
        }

        private void changeButton_Click(object sender, EventArgs e)
        {
            if (serversLB.SelectedIndex < 0)
                return;
            if (friendlyNameTB.Text.Trim().Length == 0)
            {
                MessageBox.Show("Enter a server name", "Servers Manager");
                return;
            }
            ACEServer server = servers.Items[serversLB.SelectedIndex];
            SetServer(server);
            // Writes the trimmed name back at the same index, so the list box shows a rename in
            // place.
            serversLB.Items[serversLB.SelectedIndex] = server.FriendlyName;
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            int index = serversLB.SelectedIndex;
            if (index < 0)
                return;
            // Removed from both lists at the same index to keep them aligned.
            servers.Items.RemoveAt(index);
            serversLB.Items.RemoveAt(index);
            // Keeps the selection at the same position or on the new last entry: removing index 2
            // of 3 selects index 1, and removing index 0 of 3 selects the former second entry, now
            // at 0.
            if (serversLB.Items.Count > 0)
                serversLB.SelectedIndex = Math.Min(index, serversLB.Items.Count - 1);
        }

        /// <summary>
        /// Copies the fields into the server; a preferred server clears the flag of the others.
        /// </summary>
        private void SetServer(ACEServer server)
        {
            // Only the display name is trimmed; every other text is stored as typed.
            server.FriendlyName = friendlyNameTB.Text.Trim();
            server.HostOrIP = hostTB.Text;
            // Index 1 of connectByCB is ISAM port, so UsePort is true only for that choice.
            server.UsePort = connectByCB.SelectedIndex == 1;
            server.ServerName = serverNameTB.Text;
            server.IsamPortNumber = isamPortTB.Text;
            server.UserName = userNameTB.Text;
            server.UserPassword = passwordTB.Text;
            server.SslIsamMode = sslModeCB.SelectedIndex;
            server.SslIsamCert = sslCertTB.Text;
            server.IsPreferred = preferredCB.Checked;
            // Checking Preferred makes the edited entry the only preferred one; unchecking it
            // clears just this entry and may leave none preferred.
            if (server.IsPreferred)
            {
                foreach (ACEServer item in servers.Items)
                {
                    if (item != server)
                        item.IsPreferred = false;
                }
            }
        }

        /// <summary>
        /// Places each label left of its field row at y, 3 pixels lower so its text lines up with
        /// the text box text; the labels are not kept in fields.
        /// </summary>
        private void AddLabel(string text, int y)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Location = new Point(190, y + 3);
            label.Text = text;
            this.Controls.Add(label);
        }

        private void InitializeComponent()
        {
            this.serversLB      = new ListBox();
            this.friendlyNameTB = new TextBox();
            this.hostTB         = new TextBox();
            this.connectByCB    = new ComboBox();
            this.serverNameTB   = new TextBox();
            this.isamPortTB     = new TextBox();
            this.userNameTB     = new TextBox();
            this.passwordTB     = new TextBox();
            this.sslModeCB      = new ComboBox();
            this.sslCertTB      = new TextBox();
            this.preferredCB    = new CheckBox();
            this.addButton      = new Button();
            this.changeButton   = new Button();
            this.removeButton   = new Button();
            this.okButton       = new Button();
            this.cancelButton   = new Button();
            this.SuspendLayout();
            // 
            // labels
            // 
            AddLabel( "Name :", 12 );
            AddLabel( "Host name or IP :", 38 );
            AddLabel( "Connect by :", 64 );
            AddLabel( "Server name :", 90 );
            AddLabel( "ISAM port :", 116 );
            AddLabel( "User name :", 142 );
            AddLabel( "Password :", 168 );
            AddLabel( "SSL :", 194 );
            AddLabel( "SSL certificate :", 220 );
            // 
            // serversLB
            // 
            this.serversLB.Location = new Point( 12, 12 );
            this.serversLB.Name     = "serversLB";
            this.serversLB.Size     = new Size( 165, 264 );
            this.serversLB.TabIndex = 0;
            this.serversLB.SelectedIndexChanged += new EventHandler( this.serversLB_SelectedIndexChanged );
            // 
            // fields
            // 
            this.friendlyNameTB.Location    = new Point( 290, 12 );
            this.friendlyNameTB.Size        = new Size( 190, 20 );
            this.friendlyNameTB.TabIndex    = 1;
            this.hostTB.Location            = new Point( 290, 38 );
            this.hostTB.Size                = new Size( 190, 20 );
            this.hostTB.TabIndex            = 2;
            this.connectByCB.DropDownStyle  = ComboBoxStyle.DropDownList;
            this.connectByCB.Items.AddRange( new object[] { "Server name", "ISAM port" } );
            this.connectByCB.Location       = new Point( 290, 64 );
            this.connectByCB.Size           = new Size( 190, 21 );
            this.connectByCB.TabIndex       = 3;
            this.serverNameTB.Location      = new Point( 290, 90 );
            this.serverNameTB.Size          = new Size( 190, 20 );
            this.serverNameTB.TabIndex      = 4;
            this.isamPortTB.Location        = new Point( 290, 116 );
            this.isamPortTB.Size            = new Size( 190, 20 );
            this.isamPortTB.TabIndex        = 5;
            this.userNameTB.Location        = new Point( 290, 142 );
            this.userNameTB.Size            = new Size( 190, 20 );
            this.userNameTB.TabIndex        = 6;
            this.passwordTB.Location        = new Point( 290, 168 );
            this.passwordTB.PasswordChar    = '*';
            this.passwordTB.Size            = new Size( 190, 20 );
            this.passwordTB.TabIndex        = 7;
            this.sslModeCB.DropDownStyle    = ComboBoxStyle.DropDownList;
            this.sslModeCB.Items.AddRange( new object[] { "None", "Basic", "Peer Authentication" } );
            this.sslModeCB.Location         = new Point( 290, 194 );
            this.sslModeCB.Size             = new Size( 190, 21 );
            this.sslModeCB.TabIndex         = 8;
            this.sslCertTB.Location         = new Point( 290, 220 );
            this.sslCertTB.Size             = new Size( 190, 20 );
            this.sslCertTB.TabIndex         = 9;
            this.preferredCB.AutoSize       = true;
            this.preferredCB.Location       = new Point( 290, 248 );
            this.preferredCB.TabIndex       = 10;
            this.preferredCB.Text           = "Preferred server";
            // 
            // addButton
            // 
            this.addButton.Location = new Point( 12, 288 );
            this.addButton.Size     = new Size( 75, 23 );
            this.addButton.TabIndex = 11;
            this.addButton.Text     = "Add";
            this.addButton.Click   += new EventHandler( this.addButton_Click );
            // 
            // changeButton
            // 
            this.changeButton.Location  = new Point( 93, 288 );
            this.changeButton.Size      = new Size( 75, 23 );
            this.changeButton.TabIndex  = 12;
            this.changeButton.Text      = "Change";
            this.changeButton.Click    += new EventHandler( this.changeButton_Click );
            // 
            // removeButton
            // 
            this.removeButton.Location  = new Point( 174, 288 );
            this.removeButton.Size      = new Size( 75, 23 );
            this.removeButton.TabIndex  = 13;
            this.removeButton.Text      = "Remove";
            this.removeButton.Click    += new EventHandler( this.removeButton_Click );
            // 
            // okButton
            // 
            this.okButton.DialogResult  = DialogResult.OK;
            this.okButton.Location      = new Point( 324, 288 );
            this.okButton.Size          = new Size( 75, 23 );
            this.okButton.TabIndex      = 14;
            this.okButton.Text          = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult  = DialogResult.Cancel;
            this.cancelButton.Location      = new Point( 405, 288 );
            this.cancelButton.Size          = new Size( 75, 23 );
            this.cancelButton.TabIndex      = 15;
            this.cancelButton.Text          = "Cancel";
            // 
            // ServerManager
            // 
            this.CancelButton       = this.cancelButton;
            this.ClientSize         = new Size( 492, 323 );
            this.Controls.Add( this.serversLB );
            this.Controls.Add( this.friendlyNameTB );
            this.Controls.Add( this.hostTB );
            this.Controls.Add( this.connectByCB );
            this.Controls.Add( this.serverNameTB );
            this.Controls.Add( this.isamPortTB );
            this.Controls.Add( this.userNameTB );
            this.Controls.Add( this.passwordTB );
            this.Controls.Add( this.sslModeCB );
            this.Controls.Add( this.sslCertTB );
            this.Controls.Add( this.preferredCB );
            this.Controls.Add( this.addButton );
            this.Controls.Add( this.changeButton );
            this.Controls.Add( this.removeButton );
            this.Controls.Add( this.okButton );
            this.Controls.Add( this.cancelButton );
            this.FormBorderStyle    = FormBorderStyle.FixedDialog;
            this.MaximizeBox        = false;
            this.MinimizeBox        = false;
            this.Name               = "ServerManager";
            this.ShowInTaskbar      = false;
            this.StartPosition      = FormStartPosition.CenterParent;
            this.Text               = "Servers Manager";
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
