namespace ctreeACEMonitor
{
    /// <summary>
    /// Tag of a files statistics column: its counter, and whether it is the function column.
    /// </summary>
    public class ColumnTag
    {
        public bool IsFunction;
        public StatCounter Counter;
    }

    /// <summary>
    /// Tag of a files history tree node.
    /// </summary>
    public class NodeTag
    {
        public string fileName;
        public string indexName;
        public int memberNbr;
    }

    /// <summary>
    /// Tag of a files history grid row: the logged record image and its files.
    /// </summary>
    public class GridRowTag
    {
        public byte[] record;
        public string fileName;
        public string indexName;
        public string dataFileName;
    }

    /// <summary>
    /// Header of a logged record image.
    /// </summary>
    public struct RecordHeader
    {
        public int length;
        public ushort recordMark;
        public int totalLength;
        public int utilizedLength;
    }

    /// <summary>
    /// Columns of the files history grid, in the order SetupHistoryGrid adds them.
    /// </summary>
    public enum AC_GRIDCOLS
    {
        INDEX = 0,
        TRNTIM,
        TRANNO,
        TRNTYP,
        LOGNUM,
        LOGPOS,
        IMGLEN,
        IMGMAP,
        FILENAME,
        FILETYPE,
        TRNFIL,
        RECBYT,
        TRNUSR,
        USRNAME,
        NODENAME,
        MEMBNO,
        RCDSTATUS
    }

    /// <summary>
    /// Progress report of the system monitor workers.
    /// </summary>
    public class ThreadObject
    {
        public int retValue;
        public string Text;

        public ThreadObject(int retValue, string text)
        {
            this.retValue = retValue;
            Text = text;
        }
    }
}
