/*
 * Modal dialog that collects how to reach a server and hands the values back through string and
 * index properties, read by the caller after it closes. The constructor picks the layout: ISAM
 * mode keeps every row, replication mode hides the SSL rows and shrinks the window. Two
 * SelectedIndexChanged handlers keep only the relevant text boxes enabled, so the defaults are set
 * after InitializeComponent has wired them up.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TorraTra.Helper
{
    /// <summary>
    /// The connect dialog: server by name or by ISAM port, host, user, password and, in ISAM mode,
    /// the SSL mode (0 none, 1 basic, 2 peer authentication) and certificate.
    /// </summary>
    public class ServerConnect : Form
    {
        /// <summary>
        /// Chosen once at construction; only REPLICATION changes anything, while ISAM keeps the
        /// designed layout.
        /// </summary>
        public enum MODE
        {
            ISAM,
            REPLICATION
        }

        private Label connectByLabel;
        private ComboBox connectByCB;
        private Label serverNameLabel;
        private TextBox serverNameTB;
        private Label isamPortLabel;
        private TextBox isamPortTB;
        private Label machineNameLabel;
        private TextBox machineNameTB;
        private Label userNameLabel;
        private TextBox userNameTB;
        private Label passwordLabel;
        private TextBox passwordTB;
        private Label sslModeLabel;
        private ComboBox sslModeCB;
        private Label sslCertLabel;
        private TextBox sslCertTB;
        private Button okButton;
        private Button cancelButton;

        public ServerConnect(MODE mode)
        {
            InitializeComponent();
            // A ComboBox starts at -1, so setting 0 fires the handler, which enables the server
            // name box and disables the port box; sslModeCB at 0 likewise disables the certificate
            // box.
            connectByCB.SelectedIndex = 0;
            sslModeCB.SelectedIndex = 0;
            if (mode == MODE.REPLICATION)
            {
                this.Text = "Connect to Replication Agent";
                sslModeLabel.Visible = sslModeCB.Visible = sslCertLabel.Visible = sslCertTB.Visible = false;
                // The buttons are anchored bottom-right, so cutting the height from 264 to 210
                // moves them from y 229 to 175, just below the password row.
                this.ClientSize = new Size(this.ClientSize.Width, 210);
            }
        }

        public string ServerName
        {
            get { return serverNameTB.Text; }
            set { serverNameTB.Text = value; }
        }

        public string MachineName
        {
            get { return machineNameTB.Text; }
            set { machineNameTB.Text = value; }
        }

        public string IsamPort
        {
            get { return isamPortTB.Text; }
            set { isamPortTB.Text = value; }
        }

        public string UserName
        {
            get { return userNameTB.Text; }
            set { userNameTB.Text = value; }
        }

        public string UserPassword
        {
            get { return passwordTB.Text; }
            set { passwordTB.Text = value; }
        }

        public string SslIsamCert
        {
            get { return sslCertTB.Text; }
            set { sslCertTB.Text = value; }
        }

        /// <summary>
        /// 0 connects by server name, 1 by ISAM port.
        /// </summary>
        public int ComboIndex
        {
            // Setting this fires connectByCB_SelectedIndexChanged, so a caller restoring a saved
            // choice also gets the matching box enabled.
            get { return connectByCB.SelectedIndex; }
            set { connectByCB.SelectedIndex = value; }
        }

        public int SslIsamMode
        {
            // A value outside 0 to 2 makes the ComboBox throw; setting it fires the handler, which
            // enables the certificate box only for 2.
            get { return sslModeCB.SelectedIndex; }
            set { sslModeCB.SelectedIndex = value; }
        }

        private void connectByCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            serverNameTB.Enabled = connectByCB.SelectedIndex == 0;
            isamPortTB.Enabled = connectByCB.SelectedIndex == 1;
        }

        private void sslModeCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            sslCertTB.Enabled = sslModeCB.SelectedIndex == 2;
        }

        private void InitializeComponent()
        {
            this.connectByLabel     = new Label();
            this.connectByCB        = new ComboBox();
            this.serverNameLabel    = new Label();
            this.serverNameTB       = new TextBox();
            this.isamPortLabel      = new Label();
            this.isamPortTB         = new TextBox();
            this.machineNameLabel   = new Label();
            this.machineNameTB      = new TextBox();
            this.userNameLabel      = new Label();
            this.userNameTB         = new TextBox();
            this.passwordLabel      = new Label();
            this.passwordTB         = new TextBox();
            this.sslModeLabel       = new Label();
            this.sslModeCB          = new ComboBox();
            this.sslCertLabel       = new Label();
            this.sslCertTB          = new TextBox();
            this.okButton           = new Button();
            this.cancelButton       = new Button();
            this.SuspendLayout();
            // 
            // connectByLabel
            // 
            this.connectByLabel.AutoSize    = true;
            this.connectByLabel.Location    = new Point( 12, 15 );
            this.connectByLabel.Name        = "connectByLabel";
            this.connectByLabel.Text        = "Connect by :";
            // 
            // connectByCB
            // 
            this.connectByCB.DropDownStyle  = ComboBoxStyle.DropDownList;
            this.connectByCB.Items.AddRange( new object[] { "Server name", "ISAM port" } );
            this.connectByCB.Location       = new Point( 120, 12 );
            this.connectByCB.Name           = "connectByCB";
            this.connectByCB.Size           = new Size( 200, 21 );
            this.connectByCB.TabIndex       = 0;
            this.connectByCB.SelectedIndexChanged += new EventHandler( this.connectByCB_SelectedIndexChanged );
            // 
            // serverNameLabel
            // 
            this.serverNameLabel.AutoSize   = true;
            this.serverNameLabel.Location   = new Point( 12, 42 );
            this.serverNameLabel.Name       = "serverNameLabel";
            this.serverNameLabel.Text       = "Server name :";
            // 
            // serverNameTB
            // 
            this.serverNameTB.Location  = new Point( 120, 39 );
            this.serverNameTB.Name      = "serverNameTB";
            this.serverNameTB.Size      = new Size( 200, 20 );
            this.serverNameTB.TabIndex  = 1;
            // 
            // isamPortLabel
            // 
            this.isamPortLabel.AutoSize = true;
            this.isamPortLabel.Location = new Point( 12, 68 );
            this.isamPortLabel.Name     = "isamPortLabel";
            this.isamPortLabel.Text     = "ISAM port :";
            // 
            // isamPortTB
            // 
            this.isamPortTB.Location    = new Point( 120, 65 );
            this.isamPortTB.Name        = "isamPortTB";
            this.isamPortTB.Size        = new Size( 200, 20 );
            this.isamPortTB.TabIndex    = 2;
            // 
            // machineNameLabel
            // 
            this.machineNameLabel.AutoSize  = true;
            this.machineNameLabel.Location  = new Point( 12, 94 );
            this.machineNameLabel.Name      = "machineNameLabel";
            this.machineNameLabel.Text      = "Host name or IP :";
            // 
            // machineNameTB
            // 
            this.machineNameTB.Location = new Point( 120, 91 );
            this.machineNameTB.Name     = "machineNameTB";
            this.machineNameTB.Size     = new Size( 200, 20 );
            this.machineNameTB.TabIndex = 3;
            // 
            // userNameLabel
            // 
            this.userNameLabel.AutoSize = true;
            this.userNameLabel.Location = new Point( 12, 120 );
            this.userNameLabel.Name     = "userNameLabel";
            this.userNameLabel.Text     = "User name :";
            // 
            // userNameTB
            // 
            this.userNameTB.Location    = new Point( 120, 117 );
            this.userNameTB.Name        = "userNameTB";
            this.userNameTB.Size        = new Size( 200, 20 );
            this.userNameTB.TabIndex    = 4;
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new Point( 12, 146 );
            this.passwordLabel.Name     = "passwordLabel";
            this.passwordLabel.Text     = "Password :";
            // 
            // passwordTB
            // 
            this.passwordTB.Location        = new Point( 120, 143 );
            this.passwordTB.Name            = "passwordTB";
            this.passwordTB.PasswordChar    = '*';
            this.passwordTB.Size            = new Size( 200, 20 );
            this.passwordTB.TabIndex        = 5;
            // 
            // sslModeLabel
            // 
            this.sslModeLabel.AutoSize  = true;
            this.sslModeLabel.Location  = new Point( 12, 172 );
            this.sslModeLabel.Name      = "sslModeLabel";
            this.sslModeLabel.Text      = "SSL :";
            // 
            // sslModeCB
            // 
            this.sslModeCB.DropDownStyle    = ComboBoxStyle.DropDownList;
            this.sslModeCB.Items.AddRange( new object[] { "None", "Basic", "Peer Authentication" } );
            this.sslModeCB.Location         = new Point( 120, 169 );
            this.sslModeCB.Name             = "sslModeCB";
            this.sslModeCB.Size             = new Size( 200, 21 );
            this.sslModeCB.TabIndex         = 6;
            this.sslModeCB.SelectedIndexChanged += new EventHandler( this.sslModeCB_SelectedIndexChanged );
            // 
            // sslCertLabel
            // 
            this.sslCertLabel.AutoSize  = true;
            this.sslCertLabel.Location  = new Point( 12, 198 );
            this.sslCertLabel.Name      = "sslCertLabel";
            this.sslCertLabel.Text      = "SSL certificate :";
            // 
            // sslCertTB
            // 
            this.sslCertTB.Location = new Point( 120, 195 );
            this.sslCertTB.Name     = "sslCertTB";
            this.sslCertTB.Size     = new Size( 200, 20 );
            this.sslCertTB.TabIndex = 7;
            // 
            // okButton
            // 
            this.okButton.Anchor        = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult  = DialogResult.OK;
            this.okButton.Location      = new Point( 164, 229 );
            this.okButton.Name          = "okButton";
            this.okButton.Size          = new Size( 75, 23 );
            this.okButton.TabIndex      = 8;
            this.okButton.Text          = "Connect";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor        = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult  = DialogResult.Cancel;
            this.cancelButton.Location      = new Point( 245, 229 );
            this.cancelButton.Name          = "cancelButton";
            this.cancelButton.Size          = new Size( 75, 23 );
            this.cancelButton.TabIndex      = 9;
            this.cancelButton.Text          = "Cancel";
            // 
            // ServerConnect
            // 
            this.AcceptButton       = this.okButton;
            this.CancelButton       = this.cancelButton;
            this.ClientSize         = new Size( 334, 264 );
            this.Controls.Add( this.connectByLabel );
            this.Controls.Add( this.connectByCB );
            this.Controls.Add( this.serverNameLabel );
            this.Controls.Add( this.serverNameTB );
            this.Controls.Add( this.isamPortLabel );
            this.Controls.Add( this.isamPortTB );
            this.Controls.Add( this.machineNameLabel );
            this.Controls.Add( this.machineNameTB );
            this.Controls.Add( this.userNameLabel );
            this.Controls.Add( this.userNameTB );
            this.Controls.Add( this.passwordLabel );
            this.Controls.Add( this.passwordTB );
            this.Controls.Add( this.sslModeLabel );
            this.Controls.Add( this.sslModeCB );
            this.Controls.Add( this.sslCertLabel );
            this.Controls.Add( this.sslCertTB );
            this.Controls.Add( this.okButton );
            this.Controls.Add( this.cancelButton );
            this.FormBorderStyle    = FormBorderStyle.FixedDialog;
            this.MaximizeBox        = false;
            this.MinimizeBox        = false;
            this.Name               = "ServerConnect";
            this.ShowInTaskbar      = false;
            this.StartPosition      = FormStartPosition.CenterParent;
            this.Text               = "Connect to Server";
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
