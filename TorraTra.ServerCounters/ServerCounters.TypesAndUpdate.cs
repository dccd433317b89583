using System;
using System.Collections;
using System.Text;
using TorraTra.ServerMonitor;  //native library marshaling
using System.Globalization;
using System.Runtime.CompilerServices;

namespace TorraTra.ServerCounters
{
/// <summary>
/// This module contains the server counters wrapper class.
/// It encapsulates both the server and client counters and provides several helper methods
/// to access them.
/// </summary>
    public partial class ServerCounters
    {
        /// <summary>
        /// contain all counters categories.
        /// </summary>
        public static System.Collections.ArrayList Categories = new System.Collections.ArrayList();

        /// <summary>
        /// contain all counters types (System Configuration , SNAPSHOT ROUTINES)
        /// </summary>
        public static System.Collections.ArrayList CountersTypes = new System.Collections.ArrayList();

        /// <summary>
        /// elapsed time of MononotonicMillisecond(0) for the server, it is set in the client when it's negative
        /// </summary>
        internal static long scthrtimbas = 0;

        /// <summary>
        /// Counter type's contents.
        /// </summary>
        public class CounterType
        {
            /// <summary>
            /// Identifies which snapshot or list the counters of this type are read from.
            /// </summary>
            public COUNTERS_TYPE ID;
            public string Description;
            public bool InPerfMon;

            public CounterType(COUNTERS_TYPE ID, string Description, bool InPerfMon)
            {
                this.ID = ID;
                this.Description = Description;
                this.InPerfMon = InPerfMon;
            }
        }

        /// <summary>
        /// Counter category's contents.
        /// </summary>
        public class Category
        {
            public COUNTER_CATEGORY ID;
            public string Description;
            public bool InPerfMon;

            public Category(COUNTER_CATEGORY ID, string Description, bool InPerfMon)
            {
                this.ID = ID;
                this.Description = Description;
                this.InPerfMon = InPerfMon;
            }
        }

        /// <summary>
        /// Counters Type
        /// </summary>
        public enum COUNTERS_TYPE
        {
            SYSTEM_CONFIG,
            SYSTEM_SNAPSHOT,
            USER_SNAPSHOT,
            FILE_SNAPSHOT,
            CONN_USERS,
            IO_PERF,
            FUNCTIONS,
            SQLS_SNAPSHOT,
            SYSTEM = SYSTEM_SNAPSHOT, COUNTERS_SYSTEM = SYSTEM_SNAPSHOT, InSystemSnap = SYSTEM_SNAPSHOT,
            USER = USER_SNAPSHOT, COUNTERS_USER = USER_SNAPSHOT, InUserSnap = USER_SNAPSHOT,
            USERS = CONN_USERS,
            FILE = FILE_SNAPSHOT,
            SQL = SQLS_SNAPSHOT, COUNTERS_SQL = SQLS_SNAPSHOT, InSqlSnap = SQLS_SNAPSHOT,
        };

        /// <summary>
        /// categories enumeration, it is use as filter.
        /// </summary>
        public enum COUNTER_CATEGORY{
            NONE,
            RW,
            LOCKS,
            MISC,
            LOGS,
            DATIDX,
            TRANS,
            NO_TRANS,
            SYNC,
            ISAM,
            MEMORY,
            INTERNAL,
            SQLS,
            DYN_SYS_RES ,
            SRV_IMPL,
            COMP_TIME ,
            APP,
            CONFIG,
            FEATURE,
            STATS,
            VERSION,
            BROADCAST,
            CACHE,
            CONNECTIONS,
            FILE_OPERATIONS,
            SIZE_OF_CATEGORIES_ENUM,
            COUNTER_CATEGORY_NONE = NONE
        } ;

        /// <summary>
        /// FORMAT it is used to assign a value and control the output of the counter.
        /// </summary>
        public enum FORMAT {
            /// <summary>
            /// to put a string as value directly.
            /// </summary>
            CHAR,
		    INTDEC,                         //printf("%d", 12345)
		    INTHEX,                         //printf("%#x", 12345)
		    INTHEX_NO_PREFIX,               //printf("%x", 12345)
		    DATE,
		    ELAP_TIME_DAY,
		    ELAP_TIME_SEC ,
		    ELAP_TIME_MSEC ,
		    VERSION_ID, 
		    PORT_ID, 
		    IP_ADDRESS, 
		    IP6_ADDRESS, 
		    VERSIONID_BASE,
		    VERSION_ID2, 
            YES_NO,
            COUNTER_FORMAT_DAYS_HH_MM_SS = ELAP_TIME_DAY,
            COUNTER_FORMAT_HH_MM_SS_MILLIS = ELAP_TIME_SEC,
            COUNTER_FORMAT_HH_MM_SS = ELAP_TIME_SEC,
            COUNTER_FORMAT_TIME = ELAP_TIME_MSEC,
            Time = ELAP_TIME_SEC,
            Real = INTDEC
        }

        /// <summary>
        /// this enumeration it is used to manage the index of server counter.
        /// </summary>
        public enum SYSCFG_IDX
        {
	        cfgFILES , 
	        cfgUSERS ,
	        cfgIDX_MEMORY ,
	        cfgDAT_MEMORY ,
	        cfgTOT_MEMORY ,
	        cfgUSR_MEMORY ,
	        cfgPREIMAGE_FILE ,
	        cfgPAGE_SIZE ,
	        cfgCOMMIT_DELAY_USEC ,
	        cfgLOG_SPACE ,
	        cfgLOG_EVEN ,
	        cfgLOG_ODD ,
	        cfgSTART_EVEN ,
	        cfgSTART_ODD ,
	        cfgSERVER_DIRECTORY ,
	        cfgLOCAL_DIRECTORY ,
	        cfgSERVER_NAME ,
	        cfgDUMP ,
	        cfgSQL_DATABASE ,
	        cfgKEEP_LOGS ,
	        cfgCOMM_PROTOCOL ,
	        cfgMPAGE_CACHE ,
	        cfgLIST_MEMORY ,
	        cfgSORT_MEMORY ,
	        cfgBUFR_MEMORY ,
	        cfgPREIMAGE_HASH ,
	        cfgLOCK_HASH ,
	        cfgUSR_MEM_RULE ,
	        cfgGUEST_MEMORY ,
	        cfgQUERY_MEMORY ,
	        cfgTRAN_TIMEOUT ,
	        cfgMAX_DAT_KEY ,
	        cfgBUFFER_RUNLENGTH ,
	        cfgSEMAPHORE_BLK ,
	        cfgSESSION_TIMEOUT ,
	        cfgTASKER_SLEEP ,
	        cfgFILE_HANDLES ,
	        cfgMEMORY_MONITOR ,
	        cfgTASKER_PC ,
	        cfgTASKER_SP ,
	        cfgTASKER_NP ,
	        cfgNODE_DELAY ,
	        cfgDEADLOCK_MONITOR ,
	        cfgNODEQ_MONITOR ,
	        cfgCOMMIT_DELAY ,
	        cfgCHECKPOINT_MONITOR ,
	        cfgNODEQ_SEARCH ,
	        cfgMAX_KEY_SEG ,
	        cfgFUNCTION_MONITOR ,
	        cfgTASKER_LOOP ,
	        cfgREQUEST_DELAY ,
	        cfgREQUEST_DELTA ,
	        cfg9074_MONITOR ,
	        cfg9477_MONITOR ,
	        cfgSKIP_MISSING_FILES ,
	        cfgTMPNAME_PATH ,
	        cfgLOG_EVEN_MIRROR ,
	        cfgLOG_ODD_MIRROR ,
	        cfgSTART_EVEN_MIRROR ,
	        cfgSTART_ODD_MIRROR ,
	        cfgADMIN_MIRROR ,
	        cfgSKIP_MISSING_MIRRORS ,
	        cfgCOMMENTS ,
	        cfgMIRRORS ,
	        cfg749X_MONITOR ,
	        cfgCOMPATIBILITY ,
	        cfgDIAGNOSTICS ,
	        cfgCONTEXT_HASH ,
	        cfgGUEST_LOGON ,
	        cfgTRANSACTION_FLUSH ,
	        cfgCHECKPOINT_FLUSH ,
	        cfgLOCK_MONITOR ,
	        cfgMEMORY_TRACK ,
	        cfgSUPPRESS_LOG_FLUSH ,
	        cfgPREIMAGE_DUMP ,
	        cfgRECOVER_MEMLOG ,
	        cfgRECOVER_DETAILS ,
	        cfgCHECKPOINT_INTERVAL ,
	        cfgRECOVER_SKIPCLEAN ,
	        cfgSIGNAL_READY ,
            cfgSIGNAL_MIRROR_EVENT ,
	        cfgCHECKPOINT_IDLE ,
	        cfgSIGNAL_DOWN ,
	        cfgFORCE_LOGIDX ,
	        cfgCHECKPOINT_PREVIOUS ,
	        cfgTRAN_HIGH_MARK ,
	        cfgCTSTATUS_MASK ,
	        cfgCTSTATUS_SIZE ,
	        cfgMONITOR_MASK ,
	        cfgRECOVER_FILES ,
	        cfgSYNC_DELAY ,
	        cfgDIAGNOSTIC_INT ,
	        cfgDIAGNOSTIC_STR ,
	        cfgMAX_VIRTUAL_FILES ,
	        cfgFIXED_LOG_SIZE ,
	        cfgLANGUAGE ,
	        cfgMAX_FILES_PER_USER ,
	        cfgLOG_ENCRYPT ,
	        cfgCONSOLE ,
	        cfgSKIP_MISSING_LOG_MIRRORS ,
	        cfgCONNECTIONS ,
	        cfgNULL_STRING ,
	        cfgLOGON_FAIL_LIMIT ,
	        cfgLOGON_FAIL_TIME ,
	        cfgADMIN_ENCRYPT ,
	        cfgDISK_FULL_LIMIT ,
	        cfgDISK_FULL_VOLUME ,
	        cfgSESSCHG_ENABLE ,
	        cfgADMIN_WORD ,
	        cfgADMIN_KEY ,
	        cfgSYSLOG ,
	        cfgLOGON_MUST_TIME ,
	        cfgBROADCAST_PORT ,
	        cfgBROADCAST_DATA ,
	        cfgBROADCAST_INTERVAL ,
	        cfgLMT_MEMORY ,
	        cfgMIRROR_DIRECTORY ,
	        cfgCTSRVR_CFG ,
	        cfgCACHE_LINE ,
	        cfgSYSVIEW_WHAT ,
	        cfgSYSVIEW_WHEN ,
	        cfgDEAD_CLIENT_INTERVAL ,
	        cfgSERVER_SDK ,
	        cfgSTARTUP_BLOCK_LOGONS ,
	        cfgPROCESS_PRIORITY,
	        cfgSQL_PORT ,
	        cfgLAST ,
            /// <summary>
            /// Values from here on are fixed so each group sits at the server's own config array
            /// index; entries before each fixed value must not shift it.
            /// </summary>
            cfgDISKIO_MODEL=128 ,
	        cfgTRANPROC  ,
	        cfgRESOURCE ,
	        cfgCTBATCH ,
	        cfgCTSUPER ,
	        cfgFUTURE1 ,
	        cfgVARLDATA ,
	        cfgVARLKEYS ,
	        cfgPARMFILE ,
	        cfgRTREE ,
	        cfgCTS_ISAM,
	        cfgBOUND ,
	        cfgNOGLOBALS ,
	        cfgPROTOTYPE ,
	        cfgPASCALst ,
	        cfgPASCAL24 ,
	        cfgWORD_ORDER ,
	        cfgFUTURE2 ,
	        cfgUNIFRMAT ,
	        cfgLOCLIB ,
	        cfgANSI ,
	        cfgFILE_SPECS ,
	        cfgPATH_SEPARATOR ,
	        cfgLOGIDX ,
	        cfgHISTORY ,
	        cfgCONDIDX ,
	        cfgSRV_MODEL ,
            cfgTRANPROCapp = 161,
	        cfgRESOURCEapp ,
	        cfgCTBATCHapp ,
	        cfgCTSUPERapp ,
	        cfgFUTURE1app ,
	        cfgVARLDATAapp ,
	        cfgVARLKEYSapp ,
	        cfgPARMFILEapp ,
	        cfgRTREEapp ,
	        cfgCTS_ISAMapp ,
	        cfgTHREADapp ,
	        cfgINIT_CTREEapp ,
	        cfgPROTOTYPEapp ,
	        cfgPASCALstapp ,
	        cfgPASCAL24app ,
	        cfgWORD_ORDERapp ,
	        cfgFUTURE2app ,
	        cfgANSIapp ,
	        cfgPATH_SEPARATORapp ,
	        cfgLOGIDXapp ,
	        cfgHISTORYapp ,
	        cfgCONDIDXapp ,
	        cfgSERIALNBR ,
	        cfgVERSIONID ,
	        cfgPORTID ,
	        cfgMAX_CONNECT ,
	        cfgVERSIONID2 ,
	        cfgVERSIONID_BASE ,
            cfgMEMORY_USAGE = 192,
            cfgMEMORY_HIGH ,
	        cfgNET_ALLOCS ,
	        cfgDNODE_QLENGTH ,
	        cfgCHKPNT_QLENGTH ,
	        cfgSYSMON_QLENGTH ,
	        cfgMONAL1_QLENGTH ,
	        cfgMONAL2_QLENGTH ,
	        cfgLOGONS ,
	        cfgNET_LOCKS ,
	        cfgPHYSICAL_FILES ,
	        cfgOPEN_FILES ,
	        cfgOPEN_FCBS ,
	        cfgUSER_FILES ,
	        cfgUSER_MEMORY ,
	        cfgLOG_RECORD_LIMIT ,
	        cfgFEACHK ,
	        cfgMAX_LOGONS ,
	        cfgMAX_NET_LOCKS ,
	        cfgMAX_PHYSICAL_FILES ,
	        cfgMAX_OPEN_FILES ,
	        cfgMAX_OPEN_FCBS ,
	        cfgFLEX_FCBS ,
	        cfgSYSLOG_QLENGTH ,
	        cfgRSPACE_QLENGTH ,
	        cfgCACHE_PAGES ,
	        cfgCACHE_PAGES_INUSE ,
	        cfgCACHE_PAGES_MXUSE ,
	        cfgCACHE_PAGES_DED ,
	        cfgCACHE_PAGES_DEDINUSE ,
	        cfgCACHE_PAGES_DEDMXUSE ,
	        cfgBUFFER_PAGES ,
        	cfgBUFFER_PAGES_INUSE ,
	        cfgBUFFER_PAGES_MXUSE ,
	        cfgMAX_CLIENT_NODES ,
	        cfgMAX_CONN_PER_NODE ,
            cfgLOCAL_CONN_ONLY ,
	        cfgPROCESS_ID ,
	        cfgCOUNTED_LOGONS ,
	        cfgCFGCHK ,
	        cfgCACHE_STAT_ARRAY_SIZE ,
	        cfgDATA_LRU_LISTS ,
	        cfgINDEX_LRU_LISTS ,
	        cfgMEMORY_HASH ,
	        cfgCACHE_PAGES_SCN ,
	        cfgCACHE_PAGES_SCNINUSE ,
	        cfgCACHE_PAGES_SCNMXUSE,
	        cfgFEACHK2
        };


        /// <summary>
        /// USER_INFO it is User information counter.
        /// </summary>
        /// <remarks>
        /// <para>
        /// USER_INFO provides display information about the users of the system. Values
        /// that can be displayed are the date and time users logged onto the system.
        /// Another value is the last date and time they requested a data file update.
        /// They are also able to display a list of the files they are connected to and
        /// their access mode.
        /// <para>USER_INFO returns a structure of type struct musrprf fields.
        /// For strings, a hyphen (-) is returned when the respective field is blank.
        /// </para>
        /// </para>
        /// </remarks>
        /// <example>
        /// <para>USER_INFO usrList[NUM_USR_INFO];
        /// usrList = USER_INFO(1);
        /// </para>
        /// </example>
        public struct USER_INFO
        {
            /// <summary>
            /// taskId
            /// </summary>
            /// <remarks>
            /// Task ID.
            /// </remarks>
            public int TaskId;

            /// <summary>
            /// ActiveRequestIndicator
            /// </summary>
            /// <remarks>
            /// Active request indicator.
            /// </remarks>
            public int ActiveRequestIndicator;

            /// <summary>
            /// Name
            /// </summary>
            /// <remarks>
            /// User name.
            /// </remarks>
            public string Name;

            /// <summary>
            /// CommInfo
            /// </summary>
            /// <remarks>
            /// Communication Information.
            /// </remarks>
            public string CommInfo;

            /// <summary>
            /// LastFunctionName
            /// </summary>
            /// <remarks>
            /// Name (or number if name unknown) of last request.
            /// </remarks>
            public string LastFunctionName;

            /// <summary>
            /// UserMemory
            /// </summary>
            /// <remarks>
            /// Memory allocated by user.
            /// </remarks>
            public int UserMemory;

            /// <summary>
            /// LogonTime
            /// </summary>
            /// <remarks>
            /// Logon time.
            /// </remarks>
            public DateTime LogonTime;

            /// <summary>
            /// CurrentTime
            /// </summary>
            /// <remarks>
            /// Current time.
            /// </remarks>
            public DateTime CurrentTime;

            /// <summary>
            /// TimeOfLastRequest
            /// </summary>
            /// <remarks>
            /// Time of last request received.
            /// </remarks>
            public DateTime TimeOfLastRequest;

            /// <summary>
            /// TimeOfLastTranBeg
            /// </summary>
            /// <remarks>
            /// Time of last transaction started.
            /// </remarks>
            public DateTime TimeOfLastTranBeg;

            /// <summary>
            /// NumberOfOpenFiles
            /// </summary>
            /// <remarks>
            /// Files open by user.
            /// </remarks>
            public int NumberOfOpenFiles;

            /// <summary>
            /// LastFunctionNumber
            /// </summary>
            /// <remarks>
            /// Last request number.
            /// </remarks>
            public int LastFunctionNumber;

            /// <summary>
            /// NodeIdInfo
            /// </summary>
            /// <remarks>
            /// Node id information.
            /// </remarks>
            public string  NodeIdInfo;
        }

        /// <summary>
        /// USER_INFOEX it is User information counter plus IpAddress.
        /// 
        /// </summary>
        public struct USER_INFOEX
        {
            /// <summary>
            /// taskId
            /// </summary>
            /// <remarks>
            /// Task ID.
            /// </remarks>
            public int TaskId;

            /// <summary>
            /// ActiveRequestIndicator
            /// </summary>
            /// <remarks>
            /// Active request indicator.
            /// </remarks>
            public int ActiveRequestIndicator;

            /// <summary>
            /// Name
            /// </summary>
            /// <remarks>
            /// User name.
            /// </remarks>
            public string Name;

            /// <summary>
            /// CommInfo
            /// </summary>
            /// <remarks>
            /// Communication Information.
            /// </remarks>
            public string CommInfo;

            /// <summary>
            /// LastFunctionName
            /// </summary>
            /// <remarks>
            /// Name (or number if name unknown) of last request.
            /// </remarks>
            public string LastFunctionName;

            /// <summary>
            /// UserMemory
            /// </summary>
            /// <remarks>
            /// Memory allocated by user.
            /// </remarks>
            public UInt64 UserMemory;

            /// <summary>
            /// LogonTime
            /// </summary>
            /// <remarks>
            /// Logon time.
            /// </remarks>
            public DateTime LogonTime;

            /// <summary>
            /// CurrentTime
            /// </summary>
            /// <remarks>
            /// Current time.
            /// </remarks>
            public DateTime CurrentTime;

            /// <summary>
            /// TimeOfLastRequest
            /// </summary>
            /// <remarks>
            /// Time of last request received.
            /// </remarks>
            public DateTime TimeOfLastRequest;

            /// <summary>
            /// TimeOfLastTranBeg
            /// </summary>
            /// <remarks>
            /// Time of last transaction started.
            /// </remarks>
            public DateTime TimeOfLastTranBeg;

            /// <summary>
            /// NumberOfOpenFiles
            /// </summary>
            /// <remarks>
            /// Files open by user.
            /// </remarks>
            public int NumberOfOpenFiles;

            /// <summary>
            /// LastFunctionNumber
            /// </summary>
            /// <remarks>
            /// Last request number.
            /// </remarks>
            public int LastFunctionNumber;

            /// <summary>
            /// NodeIdInfo
            /// </summary>
            /// <remarks>
            /// Node id information.
            /// </remarks>
            public string  NodeIdInfo;

            /// <summary>
            /// IpAddress
            /// </summary>
            /// <remarks>
            /// The node's IP address
            /// </remarks>
            public string IpAddress;
        };

        /// <summary>
        /// AUTOSCALE_MODE determines how the auto-scaling is performed.
        /// </summary>
        public enum AUTOSCALE_MODE
        {
		    /// <summary>
		    /// ADD and MULTIPLY differ from their RETURN_SCALED forms only in the numeric value
		    /// given, so the values must not be renumbered.
		    /// </summary>
		    OFF,
		    ADD = 1,
		    MULTIPLY = 3,
		    ADD_RETURN_SCALED = 2,
		    MULTIPLY_RETURN_SCALED = 4,
		    NO_SCALE = OFF
        };

        /// <summary>
        /// initialize all types of counters.
        /// </summary>
        /// <remarks>
        /// initialize all types of counters!!! to add another tye of counter do it here!!  
        /// </remarks>
        private void InitializeCountersTypes()
        {
            // Order here is display order and is independent of the enum values; only SQL, system
            // and user snapshots are published to the performance monitor.
            CountersTypes.Add(new CounterType(COUNTERS_TYPE.CONN_USERS,"Connected Users",false));
            CountersTypes.Add(new CounterType(COUNTERS_TYPE.FILE_SNAPSHOT, "File Snapshot", false));
            CountersTypes.Add(new CounterType(COUNTERS_TYPE.FUNCTIONS, "Function Stats", false));
            CountersTypes.Add(new CounterType(COUNTERS_TYPE.IO_PERF, "IO Performances", false));
            CountersTypes.Add(new CounterType(COUNTERS_TYPE.SQLS_SNAPSHOT, "Sql Snapshot", true));
            CountersTypes.Add(new CounterType(COUNTERS_TYPE.SYSTEM_CONFIG, "System Config", false));
            CountersTypes.Add(new CounterType(COUNTERS_TYPE.SYSTEM_SNAPSHOT, "System Snapshot", true));
            CountersTypes.Add(new CounterType(COUNTERS_TYPE.USER_SNAPSHOT, "User Snapshot", true));
        }

		/// <summary>
		/// GetUserInfoExt it is the user info counter plus the IpAddress value.
		/// </summary>
		/// <returns>
        /// the user information (extended) to wrap the MUSRPRF[] struct.
		/// <param name="version">
        /// the version number, this is a required parameter it should be less or equal the crosssing version, currently unused
		/// </param>
		/// <param name="nConn">the number of active connection.</param>
		/// </returns>
        public unsafe USER_INFOEX[] GetUserInfoExt(int version, int nConn) {
            USER_INFOEX[] users = null;
            nConn += 2;
            MUSRPRFEX[] profiles = new MUSRPRFEX[nConn];
            // The buffer is sized two entries past the caller's count so sessions that connect
            // between the count and this call still fit; nConn is passed by address and comes back
            // as the number of entries actually filled, which then bounds the copy loop.
            short result = ctmon.UserInfoExt(version, profiles, &nConn);
            // Dates come back as text in an English day and month layout, so parsing pins the
            // en-US culture; under another current culture the day and month names would not match
            // the format.
            IFormatProvider provider = new CultureInfo("en-US");
            // A non-zero return from the native call means failure, and the method then returns
            // null rather than an empty array, so callers must check for null.
            if (result == 0) {
                users = new USER_INFOEX[nConn];
                for (int i = 0; i < nConn; i++) {
                    users[i].TaskId = profiles[i].utaskid;
                    users[i].ActiveRequestIndicator = profiles[i].uactflg;
                    users[i].Name = profiles[i].uname;
                    users[i].CommInfo = profiles[i].ucominfo;
                    users[i].LastFunctionName = profiles[i].urqst;
                    users[i].UserMemory = profiles[i].umemsum8;
                    // One try block covers all four dates, so a FormatException on the first
                    // leaves it and every later date of that user at DateTime.MinValue, while the
                    // fields after the block are still filled.
                    try {
                        string s = ctmon.DateFromTicks(profiles[i].ulogtim).Trim();
                        users[i].LogonTime =  DateTime.ParseExact(s, "ddd MMM dd HH:mm:ss yyyy", provider);
                        s = ctmon.DateFromTicks(profiles[i].ucurtim).Trim();
                        users[i].CurrentTime = DateTime.ParseExact(s, "ddd MMM dd HH:mm:ss yyyy", provider);
                        s = ctmon.DateFromTicks(profiles[i].urqstim).Trim();
                        users[i].TimeOfLastRequest = DateTime.ParseExact(s, "ddd MMM dd HH:mm:ss yyyy", provider);
                        s = ctmon.DateFromTicks(profiles[i].utrntim).Trim();
                        users[i].TimeOfLastTranBeg = DateTime.ParseExact(s, "ddd MMM dd HH:mm:ss yyyy", provider);
                    } catch (FormatException) {;}
                    users[i].NumberOfOpenFiles = profiles[i].unbrfil;
                    users[i].LastFunctionNumber = profiles[i].urqstfn;
                    users[i].NodeIdInfo = profiles[i].unodnam;
                    StringBuilder csb = new StringBuilder(64);
                    uint ipv4 = profiles[i].sipaddr;
                    // The address is first formatted as IPv4 with family 2; the string is read
                    // before the IPv6 check so a non-zero IPv4 address is kept as is.
                    ctmon.Inet_ntop(2, &ipv4, csb);
                    users[i].IpAddress = csb.ToString();
                    // A zero IPv4 address means the session has no IPv4 address, so the IPv6
                    // words, which start at sip6addr0 and lie in order after it, are formatted
                    // instead and overwrite the earlier string.
                    if (ipv4 == 0) {
                        // The struct element is pinned so the native formatter gets a stable
                        // pointer into the managed array for the length of the call.
                        fixed (uint* pipv6 = &(profiles[i].sip6addr0)) {
                            ctmon.Inet_ntop(23, pipv6, csb); //AF_INET6 = 23
                        }
                        users[i].IpAddress = csb.ToString();
                    }
                }
            }
            return users;

		}
        /// <summary>
        /// GetUserTaskId return the taskId (sessions enabled for a particular user, multiple connections)
        /// </summary>
        /// <returns>
        /// the taskId of all users
		/// </returns>
        public string[] GetUsersTaskId() {
            ArrayList users = new ArrayList();
			//get the number of users
            short[] userlist = new short[8193];
            // Entry 0 of the list holds the count and the task ids follow from entry 1, so the
            // loop starts at 1 and also stops at 8192 in case the count is larger than the buffer.
            ctmon.ListUsers(userlist);
            //get the users and collect their task ids
            for (int i = 1; i <= userlist[0] && i < 8193; i++) {
				// musrprf is a enumerated struct representing the user information
                MUSRPRF user = ctmon.UserInfo(userlist[i]);
                // Only entries whose returned task id matches the requested one are kept, which
                // drops slots that no longer describe a live session.
                if (user.utaskid == userlist[i]) {
                    users.Add(user.utaskid.ToString());
				}
			}
            return (string[]) users.ToArray(typeof(string));
		}

        /// <summary>
        /// GetUserInfo return the user information for a particular session.
        /// </summary>
        /// <remarks>
        /// GetUserInfo provides display information about the specified user of the
        /// system. Values that can be displayed are the date and time user logged onto
        /// the system. Another value is the last date and time they requested a data
        /// file update. They are also able to display a list of the files they are
        /// connected to and their access mode.
        /// <para>GetUserInfo returns a structure of type struct musrprf fields. For
        /// strings, a hyphen (-) is returned when the respective field is blank.</para>
        /// </remarks>
        /// <example>
        /// USERINFO usrList; usrList = GetUserInfo("1");
        /// </example>
        /// <returns>
		/// USER_INFO struct.
		/// <param name="TaskId">Task ID.</param>
        /// <para>The value can be obtained by the <see cref="ServerCounters.ServerCounters.GetUsersTaskId"/> function.</para> </returns>
        public USER_INFO GetUserInfo(string TaskId) {
            // An id that is not a number or does not fit in a short leaves iTaskId at 0 and the
            // lookup still runs with that value instead of failing.
            short iTaskId = 0;
            try {
                iTaskId = Convert.ToInt16(TaskId);
            } catch { }
            MUSRPRF user = ctmon.UserInfo(iTaskId);
            USER_INFO userInfo = new USER_INFO();
            userInfo.TaskId = user.utaskid;
            userInfo.ActiveRequestIndicator = user.uactflg;
            // Any failure while copying or parsing leaves the remaining fields at their defaults;
            // TaskId and ActiveRequestIndicator are set before the block and are always filled.
            try {
                userInfo.Name = user.uname;
                userInfo.CommInfo = user.ucominfo;
                userInfo.LastFunctionName = user.urqst;
                userInfo.UserMemory = user.umemsum;
                IFormatProvider provider = new CultureInfo("en-US");
                string s = ctmon.DateFromTicks(user.ulogtim).Trim();
                userInfo.LogonTime = DateTime.ParseExact(s, "ddd MMM dd HH:mm:ss yyyy", provider);
                s = ctmon.DateFromTicks(user.ucurtim).Trim();
                userInfo.CurrentTime = DateTime.ParseExact(s, "ddd MMM dd HH:mm:ss yyyy", provider);
                s = ctmon.DateFromTicks(user.urqstim).Trim();
                userInfo.TimeOfLastRequest = DateTime.ParseExact(s, "ddd MMM dd HH:mm:ss yyyy", provider);
                s = ctmon.DateFromTicks(user.utrntim).Trim();
                userInfo.TimeOfLastTranBeg = DateTime.ParseExact(s, "ddd MMM dd HH:mm:ss yyyy", provider);
                userInfo.NumberOfOpenFiles = user.unbrfil;
                userInfo.LastFunctionNumber = user.urqstfn;
                userInfo.NodeIdInfo = user.unodnam;
            } catch { }
            return userInfo;
		}

        /// <summary>
        /// To clear all counters when required.
        /// </summary>
		/// <returns>void.
		/// <param></param>
        /// </returns>
        public void Clear() {
            foreach (Counter c in Counters) {
				c.Clear();
            }
		}

        /// <summary>
        /// To clear the function counters for the current session.
        /// </summary>
        /// <remarks>
        /// This will only clear the information if call timing for clients is active.
        /// </remarks>
		/// <returns>void.
		/// <param></param>
        /// </returns>
		public void ClearFunctionCounters() {
		    //
		    // Clear the current sessions timing information.
		    //
		    if (IsFunctionTimingActive)
		    {
		    	ctmon.ClearFunctionTiming();
		    }
		}

        /// <summary>
        /// To start function timing for the current session
        /// </summary>
		/// <returns></returns>
        public void StartFunctionTiming() {
            // Starting twice is a no-op, so the native start is only issued while timing is off.
            if (IsFunctionTimingActive) {
				return;
			}

            ctmon.StartFunctionTiming();
        }

        /// <summary>
        /// To stop function timing for the current session.
        /// </summary>
		/// <returns>void.
		/// <param></param>
        /// </returns>
        /// <remarks>
        /// Call timing for all current and future sessions is deactivated.
        /// </remarks>
        public void StopFunctionTiming() {
            //
            // Stop the timing only when it is active.
            //
            if (IsFunctionTimingActive) {
                ctmon.StopFunctionTiming();
            }
        }

        /// <summary>
        /// To log function timing statistics to the snapshot file.
        /// </summary>
		/// <returns>void.
		/// <param></param>
        /// </returns>
        /// <remarks>
        /// The server will log the statistics to the snapshot file instead of the system log.
        /// </remarks>
		public void LogToSnapshot() {
            ctmon.LogToSnapshot();
		}
        
        /// <summary>
        /// To clear the function counters for all sessions.
        /// </summary>
        /// <remarks>
        /// This will only clear the timing information if call timing for clients is not active.
        /// </remarks>
		/// <returns>void.
		/// <param></param>
        /// </returns>
		public void ClearFunctionTiming() {
		    //
		    // Now clear all the sessions timing information.
		    //
		    if (!IsFunctionTimingActive)
		    {
		    	ctmon.ClearFunctionTiming();
		    }
		}

        /// <summary>
        /// Update() Obtain the server counters and it returns them to the wrapper.
        /// </summary>
		/// <returns></returns>
        public void Update() {
            Update(null);
    }

        /// <summary>
        /// IsServerActive checks the keepalive to see if the server is still running.
        /// </summary>
        /// <returns>if it is active.</returns>
        public bool IsServerActive() {
            // Any non-zero keepalive result is treated as the server being down.
            if (ctmon.KeepAlive()!=0) return false;
            return true;
        }

        /// <summary>
        /// Update(int taskId) Obtain the server user's counters information for a particular session only.
        /// </summary>
		/// <param name="taskId">the user's session id.</param>
		/// <returns></returns>
        public unsafe void Update(string taskID) {
        //
		// determines the refresh interval (used by some counters)
		//
            DateTime now = DateTime.Now;
            // The refresh interval changes only when more than 900 ms have passed, so fast
            // repeated calls keep the previous interval and the rate counters are not divided by a
            // tiny span; for example calls 300 ms apart leave it unchanged, one 1500 ms later sets
            // it to 1500.
            TimeSpan ts = now - this.previousUpdateTime;
            int deltaTime = (int)ts.TotalMilliseconds;
            if (deltaTime > 900) {
                this.previousUpdateTime = now;
                this.refreshInterval = deltaTime;
            }
            //
          	// read the counters according to the counters Type
            //
          	switch(cType){
          		case COUNTERS_TYPE.SYSTEM_SNAPSHOT:
                    {
                        SystemSnapshotInfo sysSS = ctmon.SystemSnapShot();
                        // A flavor of 1 means the snapshot's numbers are in the other byte order,
                        // and every counter then reverses its bytes when it reads its value.
                        if(sysSS.sflvr == 1) highLow = true; else highLow = false;
                        if (highLow == true) scthrtimbas = ctmon.RevInt64(sysSS.scthrtimbas);
                        else scthrtimbas = sysSS.scthrtimbas;
                        // The time base is a divisor for elapsed times, so zero is replaced by 1
                        // to avoid dividing by zero.
                        if (scthrtimbas == 0) scthrtimbas = 1;
                        //
                        //       1. is necessary check the version of Client and Server
                        //       2. if Server version is < 21 then *file operations* doesn't execute //
                        //
                        foreach (Counter cntr in this.Counters) {
                            // When the client or server version is below 21 the snapshot carries
                            // no file operation fields, so those counters get -1 instead of
                            // reading past the data that is filled.
                            if (sysSS.client_ver < 21 || sysSS.server_ver < 21) {
                                if (cntr.Category == COUNTER_CATEGORY.FILE_OPERATIONS) {
                                    cntr.SetValue(-1, highLow, scthrtimbas, this.refreshInterval);
                                    continue;
                                }
                            }
                            // Counters read from the snapshot at their own offsets, counted from
                            // the client_ver field, so a counter's offset must be measured from
                            // that field and not from the struct start.
                            cntr.SetValue((byte*)(&sysSS.client_ver), highLow, scthrtimbas, this.refreshInterval);
                        }
                    }
                    break;
          		case COUNTERS_TYPE.SQLS_SNAPSHOT:
                    {
                        SQLS sqlsSS = ctmon.SqlCacheSnapShot();
                        if (sqlsSS.sflvr == 1) highLow = true; else highLow = false;
                        foreach (Counter cntr in this.Counters) {
                            // The SQL snapshot does not refresh the time base, so counters here
                            // use whatever value the last system, user, file or function update
                            // left.
                            cntr.SetValue((byte*)(&sqlsSS.client_ver), highLow, scthrtimbas, this.refreshInterval);
                        }
                    }
                    break;
         		case COUNTERS_TYPE.USER_SNAPSHOT:
                    {
                        GUMS usrSS;
                        // A null task id reads the snapshot summed over all users; a given id
                        // reads only that session.
                        if (taskID == null) usrSS = ctmon.UserSnapShot();
                        else usrSS = ctmon.UserSnapShotByTaskId(taskID);
                        if (usrSS.sflvr == 1) highLow = true; else highLow = false;
                        if (highLow == true) scthrtimbas = ctmon.RevInt64(usrSS.scthrtimbas);
                        else scthrtimbas = usrSS.scthrtimbas;
                        if (scthrtimbas == 0) scthrtimbas = 1;
                        foreach (Counter cntr in this.Counters) {
                            cntr.SetValue((byte*)(&usrSS), highLow, scthrtimbas, this.refreshInterval);
                        }
                    }
                    break;
         		case COUNTERS_TYPE.FILE_SNAPSHOT:
                    // A missing or non-numeric task id makes Convert.ToInt32 return 0 or throw;
                    // the catch then skips the update and the counters keep their previous values.
                    try {
                        GFMS fileSS = ctmon.FileSnapShot(Convert.ToInt32(taskID));
                        if (fileSS.sflvr == 1) highLow = true; else highLow = false;
                        if (highLow == true) scthrtimbas = ctmon.RevInt64(fileSS.scthrtimbas);
                        else scthrtimbas = fileSS.scthrtimbas;
                        if (scthrtimbas == 0) scthrtimbas = 1;
                        foreach (Counter cntr in this.Counters) {
                            cntr.SetValue((byte*)(&fileSS), highLow, scthrtimbas, this.refreshInterval);
                        }
                    }
                    catch { }
                    break;
         		case COUNTERS_TYPE.SYSTEM_CONFIG:
	                int [] sysCfg =  new int [ctmon.CFGLMT];
                    ctmon.SysCfg(sysCfg);
                    foreach (Counter cntr in this.Counters) {
                        // A non-zero bit mask picks out flag bits from a shared config word, so
                        // several counters can share one array index.
                        if (cntr.BitMask != 0L) cntr.m_Value = sysCfg[(int)cntr.ArrayIndex] & cntr.BitMask;
                        else cntr.m_Value = sysCfg[(int)cntr.ArrayIndex];
                    }
                    break;
         		case COUNTERS_TYPE.IO_PERF:
                    //IO PERFORMANCES
                    uint[] iop = new uint[ctmon.IXPLMT];
                    ctmon.IOPerformanceX(iop);
                    int i = 0;
                    // IO counters are matched to array entries by position, so the order of
                    // Counters must follow the native array order and there must not be more
                    // counters than entries.
                    foreach (Counter cntr in this.Counters) cntr.SetValue(iop[i++], highLow, scthrtimbas, this.refreshInterval);
                    break;
         		case COUNTERS_TYPE.FUNCTIONS:
                    //
                    // store the globals information in scthrtimbas and highLow
                    //
                    SystemSnapshotInfo globalSS = ctmon.SystemSnapShot(); //al llamar a fnstats hay que resetear scthrtimbas
                    // The function stats do not carry byte order or time base of their own, so
                    // they are read from a fresh system snapshot first.
                    if (globalSS.sflvr == 1) 
                        highLow = true; 
                    else 
                        highLow = false;
                    if (highLow == true) 
                        scthrtimbas = ctmon.RevInt64(globalSS.scthrtimbas);
                    else 
                        scthrtimbas = globalSS.scthrtimbas;
                    if (scthrtimbas == 0) 
                        scthrtimbas = 1;
                    //
                    // traversing the list of functions to obtain the count and time for every one
                    //
                   
                    //
                    // store the calls and the time in the following vars
                    //
                    int workstt_cnt;
                    int fncId;
                    // Entry 0 holds the number of function entries in its cnt field; the loop runs
                    // through that index, including 0.
                    WRKSTT[] workstt = ctmon.FunctionsSnapShot();
                    if (highLow == true)  
                        workstt_cnt = ctmon.RevInt32((int)workstt[0].cnt);
                    else 
                        workstt_cnt = (int) workstt[0].cnt;//workstt[0].cnt = the maximun count of function

                    //
                    // for every rule of the functions
                    //
                    for (int i2 = 0; i2 <= workstt_cnt; i2++) {
                        try{
                            if (highLow == true) 
                                fncId =  ctmon.RevInt32((int)workstt[i2].fnc);
                            else 
                                fncId = (int) workstt[i2].fnc;
                            //
                            // stop when the function is out of the range
                            // 
                            if (fncId < 256) {
                                if (fncId > Counters.Count) break;
                            } else if (fncId < 512 && fncId > Counters.Count) {
                                break;
                            }
                            //
                            // then calculate the number of calls and the time
                            //
                            if (highLow == true) 
                                Counters[fncId].SetValue((int)workstt[i2].cnt, highLow, scthrtimbas, refreshInterval);
                            else 
                                Counters[fncId].SetValue((int)workstt[i2].cnt, highLow, scthrtimbas, refreshInterval);
                            long time;
                            if (highLow == true) 
                                time = ctmon.RevInt64(workstt[i2].tim);
                            else 
                                time = workstt[i2].tim;
                            double elapsed = 0.0;
                            try{
                                // Raw time divided by the time base gives elapsed time; for
                                // example a raw 5000 with a base of 1000 stores 5.0.
                                elapsed = Convert.ToDouble(time) / scthrtimbas;
                            }catch{}
                            Counters[fncId].m_FunctionTotalElapsedTime = elapsed;
          		        }catch(Exception){}
                        // The loop also stops once its index reaches the counter count, so a large
                        // count from the server cannot run past the list.
                        if (i2 >= Counters.Count) break;
                    }
                    break;
          	}
        }
    }
}
