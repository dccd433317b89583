/*
 * Gives each logon an instance of its own, registered under an id, and makes every file call
 * switch to that instance first, so several logons can be used from one thread. The constructor
 * records the instance that is current, registers and switches to the new id, then logs on. If the
 * logon fails, it undoes the registration and switches back before throwing. CtreeFile calls
 * Switch before each native call, so a session must not be closed while its files are still in
 * use. Close switches to the session, ends the logon, unregisters the id and restores the earlier
 * instance.
 */
using System;
using System.Collections.Generic;
using TorraTra.ServerMonitor;

namespace TorraTra.Isam
{
/// <summary>
/// A logon on an instance of its own. Its calls switch to that instance; Close switches back to
/// the instance that was current when the session was made.
/// </summary>
public class CtreeSession
	{
	private string id;
	private string previousId;

	public CtreeSession(string id, int bufs, int fils, int sect, int dbufs, int userprof, string user, string pwd, string server, int sslMode, string sslCert)
		{
		this.id = id;
		previousId = mCtree.CurrentCtree();
		int ret = mCtree.RegisterCtree(id);
		// TASKINIT is accepted, so an id that is registered already is reused instead of failing.
		if (ret != 0 && ret != (int)CtreeReturnValues.TASKINIT)
			Fail("Cannot register " + id, ret);
		mCtree.SwitchCtree(id);
		if (sslMode > 0)
			{
			// With sslMode above 0, the server name gets the suffix, so "srv" becomes
			// "srv^fssltcp", and the certificate is passed to ctmon before the logon.
			server = server + "^fssltcp";
			ctmon.SetCommProtocolOption(1, sslCert);
			}
		ret = mCtree.InitISAMXtd(bufs, fils, sect, dbufs, userprof, user, pwd, server);
		if (ret != 0)
			{
			// Undoing the registration and switching back before Fail throws leaves the thread on
			// the same instance it had before the constructor ran.
			mCtree.UnRegisterCtree(id);
			Restore();
			Fail("Logon failed", ret);
			}
		}

	internal static void Fail(string msg, int error)
		{
		// Always throws; for example msg "Logon failed" with error 133 gives "Logon failed, error
		// 133", and Error holds 133.
		CtreeException ex = new CtreeException(msg + ", error " + error);
		ex.Error = error;
		throw ex;
		}

	internal void Switch()
		{
		mCtree.SwitchCtree(id);
		}

	private void Restore()
		{
		// When no instance was current at construction, previousId is null and nothing is
		// switched.
		if (previousId != null)
			mCtree.SwitchCtree(previousId);
		}

	public CtreeFile AllocateCtreeFile(string name)
		{
		return new CtreeFile(this, name);
		}

	public void Close()
		{
		Switch();
		mCtree.CloseIsam();
		mCtree.UnRegisterCtree(id);
		Restore();
		}
	}

public class CtreeFile
	{
	private CtreeSession session;
	private string name;
	private short filno = -1;

	internal CtreeFile(CtreeSession session, string name)
		{
		this.session = session;
		this.name = name;
		}

	// 0, or the open error
	public int OpenFileWithResource(FILE_MODE mode)
		{
		// The switch is needed because mCtree calls act on whatever instance is current on the
		// thread.
		session.Switch();
		int ret = mCtree.OpenFileWithResource(-1, name, mode);
		// Returns the error code instead of throwing; filno stays -1 in that case.
		if (ret < 0)
			return mCtree.Isam_Err;
		filno = (short)ret;
		return 0;
		}

	public void CloseFileWithResource()
		{
		session.Switch();
		mCtree.CloseRFile(filno);
		filno = -1;
		}

	/// <summary>
	/// buffer.Length is passed as the capacity, and len receives the length the native call writes
	/// back, even when the call returns an error.
	/// </summary>
	public int FirstVRecord(byte[] buffer, ref int len)
		{
		session.Switch();
		return mCtree.FirstVRecord(filno, buffer, ref len);
		}

	public int NextVRecord(byte[] buffer, ref int len)
		{
		session.Switch();
		return mCtree.NextVRecord(filno, buffer, ref len);
		}

	public int ReReadVRecord(byte[] buffer, int len)
		{
		session.Switch();
		return mCtree.ReReadVRecord(filno, buffer, len);
		}

	public List<DATOBJ_STRUCT> GetDodaArray()
		{
		int error;
		session.Switch();
		List<DATOBJ_STRUCT> doda = mCtree.GetDodaArray(filno, out error);
		if (error != 0)
			CtreeSession.Fail("Cannot read the field definitions of " + name, error);
		return doda;
		}

	/// <summary>
	/// No switch is made here, because this only decodes bytes already in memory.
	/// </summary>
	public void FillDodaFormatted(List<DATOBJ_STRUCT> doda, byte[] buffer)
		{
		mCtree.FillDodaFormatted(doda, buffer);
		}

	public DATOBJ_STRUCT GetDoda(List<DATOBJ_STRUCT> doda, string field)
		{
		// Returns the first field whose name matches exactly, with case counting; if none matches,
		// it throws CtreeException.
		foreach (DATOBJ_STRUCT d in doda)
			if (d.fsymb == field)
				return d;
		throw new CtreeException("No field " + field + " in " + name);
		}
	}
}
