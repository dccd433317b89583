/*
 * Fills and refreshes the monitor's grids for connected users, system, SQL, user and file counter
 * snapshots, favorites and functions. Each Setup method builds one row per counter and writes the
 * counter name into a column. The matching Refresh method first updates its counter source and
 * then rewrites the value cells by looking up that name again. RefreshConnUsrs rebuilds the user
 * grid and the three user combo boxes from the same data, then restores each combo's text from the
 * saved selections while updatingUsers is raised. RefreshFavorites evaluates plain counters and
 * two-counter "UDF" formulas and can append one semicolon-separated line per refresh to favWriter.
 * These methods share currentTaskID, currentSnapshotUser, updatingUsers and updateSqlCounters.
 */
using System;
using System.Windows.Forms;
using TorraTra.ServerMonitor;
using TorraTra.ServerCounters;
using TorraTra.Helper;
using System.Collections;
using System.Collections.Generic;
using TorraTra.Isam;
using System.Globalization;

namespace ctreeACEMonitor
{
  public partial class Form1 : System.Windows.Forms.Form, IPlugin
  {
    /// <summary>
    /// Works in one of two ways. When hasctGetConnectionInfo is set, the grid is rebuilt from
    /// extended user info. Otherwise the existing rows are matched against the server's task id
    /// list: matching rows are updated, vanished or filtered rows are removed, and new ids are
    /// appended. The first flag caps appended rows at three only on the second path. The sql and
    /// clients totals and the combo entries are gathered before the filters run, so they include
    /// users the grid hides.
    /// </summary>
    private void RefreshConnUsrs(bool first)
    {
      string taskID;
      bool valid;
      int clients = 0;
      int sql = 0;
      // Rows are visited in ascending order, so indexes are pushed ascending and a Stack
      // enumerates them highest first. Removing the highest index first keeps the lower pending
      // indexes valid. For example, 1 and 4 are pushed, then 4 is removed before 1.
      Stack<int> cleanedstack = new Stack<int>();
      // Task ids that already have a grid row; they are removed from the id list later, so only
      // ids without a row get appended.
      Stack<string> foundstack = new Stack<string>();

      // All three combo boxes get identical entries; their visible text is restored near the end
      // of the method.
      usersCB.Items.Clear();
      usersCB2.Items.Clear();
      usersCB3.Items.Clear();

      if (hasctGetConnectionInfo)
      {
        // Only the first element of the buffer filled by ListUsers is read after the call.
        short[] users = new short[8193];
        ctmon.ListUsers(users);
        ServerCounters.USER_INFOEX[] list = myUsers.GetUserInfoExt(2, users[0]);

        if (list != null)
        {
          int len = list.Length;

          // The selection is remembered by row position, not by task id, so after the rebuild the
          // same index can point to a different user.
          DataGridViewSelectedRowCollection sel = ConnUsrsGrid.SelectedRows;
          int selrow = -1;
          if (sel.Count > 0)
          {
            selrow = sel[0].Index ;
          }

          ConnUsrsGrid.Rows.Clear();

          ServerCounters.USER_INFOEX info;
          for (int ux = 0; ux < len; ux++)
          {
            string[] row = new string[ConnUsrsGrid.ColumnCount];

            info = list[ux];

            // A connection counts as SQL when CommInfo starts with "SQL" in any letter case,
            // because it is upper-cased before the test.
            bool issql = info.CommInfo.ToUpper().StartsWith("SQL");
            int taskid = info.TaskId;
            row[0] = taskid.ToString();
            if (issql)
              sql++;
            else
              clients++;

            if (taskid == currentTaskID)
            {
              row[1] = info.Name + " (Current)";
              usersCB.Items.Add(taskid.ToString().PadLeft(8) + "    -    " + info.Name + " (Current)");
              usersCB2.Items.Add(taskid.ToString().PadLeft(8) + "    -    " + info.Name + " (Current)");
              usersCB3.Items.Add(taskid.ToString().PadLeft(8) + "    -    " + info.Name + " (Current)");
            }
            else
            {
              row[1] = info.Name;
              usersCB.Items.Add(taskid.ToString().PadLeft(8) + "    -    " + info.Name + " (" + info.NodeIdInfo + ")");
              usersCB2.Items.Add(taskid.ToString().PadLeft(8) + "    -    " + info.Name + " (" + info.NodeIdInfo + ")");
              usersCB3.Items.Add(taskid.ToString().PadLeft(8) + "    -    " + info.Name + " (" + info.NodeIdInfo + ")");
            }

            // isamRB hides SQL connections and sqlRB hides the rest. The check comes after
            // counting and after the combo entries are added, so hidden users still appear in the
            // totals and the combos.
            if (isamRB.Checked == true && issql == true)
              continue;
            if (sqlRB.Checked == true && issql == false)
              continue;

            row[4] = info.LastFunctionName;
            row[2] = info.IpAddress ;
            // Connections whose IP is "::" or empty are skipped unless showInternalCB is checked.
            if ((showInternalCB.Checked == false) &&
                ((info.IpAddress.Equals("::")) || (info.IpAddress.Equals(""))))
                continue;
            row[8] = info.LogonTime.ToString();
            row[6] = info.TimeOfLastRequest.ToString();
            // A transaction start before the year 2000 is shown as "n.a."; for example, a default
            // DateTime (year 1) lands here.
            if (info.TimeOfLastTranBeg.Year < 2000)
              row[7] = "n.a.";
            else
              row[7] = info.TimeOfLastTranBeg.ToString();
            row[9] = info.NumberOfOpenFiles.ToString();
            // Formatted with "N0" group separators on this path, while the task-id path below uses
            // plain ToString.
            row[10] = info.UserMemory.ToString("N0");
           
            if (info.ActiveRequestIndicator == 1)
            {
              row[5] = "yes";
            }
            else
            {
              row[5] = "no";
            }
            row[11] = info.CommInfo;
            row[3] = info.NodeIdInfo;
            // Inserting at index 0 keeps the current task's row at the top of the grid.
            if (taskid == currentTaskID)
              ConnUsrsGrid.Rows.Insert(0, row);
            else
              ConnUsrsGrid.Rows.Add(row);
          }
          // The bounds check is needed because the rebuilt grid may have fewer rows than before,
          // or none at all.
          if ((selrow >= 0) && (selrow < ConnUsrsGrid.Rows.Count))
            ConnUsrsGrid.Rows[selrow].Selected = true;
        }
      }
      else
      {
        // This local list shadows the field myUsers. "this.myUsers" below refers to the counter
        // source. The current task id is put first, once, so it is matched even if the server
        // list omits it.
        ArrayList myUsers = new ArrayList(this.myUsers.GetUsersTaskId());
        myUsers.Remove(currentTaskID.ToString());
        myUsers.Insert(0, currentTaskID.ToString());

        // update gridrows
        foreach (DataGridViewRow rw in ConnUsrsGrid.Rows)
        {
          valid = false;
          // Column 0 holds the task id text. It is compared as a string against the list, so it
          // must match the form produced by ToString.
          taskID = rw.Cells[0].Value.ToString();
          // same user
          foreach (string mytaskID in myUsers)
          {
            if (taskID == mytaskID)
            {
              // mark for removal
              foundstack.Push(taskID);

              // The counters are switched to this task id before the IP counters are read below,
              // because the IP comes from myUserCounters and not from USER_INFO.
              myUserCounters.Update(taskID);

              ServerCounters.USER_INFO info = this.myUsers.GetUserInfo(taskID);

              bool issql = info.CommInfo.ToUpper().StartsWith("SQL");
              if (issql)
                sql++;
              else
                clients++;

              if (mytaskID == currentTaskID.ToString())
              {
                rw.Cells[1].Value = info.Name + " (Current)";
                usersCB.Items.Add(taskID.ToString().PadLeft(8) + "    -    " + info.Name + " (Current)");
                usersCB2.Items.Add(taskID.ToString().PadLeft(8) + "    -    " + info.Name + " (Current)");
                usersCB3.Items.Add(taskID.ToString().PadLeft(8) + "    -    " + info.Name + " (Current)");
              }
              else
              {
                rw.Cells[1].Value = info.Name;
                usersCB.Items.Add(taskID.ToString().PadLeft(8) + "    -    " + info.Name + " (" +  info.NodeIdInfo + ")");
                usersCB2.Items.Add(taskID.ToString().PadLeft(8) + "    -    " + info.Name + " (" + info.NodeIdInfo + ")");
                usersCB3.Items.Add(taskID.ToString().PadLeft(8) + "    -    " + info.Name + " (" + info.NodeIdInfo + ")");
              }

              // A filtered row leaves valid false, so it is queued for removal. Its id is already
              // in foundstack, so it is not appended again as a new user.
              if (isamRB.Checked == true && issql == true)
                continue;
              if (sqlRB.Checked == true && issql == false)
                continue;

              rw.Cells[4].Value = info.LastFunctionName;

              string ip;
              // When the sipaddr counter's value is zero, the sip6addr counter's formatted value
              // is shown instead.
              if (myUserCounters.Counters["sipaddr"].Value == 0)
                ip = myUserCounters.Counters["sip6addr"].FormattedValue;
              else
                ip = myUserCounters.Counters["sipaddr"].FormattedValue;

              if (!showInternalCB.Checked && (ip.Equals("::") || (ip.Equals(""))))
                continue;

              // valid becomes true only once every filter has passed. A row whose id is gone, or
              // which fails a filter, is removed after the loop.
              valid = true;
              rw.Cells[2].Value = ip;
              rw.Cells[8].Value = info.LogonTime.ToString();
              rw.Cells[6].Value = info.TimeOfLastRequest.ToString();
              if (info.TimeOfLastTranBeg.Year < 2000)
                rw.Cells[7].Value = "n.a.";
              else
                rw.Cells[7].Value = info.TimeOfLastTranBeg.ToString();
              rw.Cells[9].Value = info.NumberOfOpenFiles.ToString();
              rw.Cells[10].Value = info.UserMemory.ToString();

              if (info.ActiveRequestIndicator == 1)
              {
                rw.Cells[5].Value = "yes";
              }
              else
              {
                rw.Cells[5].Value = "no";
              }
              rw.Cells[11].Value = info.CommInfo;
              rw.Cells[3].Value = info.NodeIdInfo;

              // Stops scanning the id list once this row's id has matched.
              break;
            }
          }

          if (valid == false)
          {
            // cleanup stack
            cleanedstack.Push(rw.Index);
          }
        }
        // Removal waits until the row loop has finished, so the row collection is not changed
        // while it is being enumerated.
        foreach (int idx in cleanedstack)
        {
          ConnUsrsGrid.Rows.RemoveAt(idx);
        }

        // What is left in myUsers afterwards is the set of task ids that had no grid row.
        foreach (string fnd in foundstack)
          myUsers.Remove(fnd);

        // Caps the rows appended on the first refresh. Only rows actually added decrement it,
        // because filtered ids continue before the decrement. With first set and five new visible
        // users, three are added and the loop breaks. When first is false the count is ignored.
        int howmuch = 3;

        foreach (string tID in myUsers)
        {
          string[] row = new string[ConnUsrsGrid.ColumnCount];

          row[0] = tID;

          ServerCounters.USER_INFO info = this.myUsers.GetUserInfo(tID);

          // Updates the counters for this task id so that the IP lookup below reads this user's
          // values.
          myUserCounters.Update(tID);

          bool issql = info.CommInfo.ToUpper().StartsWith("SQL");
          if (issql)
            sql++;
          else
            clients++;

          row[3] = info.NodeIdInfo;

          usersCB.Items.Add(tID.PadLeft(8) + "    -    " + info.Name + " (" + info.NodeIdInfo + ")");
          usersCB2.Items.Add(tID.PadLeft(8) + "    -    " + info.Name + " (" + info.NodeIdInfo + ")");
          usersCB3.Items.Add(tID.PadLeft(8) + "    -    " + info.Name + " (" + info.NodeIdInfo + ")");

          if (isamRB.Checked == true && issql == true)
            continue;
          if (sqlRB.Checked == true && issql == false)
            continue;

          if (tID == currentTaskID.ToString())
          {
            row[1] = info.Name + " (Current)";
          }
          else
          {
            row[1] = info.Name;
          }

          row[4] = info.LastFunctionName;

          string ip;
          if (myUserCounters.Counters["sipaddr"].Value == 0)
            ip = myUserCounters.Counters["sip6addr"].FormattedValue;
          else
            ip = myUserCounters.Counters["sipaddr"].FormattedValue;

          if ((showInternalCB.Checked == false) &&
              ((ip.Equals("::")) || (ip.Equals(""))))
            continue;

          row[2] = ip;
          row[8] = info.LogonTime.ToString();
          row[6] = info.TimeOfLastRequest.ToString();
          if (info.TimeOfLastTranBeg.Year < 2000)
            row[7] = "n.a.";
          else
            row[7] = info.TimeOfLastTranBeg.ToString();
          row[9] = info.NumberOfOpenFiles.ToString();
          row[10] = info.UserMemory.ToString();

          if (info.ActiveRequestIndicator == 1)
          {
            row[5] = "yes";
          }
          else
          {
            row[5] = "no";
          }
          row[11] = info.CommInfo;
          row[3] = info.NodeIdInfo;
          ConnUsrsGrid.Rows.Add(row);
          howmuch--;
          if (first && (howmuch == 0))
            break;
         }
      }

      // The flag is true only while the three combo texts are restored from currentSnapshotUser,
      // currentOpenFilesUser and currentFilesStatsUser.
      updatingUsers = true;
      // rebind current selection
      usersCB.Text = currentSnapshotUser;
      usersCB2.Text = currentOpenFilesUser;
      usersCB3.Text = currentFilesStatsUser;
      updatingUsers = false;

      DateTime startTime = DateTime.Now;

      // For example, 3 SQL and 5 other connections give "Total Connections = 8 ( SQL = 3 - ISAM =
      // 5 )". These counts include users hidden by the filters.
      miscToolStripStatusLabel.Text = "Total Connections = " + (clients + sql) + " ( SQL = " + sql + " - ISAM = " + clients + " )";
      readyToolStripStatusLabel.Text = "Ready";
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();
    }

    /// <summary>
    /// Builds one row per system counter. Columns 10 and 11 hold the per-second max
    /// and multiplier. Values are refreshed later by counter name in column 1.
    /// </summary>
    private void SetupSystemSnapShot()
    {

      SysSnapGrid.Rows.Clear();

      // Row numbers in column 0 start at 1.
      int i = 0;
      foreach (Counter cnt in myCounters.Counters)
      {
        i++;

        string[] row = new string[SysSnapGrid.ColumnCount];

        row[0] = i.ToString();
        row[1] = cnt.Name ;
        // The category column shows the Categories text for the counter's category value.
        row[2] = Categories[cnt.Category];
        row[3] = cnt.LongDesc;
        row[4] = cnt.FormattedValue ;
        row[5] = cnt.FormattedScaledValue;
        row[6] = cnt.MaxValue.ToString("N0");
        row[7] = cnt.Multiplier.ToString() ;
        row[8] = cnt.FormattedValuePerSecond ;
        row[9] = cnt.FormattedScaledValuePerSecond;
        row[10] = cnt.MaxValuePerSecond.ToString("N0");
        row[11] = cnt.MultiplierPerSecond.ToString() ;

        SysSnapGrid.Rows.Add(row);
      }
      DateTime startTime = DateTime.Now;
      readyToolStripStatusLabel.Text = "Ready";
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();
    }

    /// <summary>
    /// Builds the SQL counter grid with the same twelve-column layout as the system snapshot,
    /// taking its counters from mySqlCounters.
    /// </summary>
    private void SetupSqlSnapShot()
    {

      SqlSnapGrid.Rows.Clear();

      int i = 0;
      foreach (Counter cnt in mySqlCounters.Counters)
      {
        i++;

        string[] row = new string[SqlSnapGrid.ColumnCount];

        row[0] = i.ToString();
        row[1] = cnt.Name;
        row[2] = Categories[cnt.Category];
        row[3] = cnt.LongDesc;
        row[4] = cnt.FormattedValue;
        row[5] = cnt.FormattedScaledValue;
        row[6] = cnt.MaxValue.ToString("N0");
        row[7] = cnt.Multiplier.ToString();
        row[8] = cnt.FormattedValuePerSecond;
        row[9] = cnt.FormattedScaledValuePerSecond;
        row[10] = cnt.MaxValuePerSecond.ToString("N0");

        row[11] = cnt.MultiplierPerSecond.ToString();

        SqlSnapGrid.Rows.Add(row);
      }
      DateTime startTime = DateTime.Now;
      readyToolStripStatusLabel.Text = "Ready";
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();
    }

    /// <summary>
    /// Updates the system counters and then rewrites the value and per-second cells of every row
    /// whose name in column 1 still resolves to a counter. A CtreeException is reported through
    /// DoException, and the cells are still refreshed from whatever the counters hold. Rows with no
    /// matching counter keep their old values.
    /// </summary>
    private void RefreshSystemSnapShot()
    {
      string tmp;

      Counter cnt;

      try
      {
        myCounters.Update();
      }
      catch (CtreeException err)
      {
        DoException(err);
      }

      // Becomes 1 at the first row that is client_ver or server_ver with a value below 21, and is
      // only tested while it is still 0. From that row on, counters of category NONE show "n.a."
      // Rows visited earlier are not affected, because the check runs while the rows are walked.
      int compatible = 0;

      foreach (DataGridViewRow rw in SysSnapGrid.Rows)
      {
        tmp = rw.Cells[1].Value.ToString();

        cnt = myCounters.Counters[tmp];
        if (cnt != null)
        {
          if (0 == compatible)
          {
            if ((("client_ver" == tmp) && (cnt.Value < 21))
                ||
                (("server_ver" == tmp) && (cnt.Value < 21)))
            {
              compatible++;
            }
          }

          if ((compatible > 0) && (cnt.Category == ServerCounters.COUNTER_CATEGORY.COUNTER_CATEGORY_NONE))
          {
            rw.Cells[4].Value = "n.a.";
            // The tooltip is set even when the cell shows "n.a."
            SetTooltip(rw.Cells[4], cnt);
            rw.Cells[8].Value = "n.a.";
          }
          else
          {
            rw.Cells[4].Value = cnt.FormattedValue;
            SetTooltip(rw.Cells[4], cnt);
            rw.Cells[8].Value = cnt.FormattedValuePerSecond;
          }
        }
      }

      DateTime startTime = DateTime.Now;
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();
    }

    private void RefreshSqlSnapShot()
    {
      string tmp;

      Counter cnt;

      try
      {
        mySqlCounters.Update();
      }
      catch (CtreeException err)
      {
        DoException(err);
        // Only this error code disables SQL updates and switches to the connected-users tab. Any
        // other error still falls through to the cell refresh below.
        if (err.Error == ServiceNotSupportedError)
        {
          // disable further tries
          updateSqlCounters = false;

          // trigger repaint
          activePane = CONUSRS;
          tabControl1.SelectedTab = tabConnUser;
        }
      }

      foreach (DataGridViewRow rw in SqlSnapGrid.Rows)
      {
        tmp = rw.Cells[1].Value.ToString();

        cnt = mySqlCounters.Counters[tmp];
        if (cnt != null)
        {
          rw.Cells[4].Value = cnt.FormattedValue;
          SetTooltip(rw.Cells[4], cnt);
          rw.Cells[8].Value = cnt.FormattedValuePerSecond;
        }
      }

      DateTime startTime = DateTime.Now;
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();
    }

    /// <summary>
    /// Sets a tooltip that describes the layout of the formatted value, using the current culture's
    /// decimal and time separators. For example, with ":" and ".", a millisecond time reads "HH :
    /// MM : SS . mS". For any other display format, including COUNTER_FORMAT_HH_MM_SS, the cell's
    /// tooltip is left unchanged.
    /// </summary>
    private void SetTooltip(DataGridViewCell cell, Counter cnt)
    {
      string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
      string tsep = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;

      if (cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_DAYS_HH_MM_SS)
      {
        cell.ToolTipText = "Days - HH " + tsep + " MM " + tsep + " SS";
      }
      else if (cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_HH_MM_SS_MILLIS)
      {
        cell.ToolTipText = "HH " + tsep + " MM " + tsep + " SS " + sep + " mS";
      }
      else if (cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_TIME)
      {
        cell.ToolTipText = "mS " + sep + " uS";
      }
    }

    /// <summary>
    /// Builds the user counter grid with the same twelve-column layout, taking its counters from
    /// myUserCounters.
    /// </summary>
    private void SetupUserSnapShot()
    {

      UserSnapGrid.Rows.Clear();

      int i = 0;
      foreach (Counter cnt in myUserCounters.Counters)
      {
        i++;

        string[] row = new string[UserSnapGrid.ColumnCount];

        row[0] = i.ToString();
        row[1] = cnt.Name;
        row[2] = Categories[cnt.Category];
        row[3] = cnt.LongDesc;
        row[4] = cnt.FormattedValue;
        row[5] = cnt.FormattedScaledValue;
        row[6] = cnt.MaxValue.ToString("N0");
        row[7] = cnt.Multiplier.ToString();
        row[8] = cnt.FormattedValuePerSecond;
        row[9] = cnt.FormattedScaledValuePerSecond;
        row[10] = cnt.MaxValuePerSecond.ToString("N0");
        row[11] = cnt.MultiplierPerSecond.ToString();

        UserSnapGrid.Rows.Add(row);
      }
      DateTime startTime = DateTime.Now;
      readyToolStripStatusLabel.Text = "Ready";
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();
    }

    /// <summary>
    /// When CurrentTask is true, updates the default user counters, reads slOWNR as the current
    /// task id and sct_userid as the name, and publishes the resulting combo entry, then returns
    /// without touching the grid. Otherwise it updates the counters for the task selected in
    /// currentSnapshotUser and refreshes the grid cells by counter name.
    /// </summary>
    private void RefreshUserSnapShot(bool CurrentTask)
    {
      string tmp;

      Counter cnt;

      try
      {
        if (CurrentTask)
        {
          myUserCounters.Update();

          // but also get current task id
          cnt = myUserCounters.Counters["slOWNR"];
          currentTaskID = Convert.ToInt32(cnt.Value);
          cnt = myUserCounters.Counters["sct_userid"];
          string name = cnt.FormattedValue;

          // The entry uses the same format as RefreshConnUsrs. For example, task 12 named ADMIN
          // gives six spaces, then "12    -    ADMIN (Current)", because PadLeft(8) right-aligns
          // the id. currentFilesStatsUser is not set here, although usersCB3 receives the same
          // text.
          currentOpenFilesUser = currentSnapshotUser = currentTaskID.ToString().PadLeft(8) + "    -    " + name + " (Current)";
          // rebind triggered currentSnapshotUser as well
          updatingUsers = true;
          usersCB.Items.Add(currentSnapshotUser);
          usersCB.Text = currentSnapshotUser;
          usersCB2.Items.Add(currentSnapshotUser);
          usersCB2.Text = currentSnapshotUser;
          usersCB3.Items.Add(currentSnapshotUser);
          usersCB3.Text = currentSnapshotUser;
          updatingUsers = false;

          // all done
          return;
        }

        // Per-task updates are used only when V9orHigher is set; otherwise the default user
        // counters are updated.
        if (V9orHigher)
        {
          // Trim drops the PadLeft spaces, and Split() with no arguments splits on whitespace, so
          // subs[0] is the task id at the start of the combo text.
          string[] subs = currentSnapshotUser.Trim().Split();
          if (subs.Length > 0)
            myUserCounters.Update(subs[0]);
          else
            myUserCounters.Update();
        }
        else
        {
          myUserCounters.Update();
        }

      }
      catch (CtreeException cterr)
      {
        DoException(cterr);
      }

      foreach (DataGridViewRow rw in UserSnapGrid.Rows)
      {
        tmp = rw.Cells[1].Value.ToString();

        cnt = myUserCounters.Counters[tmp];
        if (cnt != null)
        {
          rw.Cells[4].Value = cnt.FormattedValue;
          SetTooltip(rw.Cells[4], cnt);
          rw.Cells[8].Value = cnt.FormattedValuePerSecond;
        }
      }

      DateTime startTime = DateTime.Now;
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();
    }

    /// <summary>
    /// Builds the file counter grid. Only columns 0 to 5 are filled here, and column 5 holds the
    /// per-second value, unlike the twelve-column snapshot grids.
    /// </summary>
    private void SetupFileSnapShot()
    {

      fileSnapGrid.Rows.Clear();

      int i = 0;

      foreach (Counter cnt in myFileCounters.Counters)
      {
        i++;

        string[] row = new string[UserSnapGrid.ColumnCount];

        row[0] = i.ToString();
        row[1] = cnt.Name;
        row[2] = Categories[cnt.Category];
        row[3] = cnt.LongDesc;
        row[4] = cnt.FormattedValue;
        row[5] = cnt.FormattedValuePerSecond;

        fileSnapGrid.Rows.Add(row);
      }

      DateTime startTime = DateTime.Now;
      readyToolStripStatusLabel.Text = "Ready";
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();
    }

    /// <summary>
    /// The favorites grid uses these columns: 0 row number, 1 family label, 2 counter name or
    /// formula, 3 category, 4 description, 5 value, 6 per second. Counter favorites come first,
    /// then the entries of FavoriteFunctions. Values are left for RefreshFavorites to fill in.
    /// </summary>
    private void SetupFavorites()
    {
      FavSnapGrid.Rows.Clear();

      // do system and user counters
      int i = 0;
      foreach (Counter cnt in FavoriteCounters)
      {
        i++;

        string[] row = new string[FavSnapGrid.ColumnCount];

        row[0] = i.ToString();
        if (cnt.Family == ServerCounters.COUNTERS_TYPE.COUNTERS_SYSTEM)
        {
          row[1] = "System";
        }
        else if (cnt.Family == ServerCounters.COUNTERS_TYPE.COUNTERS_USER)
        {
          row[1] = "User";
          // The family label gets the selected task id appended, as in "User ( 12 )".
          // RefreshFavorites later cuts it back to its first token.
          string[] subs = currentSnapshotUser.Trim().Split();
          if (subs.Length > 0)
            row[1] = row[1] + " ( " + subs[0] + " )";
        }
        else if (cnt.Family == ServerCounters.COUNTERS_TYPE.COUNTERS_SQL)
        {
          row[1] = "Sql";
        }
        row[2] = cnt.Name;
        row[3] = Categories[cnt.Category];
        row[4] = cnt.LongDesc;
        row[5] = cnt.FormattedValue;
        row[6] = cnt.FormattedValuePerSecond;

        FavSnapGrid.Rows.Add(row);
      }

      // append custom formulars
      foreach (string cnts in FavoriteFunctions)
      {
        i++;

        // Each entry is split on "|" into category, family, formula and an optional description.
        // For example, "UDF|System|cntA / cntB|ratio" puts "System" in column 1, "cntA / cntB" in
        // column 2, "UDF" in column 3 and "ratio" in column 4. Entries with fewer than three parts
        // are skipped, but i has already been incremented, so the numbering skips that number.
        string[] vals = cnts.Split('|');
        if (vals.Length < 3)
        {
          continue;
        }
        string[] row = new string[FavSnapGrid.ColumnCount];

        row[0] = i.ToString();

        row[1] = vals[1];
        if (vals[1] == "User")
        {
          string[] subs = currentSnapshotUser.Trim().Split();
          if (subs.Length > 0)
            row[1] = row[1] + " ( " + subs[0] + " )";
        }
        row[2] = vals[2];
        row[3] = vals[0];

        if (vals.Length > 3)
          row[4] = vals[3];

        row[5] = "";
        row[6] = "";

        FavSnapGrid.Rows.Add(row);
      }

      DateTime startTime = DateTime.Now;
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();

    }

    /// <summary>
    /// Selects which counter sets RefreshFavorites updates before it redraws the favorites grid.
    /// </summary>
    public enum FAVORITES_UPDATE_MODE
    {
      BOTH,
      SYSTEM,
      USER,
    }

    /// <summary>
    /// Updates the counter sets chosen by Update, then walks every favorites row. Plain rows look
    /// up their counter by family and name. UDF rows are parsed into two counters and one operator
    /// and computed. When recordFavorites is set, the counter values are written as one line to
    /// favWriter.
    /// </summary>
    private void RefreshFavorites(FAVORITES_UPDATE_MODE Update)
    {
      string subsUser;

      subsUser = "";

      Counter cnt;

      try
      {
        string[] subs2;

        // BOTH updates the system counters, the SQL counters only when serverIsSql and
        // updateSqlCounters are set, and the user counters for the selected task. SYSTEM and USER
        // update a single set. All updates share one try, so an exception from an earlier update
        // skips the ones after it.
        switch (Update)
        {
          case FAVORITES_UPDATE_MODE.BOTH:
            myCounters.Update();
            if (serverIsSql && updateSqlCounters)
            {
              mySqlCounters.Update();
            }
            subs2 = currentSnapshotUser.Trim().Split();
            if (subs2.Length > 0)
            {
              subsUser = subs2[0];
              myUserCounters.Update(subs2[0]);
            }
            else
              myUserCounters.Update();
            break;
          case FAVORITES_UPDATE_MODE.SYSTEM:
            myCounters.Update();
            // the user counters were updated for this user by the user snapshot
            subsUser = currentSnapshotUser.Trim().Split()[0];
            break;
          case FAVORITES_UPDATE_MODE.USER:
            subs2 = currentSnapshotUser.Trim().Split();
            if (subs2.Length > 0)
            {
              subsUser = subs2[0];
              myUserCounters.Update(subs2[0]);
            }
            else
              myUserCounters.Update();
            break;
        }

      }
      catch (CtreeException cterr)
      {
        DoException(cterr);
        // A ServiceNotSupportedError from any of the updates disables later SQL updates. The rows
        // are still redrawn below from the counters' current contents.
        if (cterr.Error == ServiceNotSupportedError)
        {
          // disable further tries
          updateSqlCounters = false;
        }
      }

      cnt = null;

      bool firstRow = true;
      foreach (DataGridViewRow rw in FavSnapGrid.Rows)
      {
        cnt = null;

        List<Counter> customFormulas = new List<Counter>();
        List<string> customOps = new List<string>();

        string family = rw.Cells[1].Value.ToString();
        string counter = rw.Cells[2].Value.ToString();
        string category = rw.Cells[3].Value.ToString();

        // Reduces a label such as "User ( 12 )" to "User" so it matches the family names tested
        // below.
        string[] splitVal = family.Trim().Split();
        if (splitVal.Length > 0)
          family = splitVal[0];

        // Formula tokens are separated by whitespace. Operator tokens go to customOps, and any
        // other token is looked up as a counter in the row's family. Names that do not resolve are
        // dropped. For example, "cntA / cntB" yields counters [cntA, cntB] and operators ["/"].
        if (category == "UDF")
        {
          string[] customVals = rw.Cells[2].Value.ToString().Trim().Split();
          if (customVals.Length > 0)
          {
            for (int i = 0; i < customVals.Length; ++i)
            {
              string val = customVals[i];
              switch (val)
              {
                // supported ops
                case "+":
                case "-":
                case "*":
                case "/":
                case "%":
                case "(%)":
                case "(-%)":
                  customOps.Add(customVals[i]);
                  break;
                default:
                  {
                    // check user
                    if (family == "User")
                    {
                      cnt = myUserCounters.Counters[customVals[i]];
                      if (cnt != null)
                      {
                        customFormulas.Add(cnt);
                      }
                    }
                    // check system
                    else if (family == "System")
                    {
                      cnt = myCounters.Counters[customVals[i]];
                      if (cnt != null)
                      {
                        customFormulas.Add(cnt);
                      }
                    }
                    else if (family == "Sql")
                    {
                      cnt = mySqlCounters.Counters[customVals[i]];
                      if (cnt != null)
                      {
                        customFormulas.Add(cnt);
                      }
                    }
                  }
                  break;
              }
              // cnt is cleared after each token, so a UDF row always ends with cnt null and takes
              // the custom-entry branch further down.
              cnt = null;
            }
          }            
        }
        else if (family == "User")
        {
          // The label is rewritten with the task id whose counters were just read. In SYSTEM mode
          // that is still the selected snapshot user.
          rw.Cells[1].Value = "User ( " + subsUser + " )";
          cnt = myUserCounters.Counters[counter];
        }
        else if (family == "System")
        {
          cnt = myCounters.Counters[counter];
        }
        else if (family == "Sql")
        {
          cnt = mySqlCounters.Counters[counter];
        }

        if (cnt != null)
        {
          // RESETTABLE counters show the accumulated value and leave the per-second cell
          // unchanged.
          if (category == "RESETTABLE")
          {
            rw.Cells[5].Value = cnt.AccumulatedFormattedValue;
          }
          else
          {
            rw.Cells[5].Value = cnt.FormattedValue;
            rw.Cells[6].Value = cnt.FormattedValuePerSecond;
          }
          // Only rows backed by a single counter are written, so UDF rows never reach the file.
          // Fields are separated by ";" with none before the first. With both favSaveCurrent and
          // favSavexSec set, two counters produce "v1;ps1;v2;ps2".
          if (recordFavorites == true)
          {
            // record favorite
            if (firstRow == true)
            {
              firstRow = false;
            }
            else
            {
              favWriter.Write(";");
            }

            if (favSaveCurrent == true)
            {
              if (favSaveAsNumber == true)
              {
                // Time-formatted counters are written as raw numbers when favSaveAsNumber is set;
                // every other counter is written formatted.
                if ((cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_HH_MM_SS)
                    ||
                    (cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_DAYS_HH_MM_SS)
                    ||
                    (cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_TIME)

                    ||
                    (cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_HH_MM_SS_MILLIS))
                {
                  favWriter.Write(cnt.Value);
                }
                else
                {
                  favWriter.Write(cnt.FormattedValue);
                }
              }
              else
              {
                favWriter.Write(cnt.FormattedValue);
              }
            }

            if ((favSaveCurrent == true) && (favSavexSec == true))
              favWriter.Write(";");

            if (favSavexSec == true)
            {
              if (favSaveAsNumber == true)
              {
                if ((cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_HH_MM_SS)
                    ||
                    (cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_DAYS_HH_MM_SS)
                    ||
                    (cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_TIME)

                    ||
                    (cnt.DisplayFormat == ServerCounters.FORMAT.COUNTER_FORMAT_HH_MM_SS_MILLIS))
                {
                  favWriter.Write(cnt.ValuePerSecond);
                }
                else
                {
                  favWriter.Write(cnt.FormattedValuePerSecond);
                }
              }
              else
              {
                favWriter.Write(cnt.FormattedValuePerSecond);
              }
            }
          }
        }
        else
        {
          // Handle Custom Entry
          if (customFormulas.Count == 2)
          {
            double first = customFormulas[0].Value;
            double second = customFormulas[1].Value;
            // result holds the result of the current values, and resultPS
            // holds the result of the per-second values.
            double result = 0;

            double firstPS = customFormulas[0].ValuePerSecond;
            double secondPS = customFormulas[1].ValuePerSecond;
            double resultPS = 0;

            string extraChar = "";
            string extraFormat = "N0";

            if (customOps.Count == 1)
            {
              switch (customOps[0])
              {
                case "+":
                  result = first + second;
                  resultPS = firstPS + secondPS;
                  break;
                case "-":
                  result = first - second;
                  resultPS = firstPS - secondPS;
                  break;
                case "*":
                  result = first * second;
                  resultPS = firstPS * secondPS;
                  break;
                case "/":
                  if (second > 0.0)
                  {
                    result = first / second;
                  }
                  if (secondPS > 0.0)
                  {
                    resultPS = firstPS / secondPS;
                  }
                  extraFormat = "N2";
                  break;
                case "%":
                  if (second > 0.0)
                  {
                    result = first % second;
                  }
                  if (secondPS > 0.0)
                  {
                    resultPS = firstPS % secondPS;
                  }
                  break;
                case "(%)":
                  // For example, cntA = 50 and cntB = 200 give 50 / 200 * 100 = "25.00%". No
                  // per-second result is computed for this operator.
                  extraChar = "%";
                  if (second > 0.0)
                  {
                    result = (first / second) * 100;
                  }
                  extraFormat = "N2";
                  rw.Cells[2].ToolTipText = customFormulas[0].Name + " / " + customFormulas[1].Name + " * 100";
                  break;
                case "(-%)":
                  extraChar = "%";
                  // With the same values, (200 - 50) / 200 * 100 gives "75.00%". A second value of
                  // zero or less leaves the plain difference as the result.
                  result = second - first;
                  if (second > 0.0)
                  {
                    result = (result / second) * 100;
                  }
                  extraFormat = "N2";
                  rw.Cells[2].ToolTipText = "(" + customFormulas[1].Name + " - " + customFormulas[0].Name + ") / " + customFormulas[1].Name + " * 100";
                  break;
              }
              rw.Cells[5].Value = result.ToString(extraFormat) + extraChar;
              // The per-second cell is written only when at least one counter has a valid
              // per-second value and the result is not a percentage.
              if ((customFormulas[0].IsPerSecondValid) || (customFormulas[1].IsPerSecondValid))
              {
                if (extraChar.Length == 0)
                  rw.Cells[6].Value = resultPS.ToString(extraFormat);
              }
            }
          }
        }
      }

      // Each refresh writes one line, and flushing after each line pushes the record to the
      // underlying stream.
      if (recordFavorites == true)
      {
        favWriter.WriteLine();
        favWriter.Flush();
      }

      DateTime startTime = DateTime.Now;
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();
    }

    /// <summary>
    /// Builds one row per function counter, numbered from 0 unlike the other grids. It fills
    /// placeholder "0.0" values and the total elapsed time with six decimals, and leaves column 5
    /// unset. Every row is hidden once all rows have been added.
    /// </summary>
    private void SetupFunctions()
    {
      FunctionsGrid.Rows.Clear();

      int i = 0;
      foreach (Counter cnt in myFunctions.Counters)
      {
        string[] row = new string[ConnUsrsGrid.ColumnCount];

        row[0] = i.ToString();
        row[1] = cnt.Name;
        row[2] = "0.0";
        row[3] = "0.0";
        row[4] = cnt.FunctionTotalElapsedTime.ToString("N6") ;

        row[6] = "0.0";

        FunctionsGrid.Rows.Add(row);
        i++;
      }

      foreach (DataGridViewRow rw in FunctionsGrid.Rows)
      {
        rw.Visible = false;
      }

      DateTime startTime = DateTime.Now;
      readyToolStripStatusLabel.Text = "Ready";
      timeToolStripStatusLabel.Text = "Last Update Time : " + startTime.ToString();
    }
  }
}
