/*
 * A modal dialog that builds a ctQT flag mask and passes it, with a timeout in seconds, to
 * ctmon.QuiesceServer. The mask comes either from a fixed preset or from the custom boxes, and
 * Resume and UnblockAll send a fixed unblock mask through the same call. The CheckedChanged
 * handlers chain into each other: a file block, log file block or flush checks and locks the API
 * box, and the API box in turn switches the logon and transaction boxes. Two static fields keep
 * the quiesced state and the chosen mode across instances, and ShowDialog reads them to rebuild
 * the resume-only layout. The caller's timer is stopped just before a quiesce call and started
 * again after a failed quiesce, after every resume attempt and after every unblock attempt.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TorraTra.ServerMonitor;
using ctQT = TorraTra.ServerMonitor.ctmon.ctQT;

namespace ctreeACEMonitor
{
    /// <summary>
    /// One instance shows one dialog session. Only the two static fields carry over to later
    /// instances.
    /// </summary>
    public class Quiesce : Form
    {
        /// <summary>
        /// Static so the quiesced state outlives this dialog. A new Quiesce form opened while the
        /// server is still quiesced starts in the resume-only layout.
        /// </summary>
        private static bool quiesced        = false;
        /// <summary>
        /// Records whether preset or custom mode made the active quiesce, so reopening and resuming
        /// restore that mode.
        /// </summary>
        private static bool presetSelected  = true;

        /// <summary>
        /// This holds the caller's timer rather than one built here. It is not added to components,
        /// so Dispose below leaves it alone.
        /// </summary>
        private Timer timer1;

        /// <summary>
        /// InitializeComponent never assigns this, so it stays null and Dispose skips its branch.
        /// </summary>
        private IContainer components = null;
        private PictureBox pictureBox1;
        private Label label2;
        private Label label3;
        private Label noActTranLabel1;
        private Button quiesceButton;
        public NumericUpDown customTimeoutUpDown;
        private Label noActTranLabel3;
        private Label noActTranLabel2;
        private Button cancelButton;
        private Button resumeButton;
        private GroupBox filesGroupBox;
        private RadioButton blockAllFilesRB;
        private GroupBox groupBox3;
        private CheckBox blockLogonsCB;
        private CheckBox blockApiCB;
        private CheckBox blockTransCB;
        private GroupBox groupBox4;
        private CheckBox noActTranCB;
        private CheckBox blockErrorCB;
        private GroupBox groupBox5;
        private RadioButton flushNonTranRB;
        private RadioButton flushTranRB;
        private RadioButton flushAllRB;
        private GroupBox noActTranGB;
        private RadioButton noFileBlockRB;
        private Button unBlockAllButton;
        private GroupBox presetGB;
        private GroupBox customGB;
        private RadioButton noneRB;
        private RadioButton presetRB;
        private RadioButton customRB;
        private RadioButton preset1RB;
        private Label label5;
        public NumericUpDown presetTimeoutUpDown;
        private Label label1;
        private Label label4;
        private RadioButton radioButton1;
        private CheckBox blockLogFilesCB;

        /// <summary>
        /// There are nine entries, one for each sysio code from 1 to 9, in code order.
        /// quiesceButton_Click bounds the index with sysio &gt; 0 and sysio &lt; 10, so adding an
        /// entry also means raising that bound.
        /// </summary>
        private String[] sysiocodeDesc = {  "block and unblock actions mixed",
                                            "cannot block after unblock has begun",
                                            "mixed file block types",
                                            "missing filespec",
                                            "mixed API block types",
                                            "blockAllFiles requires blockAPI",
                                            "cannotBlockAllFiles after blockFiles",
                                            "file flush requires blockAPI",
                                            "blockLogFiles requires blockAPI"};

        /// <summary>
        /// formTimer belongs to the caller. This dialog stops it before quiescing and starts it
        /// again after a failed quiesce, a resume or an unblock.
        /// </summary>
        public Quiesce( Timer formTimer )
        {
            InitializeComponent();
            timer1 = formTimer;
        }

        /// <summary>
        /// Hides Form.ShowDialog, so the state restore runs only when called through a Quiesce
        /// reference.
        /// </summary>
        public new void ShowDialog()
        {
            // If nothing is quiesced, the form opens with its InitializeComponent layout: preset
            // mode, Quiesce enabled and Resume disabled.
            if ( quiesced )
            {
                quiesceButton.Enabled   = false;
                resumeButton.Enabled    = true;
                presetGB.Enabled        = false;
                customGB.Enabled        = false;
                // presetRB must be set before customRB. If presetSelected is false, unchecking
                // presetRB runs presetRB_CheckedChanged while customRB is still unchecked, so both
                // group boxes stay disabled. In the reverse order, checking customRB would first
                // uncheck presetRB and that handler would enable customGB. Only the mode is
                // restored, and the custom boxes keep their starting values.
                presetRB.Checked        = presetSelected;
                customRB.Checked        = !presetSelected;
            }

            // The DialogResult is discarded, and the dialog's effects come only through the button
            // handlers.
            base.ShowDialog();
        }

        private void quiesceButton_Click( object sender, EventArgs e )
        {
            // This is used only to reset blockAllFilesRB's back color in custom mode.
            System.Drawing.Color backgroundColor = System.Drawing.SystemColors.Control;
            // Zero means no flags, so in custom mode every block comes only from the checked boxes
            // below.
            ctQT QuiesceType = 0;
            // Used unchanged only in custom mode with No Active Tran unchecked. Otherwise it comes
            // from the chosen mode's timeout box, which ranges from 0 to 60 and starts at 5.
            int RelativeTime = 1;

            if ( presetRB.Checked )    
            {
                // The preset reads only its own timeout and ignores every custom control.
                QuiesceType = (ctQT)(CTQT.QTFLUSHTRANALLFILES | 
                                     CTQT.QTBLOCKLOGFILES |
                                     CTQT.QTFILES);

                // The box allows only 0 to 60, so the cast from decimal cannot overflow.
                RelativeTime    = (int)presetTimeoutUpDown.Value;
            }
            else
            { 
                
                // This assigns rather than ORs, so it must stay the first flag set or it would
                // drop the bits set before it.
                if  (blockAllFilesRB.Checked)		    { QuiesceType = (ctQT)CTQT.QTFILES; blockAllFilesRB.BackColor = backgroundColor; }

                // Each box from here on ORs in one flag. For example, Block All Files, Block Log
                // Files and Block All API's give QTFILES | QTLOGFILES | QTAPI, and the default
                // flush button then adds QTFLUSHTRANALLFILES.
                if  (blockLogFilesCB.Checked)           { QuiesceType = (ctQT)(QuiesceType | CTQT.QTLOGFILES);      }
                if  (blockLogonsCB.Checked)             { QuiesceType = (ctQT)(QuiesceType | CTQT.QTLOGON);         }
                if  (blockTransCB.Checked)              { QuiesceType = (ctQT)(QuiesceType | CTQT.QTTRAN);          }
                if  (blockApiCB.Checked)                { QuiesceType = (ctQT)(QuiesceType | CTQT.QTAPI);           }
	            if	(blockErrorCB.Checked)              { QuiesceType = (ctQT)(QuiesceType | CTQT.QTBLOCKERROR);    } 
                if	(noActTranCB.Checked)               
                {
                    QuiesceType     = (ctQT)(QuiesceType | CTQT.QTNOACTTRAN);          
                    // The timeout is read only with No Active Tran checked, which is also the only
                    // time its box is enabled.
                    RelativeTime    = (int)customTimeoutUpDown.Value;
                }

	            // The flush choices are exclusive, and None adds no flag.
	            if	( flushAllRB.Checked)               { QuiesceType = (ctQT)(QuiesceType | CTQT.QTFLUSHTRANALLFILES); }
	            else 
                    if (flushNonTranRB.Checked )        { QuiesceType = (ctQT)(QuiesceType | CTQT.QTFLUSHALLFILES); }
		            else 
                        if ( flushTranRB.Checked )      { QuiesceType = (ctQT)(QuiesceType | CTQT.QTFLUSHTRANFILES);}
            }

            // Workaround for crash.  server quiesce will trigger a global notification
            // which might come back into Console thread instead of hitting the monitor
            // timer.  If the timer runs while we're quiesced and that trigger's the
            // quiesce dialog box again, you can get a stack crash or other monitor issues.
            timer1.Stop();
            // The call returns 0 on success, and any other value is a server error code handled
            // below.
            int rt = ctmon.QuiesceServer( null, RelativeTime, QuiesceType );

            if  ( rt != 0)
            {   
                // details gathers the suffixes appended to the error line below and stays empty
                // when neither code matches and sysio is not positive.
                string details = "";
                // Only these two server codes get a text; any other code shows as a bare number.
                if ( rt == 826 /* improper action */ )
                    details =" = Improper Action";
                else
                    if (rt == 454)
                        details = " = Action not supported";
            
                // The sysio code is fetched only after a failed quiesce, and values of zero or
                // less add nothing to the message.
                int sysio = ctmon.GetSysIOCode();

                if ( sysio > 0)
                {
                    details += "\n\nSysiocode : ";
                    details += sysio;
                    // Codes 1 to 9 index the table from zero. For example, sysio 3 reads
                    // sysiocodeDesc[2], "mixed file block types". Higher codes show only the
                    // number.
                    if ( sysio < 10)
                    {
                        details += " = "+sysiocodeDesc[sysio - 1];

                    }
                }
                // For example, rt 826 with sysio 3 shows "Error : 826 = Improper Action", then a
                // blank line, then "Sysiocode : 3 = mixed file block types".
                MessageBox.Show("Could not quiesce.\n\nError : " + rt + details, "Error");

                // The server is not quiesced, so monitoring resumes.
                timer1.Start();
            }
            else
            {
                MessageBox.Show("Server has been quiesced.\n\nClick \"Resume\" button to resume operations", "Quiesce");

                // This enables both release paths. unBlockAllButton is created with Visible false,
                // so enabling it does not show it.
                unBlockAllButton.Enabled = resumeButton.Enabled = true;
                quiesceButton.Enabled    = false;

                // presetGB.Enabled mirrors presetRB.Checked. It must be read before the group
                // boxes are disabled below.
                presetSelected           = presetGB.Enabled;

                customGB.Enabled = false;
                presetGB.Enabled = false;

                // This is set last, after the controls are locked, and from then on any Quiesce
                // form opens in the resume-only layout until a resume succeeds.
                quiesced = true;
	        }      
        }

        private void resumeButton_Click( object sender, EventArgs e )
        {
            // Unblocks every kind at once, whatever flags the quiesce used.
            int rt = ctmon.QuiesceServer(   null, 0, 
                                            (ctQT)(CTQT.QTUNBLOCKAPI        |
                                                   CTQT.QTUNBLOCKLOGON      |
                                                   CTQT.QTUNBLOCKTRAN       |
                                                   CTQT.QTUNBLOCKFILES      |
                                                   CTQT.QTUNBLOCKLOGFILES ) );
     
            // A failed resume keeps Resume enabled and quiesced set, so it can be tried again.
            if  (rt != 0)
            {
                if ( rt == 101 /* trying to resume when not quiesced */ )
                    MessageBox.Show("Nothing to resume.\n\nError = " + rt, "Error");
                else
                    MessageBox.Show("Could not resume.\n\nError = " + rt, "Error");
            }
            else
            {
                MessageBox.Show("Successful resume.", "Quiesce");
                quiesceButton.Enabled   = true;
                resumeButton.Enabled    = false;

                // Only the group box for the mode that made the quiesce is enabled again. The mode
                // radio buttons are left as they are.
                presetGB.Enabled        = presetSelected;
                customGB.Enabled        = !presetSelected;

                quiesced = false;
            }

            // Runs on failure too, while quiesced stays set.
            timer1.Start();
        }

        /// <summary>
        /// This passes 0 as the timeout, the same as resume.
        /// </summary>
        private void unBlockAllButton_Click( object sender, EventArgs e)
        {
            // Sends the same unblock flags as resume but leaves the buttons and the quiesced flag
            // unchanged.
            int rt = ctmon.QuiesceServer( null, 0, 
                                         (ctQT)(CTQT.QTUNBLOCKAPI       |
                                                CTQT.QTUNBLOCKLOGON     |
                                                CTQT.QTUNBLOCKTRAN      |
                                                CTQT.QTUNBLOCKFILES     |
                                                CTQT.QTUNBLOCKLOGFILES ));

            if  (rt != 0)
            {
                if (rt == 101 /* trying to resume when not quiesced */ ) 
                        MessageBox.Show("Nothing to unblock.\n\nError = " + rt, "Error");
                else
                        MessageBox.Show("Could not unblock.\n\nError = "   + rt, "Error");
            }
            else
                        MessageBox.Show("Successful unblock.","Quiesce");

            // The timer restarts whether or not the unblock worked, while quiesced and the button
            // states stay as they were.
            timer1.Start();
        }

        /// <summary>
        /// The event fires on uncheck as well, but the Checked test limits the work to selecting No
        /// File Block.
        /// </summary>
        private void noFileBlockRB_CheckedChanged(object sender, EventArgs e)
        {
            // Drops the API block only when nothing else left requires it: no file block, no log
            // file block and no flush.
            if ( noFileBlockRB.Checked && !blockLogFilesCB.Checked && noneRB.Checked )
                    blockApiCB.Checked = false;
        }

        private void noActTranCB_CheckedChanged(object sender, EventArgs e)
        {
            noActTranLabel1.Enabled = noActTranLabel2.Enabled = noActTranLabel3.Enabled = noActTranCB.Checked;
            customTimeoutUpDown.Enabled = noActTranCB.Checked;
        }

        private void blockLogFilesCB_CheckedChanged(object sender, EventArgs e)
        {
            // Blocking log files requires the API block, which already covers logons and
            // transactions, so those boxes are cleared and locked.
            if ( blockLogFilesCB.Checked )
            {
                blockTransCB.Checked      = blockLogonsCB.Checked = false;
                blockTransCB.Enabled = blockLogonsCB.Enabled = false;
                blockApiCB.Checked   = true;
                blockApiCB.Enabled   = false;
            }
            else
            { 
                // Re-enables the API box only if neither a flush nor a file block still requires
                // it.
                if ( noneRB.Checked && !blockAllFilesRB.Checked )  blockApiCB.Enabled   = true;
            }
        }

        /// <summary>
        /// customRB has no handler. This event fires on both check and uncheck, so it switches both
        /// group boxes.
        /// </summary>
        private void presetRB_CheckedChanged(object sender, EventArgs e)
        {
            presetGB.Enabled = presetRB.Checked;
            customGB.Enabled = customRB.Checked;
        
            // Loads the preset's flags into the custom controls, so switching to Custom starts
            // from the same set.
            if ( presetRB.Checked )
            {
                blockAllFilesRB.Checked = true;
                blockApiCB.Checked      = true;
                blockLogFilesCB.Checked = true;

                flushAllRB.Checked      = true;
                blockErrorCB.Checked    = false;
                noActTranCB.Checked     = false;
            }
        }

        private void blockApiCB_CheckedChanged(object sender, EventArgs e)
        {
            // An API block covers logons and transactions, so they are cleared and locked while it
            // is set.
            if ( !blockLogFilesCB.Checked )
            {
                // In this chained assignment the logon box is set first, so its handler runs while
                // the transaction box still holds its old value. For example, clearing the API box
                // with both boxes clear checks logons, whose handler then disables the API box.
                // Clearing the API box checks and enables logons and transactions, and setting it
                // clears and disables them.
                blockTransCB.Checked      = blockLogonsCB.Checked = !blockApiCB.Checked;
                blockTransCB.Enabled      = blockLogonsCB.Enabled = !blockApiCB.Checked;
            }
            else
                blockApiCB.Checked = true;
        }

        private void blockTransCB_CheckedChanged(object sender, EventArgs e)
        {
            // Runs only when logons are unblocked; otherwise the logon box still governs the API
            // box.
            if  ( !blockLogonsCB.Checked)
            {
                blockApiCB.Enabled = !blockTransCB.Checked; // nothing can be blocked or blocking is inclusive

                // The API box is toggled only when no file block is chosen, because with Block All
                // Files it must stay checked.
                if (noFileBlockRB.Checked)
                    blockApiCB.Checked = !blockTransCB.Checked;
            }
        }

        private void blockLogonsCB_CheckedChanged(object sender, EventArgs e)
        {
            // Runs only when transactions are unblocked; otherwise the transaction box still
            // governs the API box.
            if  ( !blockTransCB.Checked)
            {
                blockApiCB.Enabled = !blockLogonsCB.Checked; // nothing can be blocked after logons are blocked

                // This follows the same rule as the transaction handler: a file block keeps the
                // API box checked.
                if ( noFileBlockRB.Checked )
                    blockApiCB.Checked = !blockLogonsCB.Checked;
            }
        }

        /// <summary>
        /// Every flush requires the API block. This handler is wired to all three flush buttons, so
        /// it also runs when one of them is unchecked.
        /// </summary>
        private void flushRB_CheckedChanged(object sender, EventArgs e)
        {
            // Since this also runs for the button being unchecked, switching among flush choices
            // always leaves the API box locked until noneRB_CheckedChanged unlocks it.
            blockApiCB.Checked   = true;
            blockApiCB.Enabled   = false;
        }

        private void noneRB_CheckedChanged(object sender, EventArgs e)
        {
             // Re-enables the API box only when no log file block or file block still requires it.
             if ( noneRB.Checked && !blockLogFilesCB.Checked && !blockAllFilesRB.Checked)  
                    blockApiCB.Enabled = true;

             // This runs on uncheck too, so with No File Block chosen it clears the API box
             // whichever flush button is chosen. If log files are blocked,
             // blockApiCB_CheckedChanged sets the box again at once.
             if ( noFileBlockRB.Checked )
                    blockApiCB.Checked = false;
        }

        /// <summary>
        /// The handler acts only on check. Choosing No File Block unchecks this button, and
        /// noFileBlockRB_CheckedChanged handles that case.
        /// </summary>
        private void blockAllFilesRB_CheckedChanged(object sender, EventArgs e)
        {
            // Blocking all files requires the API block.
            if ( blockAllFilesRB.Checked)
            {
                blockApiCB.Checked   = true;
                blockApiCB.Enabled   = false;                
            }
        }

        /// <summary>
        /// Only the base class disposal does real work here, since components is null.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// This builds the starting state: preset mode, with Block All Files, Block Log Files,
        /// Block All API's and Flush All Files checked. The API, logon and transaction boxes start
        /// disabled, and customGB starts disabled. Each control's Checked starting value is
        /// assigned before its CheckedChanged handler is attached. Both timeout boxes range from 0
        /// to 60 and start at 5. All three flush buttons share flushRB_CheckedChanged, while
        /// customRB, blockErrorCB, preset1RB and radioButton1 get no handler.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager( typeof( Quiesce ) );
            this.pictureBox1            = new PictureBox();
            this.label2                 = new Label();
            this.label3                 = new Label();
            this.noActTranLabel1        = new Label();
            this.quiesceButton          = new Button();
            this.customTimeoutUpDown    = new NumericUpDown();
            this.noActTranLabel3        = new Label();
            this.noActTranLabel2        = new Label();
            this.cancelButton           = new Button();
            this.resumeButton           = new Button();
            this.filesGroupBox          = new GroupBox();
            this.blockAllFilesRB        = new RadioButton();
            this.noFileBlockRB          = new RadioButton();
            this.blockLogFilesCB        = new CheckBox();
            this.groupBox3              = new GroupBox();
            this.blockApiCB             = new CheckBox();
            this.blockTransCB           = new CheckBox();
            this.blockLogonsCB          = new CheckBox();
            this.groupBox4              = new GroupBox();
            this.noActTranGB            = new GroupBox();
            this.noActTranCB            = new CheckBox();
            this.blockErrorCB           = new CheckBox();
            this.groupBox5              = new GroupBox();
            this.flushNonTranRB         = new RadioButton();
            this.flushTranRB            = new RadioButton();
            this.noneRB                 = new RadioButton();
            this.flushAllRB             = new RadioButton();
            this.unBlockAllButton       = new Button();
            this.presetGB               = new GroupBox();
            this.label5                 = new Label();
            this.radioButton1           = new RadioButton();
            this.preset1RB              = new RadioButton();
            this.presetTimeoutUpDown    = new NumericUpDown();
            this.label1                 = new Label();
            this.label4                 = new Label();
            this.customGB               = new GroupBox();
            this.presetRB               = new RadioButton();
            this.customRB               = new RadioButton();
            ( (ISupportInitialize)this.pictureBox1 ).BeginInit();
            ( (ISupportInitialize)this.customTimeoutUpDown ).BeginInit();
            this.filesGroupBox.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.noActTranGB.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.presetGB.SuspendLayout();
            ( (ISupportInitialize)this.presetTimeoutUpDown ).BeginInit();
            this.customGB.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image      = (Image)resources.GetObject( "pictureBox1.Image" );
            this.pictureBox1.Location   = new Point( 12, 12 );
            this.pictureBox1.Name       = "pictureBox1";
            this.pictureBox1.Size       = new Size( 48, 48 );
            this.pictureBox1.SizeMode   = PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex   = 5;
            this.pictureBox1.TabStop    = false;
            // 
            // label2
            // 
            this.label2.AutoSize    = true;
            this.label2.Font        = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.label2.ForeColor   = Color.Red;
            this.label2.Location    = new Point( 90, 22 );
            this.label2.Name        = "label2";
            this.label2.Size        = new Size( 317, 13 );
            this.label2.TabIndex    = 7;
            this.label2.Text        = "Quiesce Server will suspend specific server operations";
            // 
            // label3
            // 
            this.label3.AutoSize    = true;
            this.label3.Font        = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.label3.ForeColor   = Color.Red;
            this.label3.Location    = new Point( 90, 45 );
            this.label3.Name        = "label3";
            this.label3.Size        = new Size( 216, 13 );
            this.label3.TabIndex    = 6;
            this.label3.Text        = "untill you click the \"Resume\" button.";
            // 
            // noActTranLabel1
            // 
            this.noActTranLabel1.AutoSize   = true;
            this.noActTranLabel1.Enabled    = false;
            this.noActTranLabel1.ForeColor  = Color.Red;
            this.noActTranLabel1.Location   = new Point( 21, 25 );
            this.noActTranLabel1.Name       = "noActTranLabel1";
            this.noActTranLabel1.Size       = new Size( 175, 13 );
            this.noActTranLabel1.TabIndex   = 14;
            this.noActTranLabel1.Text       = "Pending transactions not committed";
            // 
            // quiesceButton
            // 
            this.quiesceButton.ForeColor    = Color.Red;
            this.quiesceButton.Location     = new Point( 128, 418 );
            this.quiesceButton.Name         = "quiesceButton";
            this.quiesceButton.Size         = new Size( 89, 22 );
            this.quiesceButton.TabIndex     = 13;
            this.quiesceButton.Text         = "&Quiesce";
            this.quiesceButton.Click       += new EventHandler( this.quiesceButton_Click );
            // 
            // customTimeoutUpDown
            // 
            this.customTimeoutUpDown.Enabled    = false;
            this.customTimeoutUpDown.ForeColor  = Color.Red;
            this.customTimeoutUpDown.Location   = new Point( 63, 45 );
            this.customTimeoutUpDown.Maximum    = new decimal( 60 );
            this.customTimeoutUpDown.Name       = "customTimeoutUpDown";
            this.customTimeoutUpDown.Size       = new Size( 40, 20 );
            this.customTimeoutUpDown.TabIndex   = 10;
            this.customTimeoutUpDown.TextAlign  = HorizontalAlignment.Right;
            this.customTimeoutUpDown.Value      = new decimal( 5 );
            // 
            // noActTranLabel3
            // 
            this.noActTranLabel3.AutoSize   = true;
            this.noActTranLabel3.Enabled    = false;
            this.noActTranLabel3.ForeColor  = Color.Red;
            this.noActTranLabel3.Location   = new Point( 108, 47 );
            this.noActTranLabel3.Name       = "noActTranLabel3";
            this.noActTranLabel3.Size       = new Size( 121, 13 );
            this.noActTranLabel3.TabIndex   = 8;
            this.noActTranLabel3.Text       = "seconds will be aborted.";
            this.noActTranLabel3.TextAlign  = ContentAlignment.MiddleLeft;
            // 
            // noActTranLabel2
            // 
            this.noActTranLabel2.AutoSize   = true;
            this.noActTranLabel2.Enabled    = false;
            this.noActTranLabel2.ForeColor  = Color.Red;
            this.noActTranLabel2.Location   = new Point( 22, 47 );
            this.noActTranLabel2.Name       = "noActTranLabel2";
            this.noActTranLabel2.Size       = new Size( 34, 13 );
            this.noActTranLabel2.TabIndex   = 9;
            this.noActTranLabel2.Text       = "within";
            this.noActTranLabel2.TextAlign  = ContentAlignment.MiddleLeft;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult  = DialogResult.Cancel;
            this.cancelButton.Location      = new Point( 366, 418 );
            this.cancelButton.Name          = "cancelButton";
            this.cancelButton.Size          = new Size( 89, 22 );
            this.cancelButton.TabIndex      = 12;
            this.cancelButton.Text          = "&Close";
            // 
            // resumeButton
            // 
            this.resumeButton.Enabled       = false;
            this.resumeButton.ForeColor     = Color.Green;
            this.resumeButton.Location      = new Point( 247, 418 );
            this.resumeButton.Name          = "resumeButton";
            this.resumeButton.Size          = new Size( 89, 22 );
            this.resumeButton.TabIndex      = 11;
            this.resumeButton.Text          = "&Resume";
            this.resumeButton.Click        += new EventHandler( this.resumeButton_Click );
            // 
            // filesGroupBox
            // 
            this.filesGroupBox.Controls.Add( this.blockAllFilesRB );
            this.filesGroupBox.Controls.Add( this.noFileBlockRB );
            this.filesGroupBox.Controls.Add( this.blockLogFilesCB );
            this.filesGroupBox.Location     = new Point( 11, 19 );
            this.filesGroupBox.Name         = "filesGroupBox";
            this.filesGroupBox.Size         = new Size( 204, 123 );
            this.filesGroupBox.TabIndex     = 15;
            this.filesGroupBox.TabStop      = false;
            this.filesGroupBox.Text         = "Files";
            // 
            // blockAllFilesRB
            // 
            this.blockAllFilesRB.AutoSize   = true;
            this.blockAllFilesRB.Checked    = true;
            this.blockAllFilesRB.Location   = new Point( 22, 51 );
            this.blockAllFilesRB.Name       = "blockAllFilesRB";
            this.blockAllFilesRB.Size       = new Size( 90, 17 );
            this.blockAllFilesRB.TabIndex   = 0;
            this.blockAllFilesRB.TabStop    = true;
            this.blockAllFilesRB.Text       = "Block All Files";
            this.blockAllFilesRB.CheckedChanged += new EventHandler( this.blockAllFilesRB_CheckedChanged );
            // 
            // noFileBlockRB
            // 
            this.noFileBlockRB.AutoSize     = true;
            this.noFileBlockRB.Location     = new Point( 22, 20 );
            this.noFileBlockRB.Name         = "noFileBlockRB";
            this.noFileBlockRB.Size         = new Size( 88, 17 );
            this.noFileBlockRB.TabIndex     = 2;
            this.noFileBlockRB.Text         = "No File Block";
            this.noFileBlockRB.CheckedChanged += new EventHandler( this.noFileBlockRB_CheckedChanged );
            // 
            // blockLogFilesCB
            // 
            this.blockLogFilesCB.AutoSize   = true;
            this.blockLogFilesCB.Checked    = true;
            this.blockLogFilesCB.CheckState = CheckState.Checked;
            this.blockLogFilesCB.Location   = new Point( 22, 83 );
            this.blockLogFilesCB.Name       = "blockLogFilesCB";
            this.blockLogFilesCB.Size       = new Size( 98, 17 );
            this.blockLogFilesCB.TabIndex   = 0;
            this.blockLogFilesCB.Text       = "Block Log Files";
            this.blockLogFilesCB.CheckedChanged += new EventHandler( this.blockLogFilesCB_CheckedChanged );
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add( this.blockApiCB );
            this.groupBox3.Controls.Add( this.blockTransCB );
            this.groupBox3.Controls.Add( this.blockLogonsCB );
            this.groupBox3.Location     = new Point( 227, 19 );
            this.groupBox3.Name         = "groupBox3";
            this.groupBox3.Size         = new Size( 168, 123 );
            this.groupBox3.TabIndex     = 16;
            this.groupBox3.TabStop      = false;
            this.groupBox3.Text         = "Misc.";
            // 
            // blockApiCB
            // 
            this.blockApiCB.AutoSize    = true;
            this.blockApiCB.Checked     = true;
            this.blockApiCB.CheckState  = CheckState.Checked;
            this.blockApiCB.Enabled     = false;
            this.blockApiCB.Location    = new Point( 19, 74 );
            this.blockApiCB.Name        = "blockApiCB";
            this.blockApiCB.Size        = new Size( 94, 17 );
            this.blockApiCB.TabIndex    = 0;
            this.blockApiCB.Text        = "Block All API's";
            this.blockApiCB.CheckedChanged += new EventHandler( this.blockApiCB_CheckedChanged );
            // 
            // blockTransCB
            // 
            this.blockTransCB.AutoSize  = true;
            this.blockTransCB.Enabled   = false;
            this.blockTransCB.Location  = new Point( 19, 51 );
            this.blockTransCB.Name      = "blockTransCB";
            this.blockTransCB.Size      = new Size( 142, 17 );
            this.blockTransCB.TabIndex  = 0;
            this.blockTransCB.Text      = "Block New Transactions";
            this.blockTransCB.CheckedChanged += new EventHandler( this.blockTransCB_CheckedChanged );
            // 
            // blockLogonsCB
            // 
            this.blockLogonsCB.AutoSize = true;
            this.blockLogonsCB.Enabled  = false;
            this.blockLogonsCB.Location = new Point( 19, 28 );
            this.blockLogonsCB.Name     = "blockLogonsCB";
            this.blockLogonsCB.Size     = new Size( 116, 17 );
            this.blockLogonsCB.TabIndex = 0;
            this.blockLogonsCB.Text     = "Block New Logons";
            this.blockLogonsCB.CheckedChanged += new EventHandler( this.blockLogonsCB_CheckedChanged );
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add( this.noActTranGB );
            this.groupBox4.Controls.Add( this.blockErrorCB );
            this.groupBox4.Location     = new Point( 12, 148 );
            this.groupBox4.Name         = "groupBox4";
            this.groupBox4.Size         = new Size( 537, 106 );
            this.groupBox4.TabIndex     = 17;
            this.groupBox4.TabStop      = false;
            this.groupBox4.Text         = "Options";
            // 
            // noActTranGB
            // 
            this.noActTranGB.Controls.Add( this.noActTranLabel1 );
            this.noActTranGB.Controls.Add( this.noActTranCB );
            this.noActTranGB.Controls.Add( this.customTimeoutUpDown );
            this.noActTranGB.Controls.Add( this.noActTranLabel3 );
            this.noActTranGB.Controls.Add( this.noActTranLabel2 );
            this.noActTranGB.Location   = new Point( 139, 19 );
            this.noActTranGB.Name       = "noActTranGB";
            this.noActTranGB.Size       = new Size( 244, 76 );
            this.noActTranGB.TabIndex   = 15;
            this.noActTranGB.TabStop    = false;
            // 
            // noActTranCB
            // 
            this.noActTranCB.AutoSize   = true;
            this.noActTranCB.Location   = new Point( 10, 0 );
            this.noActTranCB.Name       = "noActTranCB";
            this.noActTranCB.Size       = new Size( 98, 17 );
            this.noActTranCB.TabIndex   = 0;
            this.noActTranCB.Text       = "No Active Tran";
            this.noActTranCB.CheckedChanged += new EventHandler( this.noActTranCB_CheckedChanged );
            // 
            // blockErrorCB
            // 
            this.blockErrorCB.AutoSize  = true;
            this.blockErrorCB.Location  = new Point( 20, 20 );
            this.blockErrorCB.Name      = "blockErrorCB";
            this.blockErrorCB.Size      = new Size( 75, 17 );
            this.blockErrorCB.TabIndex  = 0;
            this.blockErrorCB.Text      = "BlockError";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add( this.flushNonTranRB );
            this.groupBox5.Controls.Add( this.flushTranRB );
            this.groupBox5.Controls.Add( this.noneRB );
            this.groupBox5.Controls.Add( this.flushAllRB );
            this.groupBox5.Location     = new Point( 405, 19 );
            this.groupBox5.Name         = "groupBox5";
            this.groupBox5.Size         = new Size( 144, 123 );
            this.groupBox5.TabIndex     = 16;
            this.groupBox5.TabStop      = false;
            this.groupBox5.Text         = "Flush Files";
            // 
            // flushNonTranRB
            // 
            this.flushNonTranRB.AutoSize    = true;
            this.flushNonTranRB.Location    = new Point( 12, 92 );
            this.flushNonTranRB.Name        = "flushNonTranRB";
            this.flushNonTranRB.Size        = new Size( 122, 17 );
            this.flushNonTranRB.TabIndex    = 0;
            this.flushNonTranRB.Text        = "Flush Non Tran Files";
            this.flushNonTranRB.CheckedChanged += new EventHandler( this.flushRB_CheckedChanged );
            // 
            // flushTranRB
            // 
            this.flushTranRB.AutoSize   = true;
            this.flushTranRB.Location   = new Point( 12, 69 );
            this.flushTranRB.Name       = "flushTranRB";
            this.flushTranRB.Size       = new Size( 99, 17 );
            this.flushTranRB.TabIndex   = 0;
            this.flushTranRB.Text       = "Flush Tran Files";
            this.flushTranRB.CheckedChanged += new EventHandler( this.flushRB_CheckedChanged );
            // 
            // noneRB
            // 
            this.noneRB.AutoSize    = true;
            this.noneRB.Location    = new Point( 12, 23 );
            this.noneRB.Name        = "noneRB";
            this.noneRB.Size        = new Size( 51, 17 );
            this.noneRB.TabIndex    = 0;
            this.noneRB.Text        = "None";
            this.noneRB.CheckedChanged += new EventHandler( this.noneRB_CheckedChanged );
            // 
            // flushAllRB
            // 
            this.flushAllRB.AutoSize    = true;
            this.flushAllRB.Checked     = true;
            this.flushAllRB.Location    = new Point( 12, 46 );
            this.flushAllRB.Name        = "flushAllRB";
            this.flushAllRB.Size        = new Size( 88, 17 );
            this.flushAllRB.TabIndex    = 0;
            this.flushAllRB.TabStop     = true;
            this.flushAllRB.Text        = "Flush All Files";
            this.flushAllRB.CheckedChanged += new EventHandler( this.flushRB_CheckedChanged );
            // 
            // unBlockAllButton
            // 
            this.unBlockAllButton.Enabled   = false;
            this.unBlockAllButton.ForeColor = Color.Green;
            this.unBlockAllButton.Location  = new Point( 448, 36 );
            this.unBlockAllButton.Name      = "unBlockAllButton";
            this.unBlockAllButton.Size      = new Size( 89, 22 );
            this.unBlockAllButton.TabIndex  = 11;
            this.unBlockAllButton.Text      = "&UnblockAll";
            this.unBlockAllButton.Visible   = false;
            this.unBlockAllButton.Click    += new EventHandler( this.unBlockAllButton_Click );
            // 
            // presetGB
            // 
            this.presetGB.Controls.Add( this.label5 );
            this.presetGB.Controls.Add( this.radioButton1 );
            this.presetGB.Controls.Add( this.preset1RB );
            this.presetGB.Controls.Add( this.presetTimeoutUpDown );
            this.presetGB.Controls.Add( this.label1 );
            this.presetGB.Controls.Add( this.label4 );
            this.presetGB.Location  = new Point( 10, 71 );
            this.presetGB.Name      = "presetGB";
            this.presetGB.Size      = new Size( 560, 69 );
            this.presetGB.TabIndex  = 18;
            this.presetGB.TabStop   = false;
            // 
            // label5
            // 
            this.label5.AutoSize    = true;
            this.label5.ForeColor   = Color.Red;
            this.label5.Location    = new Point( 337, 20 );
            this.label5.Name        = "label5";
            this.label5.Size        = new Size( 175, 13 );
            this.label5.TabIndex    = 14;
            this.label5.Text        = "Pending transactions not committed";
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize  = true;
            this.radioButton1.Enabled   = false;
            this.radioButton1.Location  = new Point( 167, 31 );
            this.radioButton1.Name      = "radioButton1";
            this.radioButton1.Size      = new Size( 91, 17 );
            this.radioButton1.TabIndex  = 0;
            this.radioButton1.Text      = "To be defined";
            // 
            // preset1RB
            // 
            this.preset1RB.AutoSize = true;
            this.preset1RB.Checked  = true;
            this.preset1RB.Location = new Point( 33, 31 );
            this.preset1RB.Name     = "preset1RB";
            this.preset1RB.Size     = new Size( 99, 17 );
            this.preset1RB.TabIndex = 0;
            this.preset1RB.TabStop  = true;
            this.preset1RB.Text     = "System Backup";
            // 
            // presetTimeoutUpDown
            // 
            this.presetTimeoutUpDown.ForeColor  = Color.Red;
            this.presetTimeoutUpDown.Location   = new Point( 379, 40 );
            this.presetTimeoutUpDown.Maximum    = new decimal( 60 );
            this.presetTimeoutUpDown.Name       = "presetTimeoutUpDown";
            this.presetTimeoutUpDown.Size       = new Size( 40, 20 );
            this.presetTimeoutUpDown.TabIndex   = 10;
            this.presetTimeoutUpDown.TextAlign  = HorizontalAlignment.Right;
            this.presetTimeoutUpDown.Value      = new decimal( 5 );
            // 
            // label1
            // 
            this.label1.AutoSize    = true;
            this.label1.ForeColor   = Color.Red;
            this.label1.Location    = new Point( 338, 42 );
            this.label1.Name        = "label1";
            this.label1.Size        = new Size( 34, 13 );
            this.label1.TabIndex    = 9;
            this.label1.Text        = "within";
            this.label1.TextAlign   = ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.AutoSize    = true;
            this.label4.ForeColor   = Color.Red;
            this.label4.Location    = new Point( 424, 42 );
            this.label4.Name        = "label4";
            this.label4.Size        = new Size( 121, 13 );
            this.label4.TabIndex    = 8;
            this.label4.Text        = "seconds will be aborted.";
            this.label4.TextAlign   = ContentAlignment.MiddleLeft;
            // 
            // customGB
            // 
            this.customGB.Controls.Add( this.filesGroupBox );
            this.customGB.Controls.Add( this.groupBox3 );
            this.customGB.Controls.Add( this.groupBox4 );
            this.customGB.Controls.Add( this.groupBox5 );
            this.customGB.Enabled   = false;
            this.customGB.Location  = new Point( 10, 146 );
            this.customGB.Name      = "customGB";
            this.customGB.Size      = new Size( 560, 266 );
            this.customGB.TabIndex  = 18;
            this.customGB.TabStop   = false;
            // 
            // presetRB
            // 
            this.presetRB.AutoSize      = true;
            this.presetRB.Checked       = true;
            this.presetRB.ForeColor     = Color.RoyalBlue;
            this.presetRB.Location      = new Point( 22, 68 );
            this.presetRB.Name          = "presetRB";
            this.presetRB.Size          = new Size( 55, 17 );
            this.presetRB.TabIndex      = 0;
            this.presetRB.TabStop       = true;
            this.presetRB.Text          = "Preset";
            this.presetRB.UseVisualStyleBackColor = true;
            this.presetRB.CheckedChanged += new EventHandler( this.presetRB_CheckedChanged );
            // 
            // customRB
            // 
            this.customRB.AutoSize      = true;
            this.customRB.ForeColor     = Color.RoyalBlue;
            this.customRB.Location      = new Point( 21, 144 );
            this.customRB.Name          = "customRB";
            this.customRB.Size          = new Size( 60, 17 );
            this.customRB.TabIndex      = 0;
            this.customRB.Text          = "Custom";
            this.customRB.UseVisualStyleBackColor = true;
            // 
            // Quiesce
            // 
            this.AutoScaleDimensions    = new SizeF( 6F, 13F );
            this.AutoScaleMode          = AutoScaleMode.Font;
            this.ClientSize             = new Size( 579, 455 );
            this.Controls.Add( this.presetRB );
            this.Controls.Add( this.customRB );
            this.Controls.Add( this.customGB );
            this.Controls.Add( this.presetGB );
            this.Controls.Add( this.quiesceButton );
            this.Controls.Add( this.cancelButton );
            this.Controls.Add( this.unBlockAllButton );
            this.Controls.Add( this.resumeButton );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.pictureBox1 );
            this.MaximizeBox            = false;
            this.MinimizeBox            = false;
            this.Name                   = "Quiesce";
            this.ShowIcon               = false;
            this.ShowInTaskbar          = false;
            this.StartPosition          = FormStartPosition.CenterParent;
            this.Text                   = "Quiesce Server";
            ( (ISupportInitialize)this.pictureBox1 ).EndInit();
            ( (ISupportInitialize)this.customTimeoutUpDown ).EndInit();
            this.filesGroupBox.ResumeLayout( false );
            this.filesGroupBox.PerformLayout();
            this.groupBox3.ResumeLayout( false );
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout( false );
            this.groupBox4.PerformLayout();
            this.noActTranGB.ResumeLayout( false );
            this.noActTranGB.PerformLayout();
            this.groupBox5.ResumeLayout( false );
            this.groupBox5.PerformLayout();
            this.presetGB.ResumeLayout( false );
            this.presetGB.PerformLayout();
            ( (ISupportInitialize)this.presetTimeoutUpDown ).EndInit();
            this.customGB.ResumeLayout( false );
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
