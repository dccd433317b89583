/*
 * Reads records of a file through the ISAM instance that is current on the calling thread,
 * exposing session, table and record objects that call mCtree. CTSession.Logon only checks that
 * the instance still answers; it does not log on. CTTable.Open opens the file and loads its field
 * definitions (DODA) into a list that stays owned by the table. CTRecord shares that table's file
 * number and field list: SeekRecord or SetRecordBuffer decode one record image into the list, and
 * the getters then read fields by position. Open must therefore succeed before any CTRecord call
 * on that table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using TorraTra.Isam;
using TorraTra.ServerMonitor;

namespace TorraTra.CtreeDb
{
public enum SESSION_TYPE
	{
	ctSSNISAM = 1
	}

public enum OPEN_MODE
	{
	NORMAL = 0
	}

public enum RECBUF_MODE
	{
	CURRENT = 0
	}

/// <summary>
/// Both methods pass their arguments straight to the native calls and return the native code
/// unchanged, without throwing.
/// </summary>
public static class ctdb
	{
	[DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ctThrdInit(int numthreads, int mode);
	[DllImport("TorraTraTool2.dll", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ctThrdAttach();

	public static int ThrdInit(int numThreads, int mode)
		{
		return ctThrdInit(numThreads, mode);
		}

	public static int ThrdAttach()
		{
		return ctThrdAttach();
		}
	}

/// <summary>
/// Keeps the native error code next to the message text, so callers can test the number instead of
/// parsing GetErrorMsg.
/// </summary>
public class CTException : Exception
	{
	private int errorCode;

	public CTException(int errorCode, string msg) : base(msg)
		{
		this.errorCode = errorCode;
		}

	public int GetErrorCode()
		{
		return errorCode;
		}

	public string GetErrorMsg()
		{
		return Message;
		}
	}

/// <summary>
/// An ISAM session works over the ISAM logon of the current instance.
/// </summary>
public class CTSession : IDisposable
	{
	private bool active;

	public CTSession(SESSION_TYPE type)
		{
		}

	public void Logon()
		{
		// Succeeds only when ctmon.KeepAlive returns 0; any other code is thrown, and active stays
		// as it was.
		int ret = ctmon.KeepAlive();
		if (ret != 0)
			throw new CTException(ret, "Not connected (error " + ret + ")");
		active = true;
		}

	public bool IsActive()
		{
		return active;
		}

	public void Logout()
		{
		active = false;
		}

	public void Dispose()
		{
		active = false;
		}
	}

public class CTTable : IDisposable
	{
	private CTSession session;
	private string path = "";
	/// <summary>
	/// -1 means no file is open, which is what IsActive tests; Close resets it to -1 even when the
	/// close call fails.
	/// </summary>
	internal short filno = -1;
	/// <summary>
	/// CTRecord writes decoded values into these same objects, so a second record over the same
	/// table overwrites the values the first one showed.
	/// </summary>
	internal List<DATOBJ_STRUCT> doda;

	public CTTable(CTSession session)
		{
		this.session = session;
		}

	public void SetPath(string path)
		{
		this.path = path;
		}

	public void Open(string name, OPEN_MODE mode)
		{
		// With no path set, name is used as given; otherwise, for example, path "data" and name
		// "a.dat" are joined with the platform's separator.
		string file = string.IsNullOrEmpty(path) ? name : Path.Combine(path, name);
		// The call is given -1 and returns the number of the file it opened; a negative result is
		// a failure whose code is read from Isam_Err.
		int ret = mCtree.OpenFileWithResource(-1, file, FILE_MODE.ctNORMOPEN);
		if (ret < 0)
			{
			int err = mCtree.Isam_Err;
			throw new CTException(err, "Cannot open " + file + " (error " + err + ")");
			}
		filno = (short)ret;
		int error;
		doda = mCtree.GetDodaArray(filno, out error);
		if (error != 0)
			{
			// Closes the file it just opened before throwing, so the table is not left open
			// without field definitions and filno returns to -1.
			Close();
			throw new CTException(error, "No field definitions in " + file + " (error " + error + ")");
			}
		}

	public bool IsActive()
		{
		return filno >= 0;
		}

	public int GetFieldCount()
		{
		return doda == null ? 0 : doda.Count;
		}

	public void Close()
		{
		// filno is reset before the result is checked, so a failed close still leaves the table
		// inactive.
		int ret = mCtree.CloseRFile(filno);
		filno = -1;
		if (ret != 0)
			throw new CTException(ret, "Close failed (error " + ret + ")");
		}

	public void Dispose()
		{
		doda = null;
		}
	}

public class CTRecord : IDisposable
	{
	private CTTable table;

	public CTRecord(CTTable table)
		{
		this.table = table;
		}

	public void SetRecordBuffer(byte[] buffer, RECBUF_MODE mode)
		{
		// The buffer must hold a record in this table's layout, with fields packed one after
		// another in DODA order.
		mCtree.FillDodaFormatted(table.doda, buffer);
		}

	public void SeekRecord(long recbyt)
		{
		byte[] record;
		// On success the array has exactly the record's length; on a nonzero code it throws, and
		// the fields keep the values of the previous fill.
		int ret = mCtree.ReadRecordAt(table.filno, recbyt, out record);
		if (ret != 0)
			throw new CTException(ret, "Cannot read the record at " + recbyt + " (error " + ret + ")");
		mCtree.FillDodaFormatted(table.doda, record);
		}

	public string GetFieldName(int index)
		{
		// index is a position in DODA order from 0 to GetFieldCount() - 1; any other value makes
		// the list indexer throw.
		return table.doda[index].fsymb;
		}

	public string GetFieldAsString(int index)
		{
		return table.doda[index].formattedValue;
		}

	public void Dispose()
		{
		table = null;
		}
	}
}
