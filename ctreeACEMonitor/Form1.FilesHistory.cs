/*
 * Browses transaction-log history for files on a monitored server and shows each logged change in
 * a grid. RefreshFilesHist fills a tree with data files that match a mask, each with one child per
 * index. Selecting a node, or changing an option, calls ReadData. ReadData opens the chosen file
 * and fetches log entries with ctmon.TransactionHistory, using a first call, then next calls, then
 * a terminate call. DecodeBuffer unpacks each entry into the shared fields hdr, recordHeader,
 * record, usrName and nodeName, and FillHistoryGrid turns those fields into one row. The option
 * handlers change the shared mode flags that every TransactionHistory call receives, and
 * SetupHistoryGrid must build the columns before ReadData shows anything.
 */
namespace ctreeACEMonitor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using TorraTra.CtreeDb;
    using TorraTra.Helper;
    using TorraTra.Isam;
    using TorraTra.ServerMonitor;
    using HISTORY_MODE = TorraTra.ServerMonitor.ctmon.HISTORY_MODE;
    using HISTORY_TYPE = TorraTra.ServerMonitor.ctmon.HISTORY_TYPE;

    public partial class Form1 : Form, IPlugin
    {
        /// <summary>
        /// Fills the tree from the server's file list: one top node per data file that matches the
        /// mask, with one child per index. The mask is searched with FindFileByName, a FIRST call
        /// then NEXT calls, until a nonzero return. Each file is opened briefly as file number 20
        /// to read its definition, then closed again.
        /// </summary>
        private void RefreshFilesHist()
        {
            StringBuilder sb = new StringBuilder(256);
            // vsession and ptr are both 20, so the closes on ptr release the file that was opened
            // on vsession.
            short vsession = 20;
            short ptr = 20;

            filesHistoryGrid.Rows.Clear();
            filesHistTreeView.Nodes.Clear();

            string mask = fileMaskTB.Text;

            int ret = ctmon.FindFileByName(mask, ctmon.FIND_FILE.ctFF_FIRST, sb);
            if (ret == 0) {
                do {
                    string fileName = sb.ToString();
                    ret = mCtree.OpenCtFile(vsession, fileName, FILE_MODE.ctNORMOPEN);
                    // If the open fails, the code closes whatever holds number 20 and tries once
                    // more; the result of the retry is not checked.
                    if (ret != 0) {
                        ret = mCtree.CloseCtFile(ptr);
                        ret = mCtree.OpenCtFile(vsession, fileName, FILE_MODE.ctNORMOPEN);
                    }

                    // Only files whose ctHFILEFLAGS value is not 1 get a tree node; the others are
                    // still closed at the bottom of the loop.
                    if ((short)mCtree.GetCtFileInfo(vsession, GETFIL_MODE.ctHFILEFLAGS) != 1) {
                        string pathName = Path.GetDirectoryName(fileName);
                        string file = Path.GetFileName(fileName);

                        string treeNodeName;
                        if (hidePathCB.Checked) {
                            treeNodeName = file;
                        } else {
                            treeNodeName = fileName;
                        }

                        TreeNode dataNode = filesHistTreeView.Nodes.Add(treeNodeName);
                        // The tag keeps the full path, so hidePathCB_CheckedChanged can switch the
                        // label later without opening the file again.
                        NodeTag tag = new NodeTag();
                        tag.fileName = fileName;
                        dataNode.Tag = tag;
                        // If GetIFile throws a CtreeException, the data node stays in the tree
                        // with no index children.
                        try {
                            IFIL_STRUCT info = mCtree.GetIFile(vsession);
                            int members = 0;
                            for (int ix = 0; ix < info.dnumidx; ix++) {
                                // The default index name is the data file's name with an .idx
                                // extension; for example, dir/cust.dat becomes dir/cust.idx. It is
                                // used only when the index definition has no aidxnam of its own.
                                fileName = pathName + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(file) + ".idx";
                                IIDX_STRUCT idxInfo = info.ix[ix];
                                if (idxInfo.aidxnam.Length > 0) {
                                    fileName = idxInfo.aidxnam;
                                }

                                if (hidePathCB.Checked) {
                                    treeNodeName = Path.GetFileName(fileName);
                                } else {
                                    treeNodeName = fileName;
                                }

                                // The search looks for an earlier sibling with the same label,
                                // which means several indexes share one physical file.
                                bool found = false;
                                foreach (TreeNode node in dataNode.Nodes) {
                                    if (node.Text == treeNodeName) {
                                        found = true;
                                        break;
                                    }
                                }

                                // Indexes in one shared file are numbered 0, 1, 2 in order. For
                                // example, two indexes with no aidxnam both become cust.idx, with
                                // member numbers 0 and then 1. A name that has not been seen
                                // before resets the count to 0.
                                if (found) {
                                    members++;
                                }
                                else {
                                    members = 0;
                                }

                                TreeNode indexNode = new TreeNode(treeNodeName);
                                tag = new NodeTag();
                                tag.fileName = fileName;
                                tag.memberNbr = members;
                                // The symbolic index name goes into the tag for the grid rows and
                                // into the tooltip for the user.
                                tag.indexName = idxInfo.ridxnam;
                                indexNode.Tag = tag;
                                indexNode.ToolTipText = "Symbolic Name = " + idxInfo.ridxnam;
                                dataNode.Nodes.Add(indexNode);
                            }
                        }
                        catch (CtreeException) { }
                    }
                    ret = mCtree.CloseCtFile(ptr);
                    ret = ctmon.FindFileByName(mask, ctmon.FIND_FILE.ctFF_NEXT, sb);
                } while (ret == 0);
            }
        }

        /// <summary>
        /// Index nodes (level 1) allow the index radio button and select it. Data nodes select data
        /// mode and disable index mode. After that the history is reloaded.
        /// </summary>
        private void filesHistTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (filesHistTreeView.SelectedNode.Level == 1)
            {
                indexRB.Checked = true;
                indexRB.Enabled = true;
            }
            else
            {
                dataRB.Checked = true;
                indexRB.Enabled = false;
            }

            ReadData();
        }

        /// <summary>
        /// Loads the grid with log entries. In mask mode it uses the selected file or index;
        /// otherwise it uses all files. The file is opened as number 20, a search is started with
        /// ctHISTfirst and continued with ctHISTnext until the return is nonzero, and then the
        /// search is always ended with ctHISTterminate.
        /// </summary>
        private void ReadData()
        {
            record = null;
            string fileName = null;
            string fileNameTmp = null;

            string dataFileName = "";
            short vsession = 20;
            short ixSession = 0;
            short tmpsession = 20;
            short ptr = 0;

            int ret;

            string indexName = "";
            // Every entry is decoded from this fixed 64000-byte buffer, which is also passed to
            // each TransactionHistory call.
            int bufsiz = 64000;
            byte[] buffer = new byte[bufsiz];
            long key = 0;
            short members = 0;
            // The grid is empty until SetupHistoryGrid has added the columns, so nothing is read
            // before that.
            if (filesHistoryGrid.Columns.Count == 0)
            {
                return;
            }

            filesHistoryGrid.Columns["filename"].Visible = true;
            filesHistoryGrid.Columns["fileType"].Visible = true;
            // File name and file type columns appear only in all-files mode, where each row can
            // come from a different file.
            if (!allFiles)
            {
                filesHistoryGrid.Columns["filename"].Visible = false;
                filesHistoryGrid.Columns["fileType"].Visible = false;

                if (filesHistTreeView.SelectedNode == null)
                {
                    MessageBox.Show("Please select a file from the list", "Error");
                    return;
                }

                NodeTag nodeTag = (NodeTag)filesHistTreeView.SelectedNode.Tag;
                fileName = nodeTag.fileName;
                indexName = nodeTag.indexName;
                // The member number stored on an index node is passed to DecodeBuffer, which adds
                // it to each entry's membno.
                members = (short)nodeTag.memberNbr;

                // For an index node, the parent data file is opened and ixSession picks the index.
                // For example, the second child (Index 1) gives 20 + 2 = 22 in the
                // TransactionHistory call. ptr set to 1 later labels the rows "Index File".
                if (filesHistTreeView.SelectedNode.Level == 1)
                {
                    fileName = ((NodeTag)(filesHistTreeView.SelectedNode.Parent.Tag)).fileName;
                    ixSession = (short)(filesHistTreeView.SelectedNode.Index + 1);
                    ptr = 1;
                }

                // Open the selected file to get logical number
                if (fileName != null)
                {
                    // On success, OpenFileWithResource returns the file number itself, so any
                    // other value is treated as a failure and Isam_Err is checked.
                    ret = mCtree.OpenFileWithResource(vsession, fileName, FILE_MODE.ctNORMOPEN);
                    if (ret != vsession)
                    {
                        ret = mCtree.Isam_Err;
                        // On error 408 the code tries a plain OpenCtFile, where 0 means success.
                        // On 46 it closes and reopens with resources, without checking the result.
                        // Any other code stops the load with the error number shown in the status
                        // bar.
                        if (ret == 408)
                        {
                            ret = mCtree.OpenCtFile(vsession, fileName, FILE_MODE.ctNORMOPEN);
                            if (ret != 0)
                            {
                                System.Media.SystemSounds.Exclamation.Play();
                                readyToolStripStatusLabel.BackColor = System.Drawing.Color.LightSalmon;
                                readyToolStripStatusLabel.Text = "Error " + ret;
                                return;
                            }
                        }
                        else if (ret == 46)
                        {
                            mCtree.CloseRFile(vsession);
                            mCtree.CloseCtFile(vsession);
                            mCtree.OpenFileWithResource(vsession, fileName, FILE_MODE.ctNORMOPEN);
                        }
                        else
                        {
                            System.Media.SystemSounds.Exclamation.Play();
                            readyToolStripStatusLabel.BackColor = System.Drawing.Color.LightSalmon;
                            readyToolStripStatusLabel.Text = "Error " + ret;
                            return;
                        }
                    }
                }
            }
            else
            {
                // In all-files mode -1 is passed as the file number, and no file is opened or
                // closed.
                vsession = -1;
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            filesHistoryGrid.Rows.Clear();
            if (recbytTB.Text.Length > 0)
            {
                try
                {
                    // A recbyt text that is not a number is ignored, and the key stays 0.
                    key = Convert.ToInt64(recbytTB.Text);
                }
                catch
                {
                    // Ignore
                }
            }

            fileNameTmp = keyTB.Text;
            // In key-match mode, an empty key box sends a null target instead of an empty string.
            if ((mode & HISTORY_MODE.ctHISTkey) == HISTORY_MODE.ctHISTkey && keyTB.Text.Length < 1)
            {
                fileNameTmp = null;
            }

            readyToolStripStatusLabel.BackColor = System.Drawing.SystemColors.Control;
            readyToolStripStatusLabel.Text = "Ready  ";
            ret = ctmon.TransactionHistory(mode | HISTORY_MODE.ctHISTfirst, vsession + ixSession,
                                                fileNameTmp, key, buffer);
            int counter = 0;

            if (ret == 0)
            {
                try
                {
                    StringBuilder sb = new StringBuilder(256);
                    while (ret == 0)
                    {
                        // Every 1000th entry, counting from the first, the UI gets to process
                        // messages so it stays responsive during long scans.
                        if (counter % 1000 == 0)
                        {
                            Application.DoEvents();
                        }

                        DecodeBuffer(buffer, members, sb);
                        GridRowTag tag = new GridRowTag();
                        tag.record = record;
                        if (allFiles)
                        {
                            tag.indexName = tag.fileName = sb.ToString();
                            FillHistoryGrid(tag, sb.ToString(), -1);
                        }
                        else
                        {
                            tag.indexName = indexName;
                            tag.fileName = fileName;
                            tag.dataFileName = dataFileName;
                            FillHistoryGrid(tag, fileName, ptr);
                        }
                        // The buffer is cleared between entries because DecodeBuffer scans text up
                        // to a zero byte; without this, text left over from a longer earlier entry
                        // could be appended.
                        Array.Clear(buffer, 0, bufsiz);
                        // Calls after the first use ctHISTnext with an empty target and a zero
                        // position, so the search continues from the first call.
                        ret = ctmon.TransactionHistory(mode | HISTORY_MODE.ctHISTnext, vsession + ixSession, "", 0, buffer);
                        counter++;
                    }
                }
                catch (OutOfMemoryException)
                {
                    MessageBox.Show("Not enough memory available to view all records.\n\nTry using \"Mask\" option to reduce the number of files", "Error");
                }
            }

            filesHistoryGrid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            // 0 and 618 ("No more transaction log entries") are normal ends, and 12 is skipped
            // without a message. Any other code is looked up in Errors; a code that is not in the
            // table throws, and the catch shows only the number.
            switch (ret) {
                case 0:
                case 618:
                    break;
                default:
                    if (ret != 12) {
                        System.Media.SystemSounds.Exclamation.Play();
                        readyToolStripStatusLabel.BackColor = System.Drawing.Color.LightSalmon;
                        try {
                            readyToolStripStatusLabel.Text = "Error " + ret + " = " + Errors[ret];
                        } catch {
                            readyToolStripStatusLabel.Text = "Error " + ret;
                        }
                    }
                    break;
            }

            // The terminate call runs after success and after failure alike, which resets the
            // history search for the next ReadData; the Errors text for 622 describes this rule.
            ret = ctmon.TransactionHistory(HISTORY_MODE.ctHISTterminate, -1, null, -1, buffer);

            // close files
            if (fileName != null) {
                // tmpsession is 20, the same number that was opened above.
                mCtree.CloseRFile(tmpsession);
                mCtree.CloseCtFile(tmpsession);
            }

            SortGrid(filesHistoryGrid);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        // Buffer is sent from ctree Server is packed format
        private void DecodeBuffer(byte[] bArr, short membersNo, StringBuilder fileName)
        {
            int offset = 0;
            hdr.tranno2 = BitConverter.ToInt32(bArr, offset); offset += 4;
            hdr.tranno = BitConverter.ToInt32(bArr, offset); offset += 4;
            hdr.recbyt = BitConverter.ToInt32(bArr, offset); offset += 4;
            hdr.lognum = BitConverter.ToInt32(bArr, offset); offset += 4;
            hdr.logpos = BitConverter.ToInt32(bArr, offset); offset += 4;
            hdr.imglen = BitConverter.ToInt32(bArr, offset); offset += 4;
            hdr.trntim = BitConverter.ToInt32(bArr, offset); offset += 4;
            hdr.trnfil = BitConverter.ToInt32(bArr, offset); offset += 4;
            hdr.rechgh = BitConverter.ToInt32(bArr, offset); offset += 4;
            // The node's member number is added, so entries for an index that shares a file show
            // their absolute member number.
            hdr.membno = (ushort)(BitConverter.ToUInt16(bArr, offset) + membersNo); offset += 2;
            hdr.imgmap = BitConverter.ToUInt16(bArr, offset); offset += 2;
            hdr.trntyp = BitConverter.ToInt16(bArr, offset); offset += 2;
            hdr.trnusr = BitConverter.ToInt16(bArr, offset); offset += 2;

            if (hdr.imglen > 0) {
                // The low byte of imgmap is the length of the record header. For example, imgmap
                // 0x020A gives 10, and the 2 + 4 + 4 bytes read below fill exactly that. The high
                // byte is used as the file type in FillHistoryGrid.
                int recordLength = hdr.imgmap & 0xFF;
                recordHeader.length = recordLength;
                if (recordLength > 0) {
                    recordHeader.recordMark = BitConverter.ToUInt16(bArr, offset); offset += 2;
                    recordHeader.totalLength = BitConverter.ToInt32(bArr, offset); offset += 4;
                    recordHeader.utilizedLength = BitConverter.ToInt32(bArr, offset); offset += 4;
                    // With a record header, only utilizedLength bytes are kept. Without one, the
                    // full imglen bytes of the image are copied.
                    record = new byte[recordHeader.utilizedLength];
                    if (recordHeader.utilizedLength < bArr.Length) {
                        Array.Copy(bArr, offset, record, 0, recordHeader.utilizedLength);
                    }
                }
                else {
                    record = new byte[hdr.imglen];
                    Array.Copy(bArr, offset, record, 0, hdr.imglen);
                }

                StringBuilder sb = new StringBuilder(256);
                nodeName = "";
                // The strings are found from the marshalled size of hdr plus imglen, not from the
                // running offset.
                int index = Marshal.SizeOf(hdr) + hdr.imglen;
                while (index < bArr.Length && bArr[index] != 0) {
                    sb.Append((char)bArr[index++]);
                }

                // The text before '|' becomes the user name and the text after it the node name.
                // For example, "user|host" gives "user" and "host". Without a '|', nodeName stays
                // empty.
                String[] users = sb.ToString().Split('|');
                if (users != null) {
                    usrName = users[0];
                    if (users.Length > 1) {
                        nodeName = users[1];
                    }
                }
                // Skips the zero byte that ends the user string, so the file name scan starts on
                // the next string.
                index += 1;

                // The caller's builder is reused, so its length is reset before the file name is
                // appended.
                fileName.Length = 0;
                while (index < bArr.Length && bArr[index] != 0) {
                    fileName.Append((char)bArr[index++]);
                }
            }
        }

        /// <summary>
        /// Builds the grid columns and the error text table only once, on the first call. Later
        /// calls do nothing, so Errors.Add never meets a duplicate key.
        /// </summary>
        private void SetupHistoryGrid()
        {
            if (filesHistoryGrid.Columns.Count == 0) {
                // setup Grid the first time
                filesHistoryGrid.Columns.Add("index", "#");
                filesHistoryGrid.Columns.Add("trntim", "Time Stamp");
                filesHistoryGrid.Columns.Add("tranno", "Tran. #");
                filesHistoryGrid.Columns.Add("trntyp", "Tran. Type");
                filesHistoryGrid.Columns.Add("lognum", "Log Number");
                filesHistoryGrid.Columns.Add("logpos", "Log Offset");
                filesHistoryGrid.Columns.Add("imglen", "Imglen");
                filesHistoryGrid.Columns.Add("imgmap", "Image Map");
                filesHistoryGrid.Columns.Add("filename", "File Name");
                filesHistoryGrid.Columns.Add("fileType", "File Type");
                filesHistoryGrid.Columns.Add("trnfil", "File Number");
                filesHistoryGrid.Columns.Add("recbyt", "File Offset");
                filesHistoryGrid.Columns.Add("trnusr", "User Number");
                filesHistoryGrid.Columns.Add("usrname", "User Name");
                filesHistoryGrid.Columns.Add("nodename", "Node Name");
                filesHistoryGrid.Columns.Add("membno", "Member Number");
                filesHistoryGrid.Columns.Add("rcdstatus", "Record Status");
                filesHistoryGrid.Columns.Add("record", "Record Image / Key Value");
                SetVisibleColumns();
                Errors.Add(123, "Log file may be corrupt. ");
                Errors.Add(610, "NULL target not permitted for this request. ");
                Errors.Add(611, "Could not access/find transaction log. ");
                Errors.Add(612, "Must make a first search call (ctHISTfirst). ");
                Errors.Add(613, "Can only return data OR index entries. ");
                Errors.Add(614, "Could not find ISAM map from specified index file to a data file. ");
                Errors.Add(615, "Cannot return index entries from the specified data file. ");
                Errors.Add(616, "TransactionHistory cannot be called during an application's own active transaction. ");
                Errors.Add(617, "Did not find target. ");
                Errors.Add(618, "No more transaction log entries. ");
                Errors.Add(619, "Zero recbyt not permitted on this request. ");
                Errors.Add(620, "Bufsiz too small. ");
                Errors.Add(621, "Transaction type found in log not expected. ");
                Errors.Add(622, "Must reset TransactionHistory through a terminate call or preliminary log call. ");
                Errors.Add(623, "Not enough memory for TransactionHistory. ");
                Errors.Add(624, "Net change only applies to specific match of key or record position. ");
                Errors.Add(625, "Must specify exactly one matching criteria: ctHISTpos or ctHISTkey or one or both of ctHISTuser and ctHISTnode. ");
                Errors.Add(626, "Encountered an UNDTRAN (undo committed transaction) going forward: must completely restart this set of history calls. Repeat the first search call and subsequent search calls: the undone transaction will be ignored. ");
                Errors.Add(627, "Unknown type of request. ");
                Errors.Add(628, "Must specify filno. ");
                Errors.Add(629, "Could not initialize internal file ID: preserve files and contact TorraTra. ");
                Errors.Add(630, "Unexpected length in log entry    ");
            }
        }

        /// <summary>
        /// Writes one grid row from the current hdr, recordHeader, record, usrName and nodeName.
        /// These are the values that DecodeBuffer set for the entry just read, so it must be called
        /// straight after DecodeBuffer.
        /// </summary>
        private void FillHistoryGrid(GridRowTag tag, string fileName, short singleFileType)
        {
            int rowIndex;
            // Transaction number and file offset arrive as high and low 32-bit halves. For
            // example, high 1 and low 5 combine to 4294967301. The low half is added unsigned.
            long tranno = hdr.tranno2;
            tranno <<= 32; tranno += (uint)hdr.tranno;
            long recbyt = hdr.rechgh;
            recbyt <<= 32; recbyt += (uint)hdr.recbyt;
            rowIndex = filesHistoryGrid.Rows.Add();
            // The row's first cell holds its insertion position, so the log order can still be
            // seen after the rows are sorted.
            filesHistoryGrid[(int)AC_GRIDCOLS.INDEX, rowIndex].Value = rowIndex;
            filesHistoryGrid[(int)AC_GRIDCOLS.TRANNO, rowIndex].Value = tranno;
            filesHistoryGrid[(int)AC_GRIDCOLS.RECBYT, rowIndex].Value = recbyt;
            filesHistoryGrid[(int)AC_GRIDCOLS.LOGNUM, rowIndex].Value = hdr.lognum;
            filesHistoryGrid[(int)AC_GRIDCOLS.LOGPOS, rowIndex].Value = hdr.logpos;
            filesHistoryGrid[(int)AC_GRIDCOLS.IMGLEN, rowIndex].Value = hdr.imglen;
            filesHistoryGrid[(int)AC_GRIDCOLS.TRNTIM, rowIndex].Value = ctmon.DateFromTicks(hdr.trntim).Trim();
            // The raw tick count goes into the cell's Tag, so filesHistoryGrid_SortCompare can
            // sort by time and not by the formatted text.
            filesHistoryGrid[(int)AC_GRIDCOLS.TRNTIM, rowIndex].Tag = hdr.trntim;
            filesHistoryGrid[(int)AC_GRIDCOLS.TRNFIL, rowIndex].Value = hdr.trnfil;
            filesHistoryGrid[(int)AC_GRIDCOLS.MEMBNO, rowIndex].Value = hdr.membno;
            filesHistoryGrid[(int)AC_GRIDCOLS.IMGMAP, rowIndex].Value = hdr.imgmap;
            ushort fileType;
            // -1 means the file type comes from imgmap's high byte. Otherwise ReadData's ptr is
            // used: 0 gives "Data File - Fixed Len" and 1 gives "Index File", through the
            // singleFileType checks below.
            if (singleFileType == -1) {
                fileType = (ushort)(hdr.imgmap & 0xFF00);
            } else {
                fileType = (ushort)singleFileType;
            }

            // The member column is shown again for each row and hidden for data-file rows, so the
            // last row added decides whether it is visible.
            filesHistoryGrid.Columns[(int)AC_GRIDCOLS.MEMBNO].Visible = true;
            if (fileType == 0x0100) {
                filesHistoryGrid[(int)AC_GRIDCOLS.FILETYPE, rowIndex].Value = "Key Delete";
            }
            else if (fileType == 0x0200 || singleFileType == 0) {
                filesHistoryGrid[(int)AC_GRIDCOLS.FILETYPE, rowIndex].Value = "Data File - Fixed Len";
                filesHistoryGrid.Columns[(int)AC_GRIDCOLS.MEMBNO].Visible = false;
            }
            else if (fileType == 0x0400 || singleFileType == 1) {
                filesHistoryGrid[(int)AC_GRIDCOLS.FILETYPE, rowIndex].Value = "Index File";
            }
            else if (fileType == 0x0800 || singleFileType == 2) {
                filesHistoryGrid[(int)AC_GRIDCOLS.FILETYPE, rowIndex].Value = "Data File - Variable Len";
                filesHistoryGrid.Columns[(int)AC_GRIDCOLS.MEMBNO].Visible = false;
            }
            else {
                filesHistoryGrid[(int)AC_GRIDCOLS.FILETYPE, rowIndex].Value = "Unknown";
            }

            HISTORY_TYPE trantype = (HISTORY_TYPE)hdr.trntyp;
            switch (trantype) {
                case HISTORY_TYPE.tTRNINDEXADD: filesHistoryGrid[(int)AC_GRIDCOLS.TRNTYP, rowIndex].Value = "Add Key Value"; break;
                case HISTORY_TYPE.tTRNINDEXDEL: filesHistoryGrid[(int)AC_GRIDCOLS.TRNTYP, rowIndex].Value = "Delete Key Value"; break;
                case HISTORY_TYPE.tTRNINDEXSTK: filesHistoryGrid[(int)AC_GRIDCOLS.TRNTYP, rowIndex].Value = "Delete Stack Link"; break;
                case HISTORY_TYPE.tTRNADD: filesHistoryGrid[(int)AC_GRIDCOLS.TRNTYP, rowIndex].Value = "New Record Image"; break;
                case HISTORY_TYPE.tTRNDEL: filesHistoryGrid[(int)AC_GRIDCOLS.TRNTYP, rowIndex].Value = "Old Image FF Filled"; break;
                case HISTORY_TYPE.tTRNUPD: filesHistoryGrid[(int)AC_GRIDCOLS.TRNTYP, rowIndex].Value = "Old Record Image"; break;
                case HISTORY_TYPE.tTRNDIF: filesHistoryGrid[(int)AC_GRIDCOLS.TRNTYP, rowIndex].Value = "Old/New Difference Image"; break;
                case HISTORY_TYPE.tTRNEXTRCLEN:
                case HISTORY_TYPE.tTRNEXTRCML:
                    filesHistoryGrid[(int)AC_GRIDCOLS.TRNTYP, rowIndex].Value = "Extend File"; break;
                default: filesHistoryGrid[(int)AC_GRIDCOLS.TRNTYP, rowIndex].Value = "Unknown"; break;
            }

            filesHistoryGrid[(int)AC_GRIDCOLS.TRNUSR, rowIndex].Value = hdr.trnusr;
            filesHistoryGrid[(int)AC_GRIDCOLS.USRNAME, rowIndex].Value = usrName;
            filesHistoryGrid[(int)AC_GRIDCOLS.NODENAME, rowIndex].Value = nodeName;
            filesHistoryGrid[(int)AC_GRIDCOLS.FILENAME, rowIndex].Value = fileName;
            // If the tag has no file name yet, the name shown on the row is stored in it.
            if (tag.fileName == null) {
                tag.fileName = fileName;
            }

            string recordStatus = "";
            // A record header length of 18 is labelled SuperFile, with the first image byte 0xFF
            // meaning deleted. Other entries are labelled by the two-byte record mark, and any
            // other mark leaves the status blank.
            if (recordHeader.length == 18) {
                recordStatus = "SuperFile";
                if (record.Length > 0) {
                    if (record[0] == 0xFF) {
                        recordStatus += " - Deleted";
                    } else {
                        recordStatus += " - Active";
                    }
                }
            } else {
                switch (recordHeader.recordMark) {
                    case 0xFAFA: recordStatus = "Active"; break;
                    case 0xFDFD: recordStatus = "Deleted"; break;
                    case 0xFEFE: recordStatus = "Resource"; break;
                }
            }

            filesHistoryGrid[(int)AC_GRIDCOLS.RCDSTATUS, rowIndex].Value = recordStatus;
            filesHistoryGrid.Rows[rowIndex].Tag = tag;
            // The record column is filled now, and DisplayRecords fills it again when the text or
            // hex format changes.
            DisplayRecord(filesHistoryGrid.Rows[rowIndex]);
        }

        /// <summary>
        /// Shows the low-level log columns only in full format. File name, file type and member
        /// number are controlled elsewhere.
        /// </summary>
        private void SetVisibleColumns()
        {
            bool fieldVisibility = false;
            if (fullFormat) {
                fieldVisibility = true;
            }

            filesHistoryGrid.Columns["tranno"].Visible = fieldVisibility;
            filesHistoryGrid.Columns["recbyt"].Visible = fieldVisibility;
            filesHistoryGrid.Columns["lognum"].Visible = fieldVisibility;
            filesHistoryGrid.Columns["logpos"].Visible = fieldVisibility;
            filesHistoryGrid.Columns["imglen"].Visible = fieldVisibility;
            filesHistoryGrid.Columns["trnfil"].Visible = fieldVisibility;
            filesHistoryGrid.Columns["imgmap"].Visible = fieldVisibility;
            filesHistoryGrid.Columns["trnusr"].Visible = fieldVisibility;
        }

        private void DisplayRecords()
        {
            foreach (DataGridViewRow dr in filesHistoryGrid.Rows) {
                DisplayRecord(dr);
            }
        }

        /// <summary>
        /// ISO-8859-1 turns each byte into exactly one character, so the text keeps the record's
        /// length and offsets. Hex format gives text such as "0A-1B-FF". Rows with no record keep
        /// their earlier value.
        /// </summary>
        private void DisplayRecord(DataGridViewRow row)
        {
            byte[] data = ((GridRowTag)row.Tag).record;
            if (data != null) {
                if (textFormat) {
                    System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
                    row.Cells["record"].Value = encoding.GetString(data);
                }
                else {
                    row.Cells["record"].Value = BitConverter.ToString(data);
                }
            }
        }

        /// <summary>
        /// Redraws every row's record in the new format and resizes the columns for the new text
        /// widths.
        /// </summary>
        private void textCB_CheckedChanged(object sender, EventArgs e)
        {
            textFormat = textCB.Checked;
            DisplayRecords();
            filesHistoryGrid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        private void fullCB_CheckedChanged(object sender, EventArgs e)
        {
            fullFormat = fullCB.Checked;
            SetVisibleColumns();
        }

        /// <summary>
        /// Switches the net-change-only flag and reloads. The Errors text for 624 says this flag
        /// needs a key or position match.
        /// </summary>
        private void netCB_CheckedChanged(object sender, EventArgs e)
        {
            if (netCB.Checked) {
                mode |= HISTORY_MODE.ctHISTnetchgOnly;
            } else {
                mode &= ~HISTORY_MODE.ctHISTnetchgOnly;
            }

            ReadData();
        }

        private void forwardCB_CheckedChanged(object sender, EventArgs e)
        {
            if (forwardCB.Checked) {
                mode |= HISTORY_MODE.ctHISTforward;
            } else {
                mode &= ~HISTORY_MODE.ctHISTforward;
            }

            ReadData();
        }

        /// <summary>
        /// Switches between mask mode, which loads the tree, and all-files mode, which loads the
        /// grid at once. suspenEvent stops dataRB_CheckedChanged from reloading halfway through, so
        /// ReadData runs once at the end, after the data or index choice is set.
        /// </summary>
        private void dataIndexSelectionRB_CheckedChanged(object sender, EventArgs e)
        {
            fileMaskTB.Enabled = fileMaskBT.Enabled = maskRB.Checked;
            allFiles = !maskRB.Checked;
            filesHistTreeView.Nodes.Clear();
            if (maskRB.Checked) {
                histModeGB.Enabled = true;
                suspenEvent = true;
                dataRB.Checked = true;
                suspenEvent = false;
                keyRB.Enabled = recbytRB.Enabled = true;
                RefreshFilesHist();
            } else {
                histModeGB.Enabled = false;
                // All-files mode checks userCB and disables the key and position targets, because
                // all-files mode has no single file to search by key or position.
                userCB.Checked = true;
                keyRB.Enabled = recbytRB.Enabled = false;
                if (allDataRB.Checked) {
                    suspenEvent = true;
                    dataRB.Checked = true;
                    suspenEvent = false;
                } else {
                    suspenEvent = true;
                    indexRB.Checked = true;
                    suspenEvent = false;
                }

                ReadData();
            }
        }

        /// <summary>
        /// Data and index-mapped flags are swapped together, so only one is set at a time; the
        /// Errors text for 613 covers setting both.
        /// </summary>
        private void dataRB_CheckedChanged(object sender, EventArgs e)
        {
            if (dataRB.Checked) {
                mode &= ~HISTORY_MODE.ctHISTixmapped;
                mode |= HISTORY_MODE.ctHISTdata;
            } else {
                mode &= ~HISTORY_MODE.ctHISTdata;
                mode |= HISTORY_MODE.ctHISTixmapped;
            }

            // ReadData is skipped while another handler is setting this button from code.
            if (!suspenEvent) {
                ReadData();
            }
        }

        /// <summary>
        /// Like dataIndexSelectionRB_CheckedChanged, but it does not reload the tree or the grid.
        /// </summary>
        private void maskRB_CheckedChanged(object sender, EventArgs e)
        {
            fileMaskTB.Enabled = fileMaskBT.Enabled = maskRB.Checked;
            allFiles = !maskRB.Checked;
            if (!maskRB.Checked) {
                filesHistTreeView.Nodes.Clear();
                userCB.Checked = true;
                keyRB.Enabled = recbytRB.Enabled = false;
            } else {
                keyRB.Enabled = recbytRB.Enabled = true;
            }
        }

        /// <summary>
        /// Clears all four match flags and sets exactly one of key or position. suspenEvent makes
        /// targetCB_CheckedChanged return early, so unchecking the user and node boxes here cannot
        /// change mode. This keeps the single-criterion rule in the Errors text for 625.
        /// </summary>
        private void targetRB_CheckedChanged(object sender, EventArgs e)
        {
            // reset all fields
            suspenEvent = true;
            mode &= ~HISTORY_MODE.ctHISTkey;
            mode &= ~HISTORY_MODE.ctHISTpos;
            mode &= ~HISTORY_MODE.ctHISTnode;
            mode &= ~HISTORY_MODE.ctHISTuser;
            if (keyRB.Checked) {
                userCB.Checked = nodeNameCB.Checked = false;
                keyTB.Enabled = true;
                mode |= HISTORY_MODE.ctHISTkey;
            } else if (recbytRB.Checked) {
                userCB.Checked = nodeNameCB.Checked = false;
                keyTB.Enabled = false;
                mode |= HISTORY_MODE.ctHISTpos;
            }

            suspenEvent = false;
        }

        /// <summary>
        /// The user and node match flags can be set together but exclude key and position. When
        /// neither box is checked and neither radio button is chosen, key match is selected.
        /// </summary>
        private void targetCB_CheckedChanged(object sender, EventArgs e)
        {
            if (!suspenEvent) {
                mode &= ~HISTORY_MODE.ctHISTuser;
                mode &= ~HISTORY_MODE.ctHISTnode;
                mode &= ~HISTORY_MODE.ctHISTkey;
                mode &= ~HISTORY_MODE.ctHISTpos;
                if (userCB.Checked || nodeNameCB.Checked) {
                    keyTB.Enabled = true;
                    keyRB.Checked = recbytRB.Checked = false;
                    if (userCB.Checked) {
                        mode |= HISTORY_MODE.ctHISTuser;
                    }

                    if (nodeNameCB.Checked) {
                        mode |= HISTORY_MODE.ctHISTnode;
                    }
                } else if (!keyRB.Checked && !recbytRB.Checked) {
                    keyRB.Checked = true;
                }
            }
        }

        /// <summary>
        /// Only the time column gets custom sorting: its tick Tags are compared as ints, with equal
        /// values left at 0. If a Tag is not an int, the catch leaves the result at 0, and the
        /// compare is still marked as handled. Other columns use the default sort.
        /// </summary>
        private void filesHistoryGrid_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            Boolean handled = false;
            if (e.Column.Name == "trntim")
            {
                handled = true;
            }
            if (handled)
            {
                try
                {
                    int i1 = (int)grid[e.Column.Index, e.RowIndex1].Tag;
                    int i2 = (int)grid[e.Column.Index, e.RowIndex2].Tag;
                    if (i1 > i2)
                    {
                        e.SortResult = 1;
                    }
                    else if (i1 < i2)
                    {
                        e.SortResult = -1;
                    }
                }
                catch
                { }
                e.Handled = true;
            }
        }

        private void fileMaskBT_Click(object sender, EventArgs e)
        {
            RefreshFilesHist();
        }

        private void fileMaskTB_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter (character 13) reloads the tree and is marked handled, so the text box does
            // not process it further.
            if (e.KeyChar == (char)13) {
                e.Handled = true;
                RefreshFilesHist();
            }
        }

        private void refreshBT_Click(object sender, EventArgs e)
        {
            ReadData();
        }

        /// <summary>
        /// A mouse press on a cell makes that cell current, so the view-record action, which reads
        /// SelectedCells[0], works on the clicked row.
        /// </summary>
        private void filesHistoryGrid_MouseDown(object sender, MouseEventArgs e)
        {
            var hit = filesHistoryGrid.HitTest(e.X, e.Y);
            if (hit.Type == DataGridViewHitTestType.Cell)
            {
                filesHistoryGrid.CurrentCell = filesHistoryGrid.Rows[hit.RowIndex].Cells[hit.ColumnIndex];
            }
        }

        /// <summary>
        /// Relabels both tree levels from the full paths stored in the node tags, without going to
        /// the server.
        /// </summary>
        private void hidePathCB_CheckedChanged(object sender, EventArgs e)
        {
            foreach (TreeNode node in filesHistTreeView.Nodes) {
                string fileName = ((NodeTag)node.Tag).fileName;
                if (hidePathCB.Checked) {
                    node.Text = Path.GetFileName(fileName);
                } else {
                    node.Text = fileName;
                }

                foreach (TreeNode chNode in node.Nodes) {
                    fileName = ((NodeTag)chNode.Tag).fileName;
                    if (hidePathCB.Checked) {
                        chNode.Text = Path.GetFileName(fileName);
                    } else {
                        chNode.Text = fileName;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the row's data file through a new ISAM session and shows each field of the record.
        /// In data mode the logged image is decoded as the record buffer; in index mode the record
        /// is read from the file at the row's offset. The record, table and session are released
        /// afterwards whether or not anything was shown.
        /// </summary>
        private void viewRecordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (filesHistoryGrid.Rows.Count > 0) {
                readyToolStripStatusLabel.BackColor = System.Drawing.SystemColors.Control;
                readyToolStripStatusLabel.Text = "Ready";
                int index = filesHistoryGrid.SelectedCells[0].RowIndex;
                byte[] data = ((GridRowTag)filesHistoryGrid.Rows[index].Tag).record;
                string fileName = "";
                GridRowTag gridRow = (GridRowTag)filesHistoryGrid.Rows[index].Tag;
                // In index mode the data file named in the tag is preferred, and the row's own
                // file name is used when it is empty.
                if ((mode & HISTORY_MODE.ctHISTdata) == HISTORY_MODE.ctHISTdata) {
                    fileName = gridRow.fileName;
                } else {
                    fileName = gridRow.dataFileName;
                    if (fileName == null || fileName.Length == 0) {
                        fileName = gridRow.fileName;
                    }
                }

                table = null;
                tableRecord = null;
                try {
                    string pathName = Path.GetDirectoryName(fileName);
                    string dataFile = Path.GetFileName(fileName);
                    sess = new CTSession(SESSION_TYPE.ctSSNISAM);
                    sess.Logon();
                    table = new CTTable(sess);
                    tableRecord = new CTRecord(table);
                    table.SetPath(pathName);
                    table.Open(dataFile, OPEN_MODE.NORMAL);
                } catch (CTException ex) {
                    System.Media.SystemSounds.Exclamation.Play();
                    readyToolStripStatusLabel.BackColor = System.Drawing.Color.LightSalmon;
                    readyToolStripStatusLabel.Text = "Error - Cannot Open File - " + ex.GetErrorMsg();
                }

                // If the logon threw, there is no table; if opening threw, the table is not active.
                if (table != null && table.IsActive()) {
                    ViewRecord view = new ViewRecord();
                    try {
                        if ((mode & HISTORY_MODE.ctHISTdata) == HISTORY_MODE.ctHISTdata) {
                            tableRecord.SetRecordBuffer(data, RECBUF_MODE.CURRENT);
                            int fCount = table.GetFieldCount();
                            for (int fIndex = 0; fIndex < fCount; fIndex++) {
                                view.dataGridView1.Rows.Add(new object[] {fIndex, tableRecord.GetFieldName(fIndex),
                                tableRecord.GetFieldAsString(fIndex)});
                            }
                        } else {
                            long recbyt = 0;
                            try {
                                // The recbyt cell holds the long written by FillHistoryGrid. If it
                                // cannot be read, offset 0 is used.
                                recbyt = (long)filesHistoryGrid.Rows[index].Cells["recbyt"].Value;
                            } catch {
                            }

                            tableRecord.SeekRecord(recbyt);
                            int fCount = table.GetFieldCount();
                            for (int fIndex = 0; fIndex < fCount; fIndex++) {
                                view.dataGridView1.Rows.Add(new object[] {fIndex, tableRecord.GetFieldName(fIndex),
                                tableRecord.GetFieldAsString(fIndex)});
                            }
                        }

                        view.ShowDialog();
                    } catch (CTException ex) {
                        System.Media.SystemSounds.Exclamation.Play();
                        readyToolStripStatusLabel.BackColor = System.Drawing.Color.LightSalmon;
                        readyToolStripStatusLabel.Text = "Error - " + ex.GetErrorMsg();
                    }
                }

                // CTException during cleanup is ignored so that the remaining objects can still be
                // released.
                try {
                    if (tableRecord != null) {
                        tableRecord.Dispose();
                    }

                    if (table != null) {
                        if (table.IsActive()) {
                            table.Close();
                        }

                        table.Dispose();
                    }

                    if (sess.IsActive()) {
                        sess.Logout();
                    }

                    sess.Dispose();
                } catch (CTException) {
                }
            }
        }
    }
}
