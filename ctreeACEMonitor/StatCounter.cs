using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ctreeACEMonitor
{
    /// <summary>
    /// Function column shown after a file counter's value column.
    /// </summary>
    public enum FUNCTION
    {
        NONE = 0,
        PERCENT,
        VALUEXSEC
    }

    /// <summary>
    /// Totals row of a file counter column. Values above 1000 add a totals row; NONE adds none.
    /// </summary>
    public enum TOTALS
    {
        NONE = 0,
        SUM = 1001,
        AVG,
        MAX,
        MIN
    }

    /// <summary>
    /// One column of the files statistics grid, saved with the view.
    /// </summary>
    public class StatCounter
    {
        public string Name;
        public int Width;
        public int FuncWidth;
        public FUNCTION Function;
        public TOTALS Totals;

        public StatCounter()
        {
        }

        public StatCounter(string name, FUNCTION function, TOTALS totals, int width, int funcWidth)
        {
            Name = name;
            Function = function;
            Totals = totals;
            Width = width;
            FuncWidth = funcWidth;
        }
    }

    /// <summary>
    /// A files statistics view: its columns in display order, as saved to and loaded from XML.
    /// </summary>
    public class FileStatCounters
    {
        public List<StatCounter> Columns = new List<StatCounter>();

        /// <summary>
        /// Takes the columns in the order of the list and their current widths from the grid.
        /// </summary>
        public void BuildNodes(SortedList<int, StatCounter> counters, DataGridView grid)
        {
            Columns.Clear();
            foreach (StatCounter counter in counters.Values)
            {
                Columns.Add(counter);
            }
            foreach (DataGridViewColumn col in grid.Columns)
            {
                ColumnTag tag = col.Tag as ColumnTag;
                if (tag != null)
                {
                    if (tag.IsFunction)
                        tag.Counter.FuncWidth = col.Width;
                    else
                        tag.Counter.Width = col.Width;
                }
            }
        }
    }
}
