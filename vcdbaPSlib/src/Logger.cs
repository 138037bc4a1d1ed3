/*
 * Writes timestamped, level-filtered lines to numbered log files named base_N.log, in a directory
 * read from the registry, optionally echoing them to the console. Init reads the trace level and
 * history count from the registry, builds the directory (with a server subfolder when a server
 * name is given) and picks the highest existing index. Both write methods call Init lazily while
 * szFinalLogName is null, append the line, then switch to the next index and prune old files once
 * the file passes iLogSize. The message-id overload formats text from a message DLL and routes it
 * through the string overload.
 */
namespace vcdbaPSlib
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using Microsoft.Win32;
    using System.Runtime.InteropServices;

	public class Logger
	{
		/// <summary>
		/// Default of 10 MiB; the constructor keeps it unless given a positive size.
		/// </summary>
		public int		iLogSize = 10*1024*1024;
		/// <summary>
		/// Number of older indexes kept behind the newest one; Init overwrites it from the
		/// registry.
		/// </summary>
		public int      iMaxLogHistory = 1;
		public string	szLogNameBase=null;
		public string	szLogDirectoryName=null;
		public string	szServerName=null;
		/// <summary>
		/// Stays null until Init succeeds, and the write methods use null as the signal to call
		/// Init.
		/// </summary>
		public string	szFinalLogName=null;
		private bool	bCopyToConsole;
		/// <summary>
		/// Entries with a level above this are dropped; this is 0 until Init runs.
		/// </summary>
		public int iCurrentLogLevel;
		/// <summary>
		/// Printed in every line; stays 0 unless setProcessID is called.
		/// </summary>
		private int	iProcessID;

		/// <summary>
		/// Lower numbers are more important; the default trace level of 5 lets every level through.
		/// </summary>
		public enum e_loglevels
		{
			LOGLEVEL_MIN = 1,
			LOGLEVEL_MED = 2,
			LOGLEVEL_MAX = 3,
			LOGLEVEL_DEBUG =4,
			LOGLEVEL_DEBUG_MAX=5
		}

		public Logger(string szInitLogNameBase,
			string szInitServerName, bool bCopyToConsoleIn,
			int iInitLogSize)
		{
			// A zero or negative size falls back to 10 MiB.
			if (iInitLogSize <= 0)
			{
				iLogSize = 10*1024*1024;
			} else
			{
				iLogSize = iInitLogSize;
			}

			szLogNameBase = szInitLogNameBase;
			szServerName = szInitServerName;
			bCopyToConsole = bCopyToConsoleIn;
		}

		/// <summary>
		/// Get log path, find max log number
		/// </summary>
		public bool Init()
		{
			iCurrentLogLevel = getTraceLevel();
			iMaxLogHistory = getMaxHistory();

			if (szServerName == null)
				szLogDirectoryName = getLogDir();
			else
				szLogDirectoryName = getLogDir()+"\\"+szServerName;

			// Reuses the highest existing index, so writes keep appending to the newest file
			// rather than starting a new one; e.g. with app_3.log and app_7.log present, this
			// picks 7.
			int iLogIndex = getMaxLogIndex(szLogDirectoryName);
			// szFinalLogName stays null on failure, so the next write tries Init again.
			if (iLogIndex == -1)
				return false;

			szFinalLogName = szLogDirectoryName+"\\"+szLogNameBase+"_"+iLogIndex+".log";

			return true;
		}

		public void setProcessID ( int iPID )
		{
			iProcessID = iPID;
		}

		/// <summary>
		/// Creates the directory if it is missing, then returns the largest N among names that
		/// start with the base and continue "_N." up to the first dot. For base "app" and
		/// "app_12.log", the dot is at 6, giving Substring(4, 2) = "12". It returns -1 if the
		/// directory cannot be read.
		/// </summary>
		private int getMaxLogIndex(string sLogPath)
		{
			// Starting at 1 means an empty directory yields base_1.log.
			int iLogIndex=1;

			try
			{
				DirectoryInfo d = new DirectoryInfo(sLogPath);

				if (! d.Exists)
				{
					d.Create();
				}

				FileInfo[] fileList = d.GetFiles();
				for (int i = 0; i < fileList.Length; i++)
				{
					if (fileList[i].Name.StartsWith(szLogNameBase))
					{
						int iPos = fileList[i].Name.IndexOf('.');
						if (iPos >=0)
						{
							try
							{
								string sTmpIndex = fileList[i].Name.Substring(szLogNameBase.Length + 1, iPos-(szLogNameBase.Length+1));
								int iTmpResults = int.Parse(sTmpIndex);
								if (iTmpResults > iLogIndex)
								{
									iLogIndex = iTmpResults;
								}
							}
							catch(Exception)
							{}
						}
					}
				}
			}
			catch(Exception)
			{
				return -1;
			}
			return iLogIndex;
		}

		/// <summary>
		/// Log to the log file only.
		/// </summary>
		public bool WriteLogOnly( int logLevel, string logEntry )
		{
			// The filter runs before the lazy Init, so while iCurrentLogLevel is still 0, any
			// positive level returns here without writing.
			if (logLevel > iCurrentLogLevel)
				return true;

			if (szFinalLogName == null && !Init())
				return false;

			// An existing file is appended to with shared write access; a missing one is created
			// by the plain StreamWriter.
			if(File.Exists(szFinalLogName) )
			{
				// Shared: remote calls on other threads append to the same file at the same time.
				StreamWriter logFile = new StreamWriter(new FileStream(szFinalLogName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
				if (logFile !=null )
				{
					// Produces "MM/dd/yyyy  HH:mm:ss - pid : entry"; the Write variant prints the
					// same line without the dash.
					logFile.WriteLine(DateTime.Now.ToString("MM/dd/yyyy  HH:mm:ss") +
						" - {0} : {1}", iProcessID.ToString(), logEntry);
				}
				logFile.Close();
			}
			else
			{
				TextWriter logFile = new StreamWriter(szFinalLogName);
				if (logFile != null)
				{
					logFile.WriteLine(DateTime.Now.ToString("MM/dd/yyyy  HH:mm:ss") + 
						" - {0} : {1}", iProcessID.ToString(), logEntry);
				}
				logFile.Close();
			}

			// Check the size of the log file
			FileInfo fileInfo = new FileInfo(szFinalLogName);
			// The size check comes after the write, so the entry that crosses the limit stays in
			// the old file. E.g. if app_4.log passes iLogSize, the highest index 4 becomes 5, and
			// the next write creates app_5.log.
			if (fileInfo.Length > iLogSize)
			{
				// The next write moves on to the file after the highest index.
				int iLogIndex = getMaxLogIndex(szLogDirectoryName);
				if (iLogIndex == -1)
					return false;
				iLogIndex++;
				
				// Rebuilds the same directory layout that Init uses, adding the server subfolder
				// only when a server name was given.
				if (szServerName == null)
					szFinalLogName = getLogDir()+"\\"+szLogNameBase+"_"+iLogIndex+".log";
				else
					szFinalLogName = getLogDir()+"\\"+szServerName+"\\"+szLogNameBase+"_"+iLogIndex+".log";

				DeleteOldfiles(iLogIndex);
			}

			return true;
		}

		public bool Write ( int logLevel, uint msgId )
		{
			return Write ( logLevel, msgId, new string [0] );
		}


		/// <summary>
		/// The flags make FormatMessage allocate the buffer, read the message table of the loaded
		/// module, and treat args as an array of insert strings.
		/// </summary>
		public bool Write ( int logLevel, uint msgId, params string [] args )
		{
			const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
			const uint FORMAT_MESSAGE_FROM_HMODULE = 0x00000800;
			const uint FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000;

			bool	boolRetVal = true;
			String  fileString = "3parvcdbaEx_msg.dll";

			// The library is loaded and released on every call; if it cannot be loaded, nothing is
			// logged and false is returned.
			IntPtr	hModule = Win32.LoadLibrary ( fileString );
			if ( hModule.Equals(IntPtr.Zero) )
				return false;

			IntPtr  ptrMessage;
			uint uRetVal = Win32.FormatMessage ( FORMAT_MESSAGE_ALLOCATE_BUFFER 
				| FORMAT_MESSAGE_FROM_HMODULE | FORMAT_MESSAGE_ARGUMENT_ARRAY, hModule, msgId, 0, out ptrMessage, 0, args );

			if ( uRetVal != 0 )  //uRetVal is the number of characters returned and should be at least 1 (terminating 0)
			{
				string szMessageOut = Marshal.PtrToStringAuto ( ptrMessage );
				// Goes through the string overload, so the level filter, rotation and console echo
				// all apply.
				boolRetVal = Write ( logLevel, szMessageOut );
			}
			else
			{
				// When formatting fails, the Win32 error goes only to the console, and the log
				// gets the bare numeric id.
				int myWin32Error = Marshal.GetLastWin32Error();
				Console.WriteLine ( myWin32Error );
				Win32Exception myException = new Win32Exception ( myWin32Error );
				Console.WriteLine ( myException.Message );

				boolRetVal = Write ( logLevel, msgId.ToString() );
			}

			Marshal.FreeHGlobal ( ptrMessage );
			Win32.FreeLibrary ( hModule );

			return boolRetVal;
		}


		/// <summary>
		/// Same steps as WriteLogOnly, except there is no dash after the timestamp and the entry is
		/// echoed to the console when that is enabled.
		/// </summary>
		public bool Write ( int logLevel, string logEntry )
		{
			if (logLevel > iCurrentLogLevel)
				return true;

			if (szFinalLogName == null && !Init())
				return false;

			if(File.Exists(szFinalLogName) )
			{
				// Shared: remote calls on other threads append to the same file at the same time.
				StreamWriter logFile = new StreamWriter(new FileStream(szFinalLogName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
				if (logFile !=null )
				{
					logFile.WriteLine( DateTime.Now.ToString("MM/dd/yyyy  HH:mm:ss") +
						" {0} : {1}", iProcessID.ToString(), logEntry);
				}
				logFile.Close();
			}
			else
			{
				TextWriter logFile = new StreamWriter(szFinalLogName);
				if (logFile != null)
				{
					logFile.WriteLine(DateTime.Now.ToString("MM/dd/yyyy  HH:mm:ss") +
						" {0} : {1}", iProcessID.ToString(), logEntry);
				}
				logFile.Close();
			}

			if(bCopyToConsole)
			{
            // The console gets only the entry text, without the timestamp or process id.
            Console.WriteLine(logEntry);
			}

			// Check the size of the log file
			FileInfo fileInfo = new FileInfo(szFinalLogName);
			if (fileInfo.Length > iLogSize)
			{
				int iLogIndex = getMaxLogIndex(szLogDirectoryName);
				if (iLogIndex == -1)
					return false;
				iLogIndex++;
				
				if (szServerName == null)
					szFinalLogName = getLogDir()+"\\"+szLogNameBase+"_"+iLogIndex+".log";
				else
					szFinalLogName = getLogDir()+"\\"+szServerName+"\\"+szLogNameBase+"_"+iLogIndex+".log";

				DeleteOldfiles(iLogIndex);
			}
			return true;
		}

		//----------------------
		// Delete old logs
		//----------------------
		public void DeleteOldfiles(int iLogIndex)
		{
			// Files with an index below iLogIndex minus the history are deleted. E.g. index 9 with
			// history 5 deletes indexes 1 to 3 and keeps 4 to 8; an index at or below the history
			// deletes nothing.
			int iRemoveLogIndex = iLogIndex - iMaxLogHistory;

			if (iRemoveLogIndex <= 0)
				return;

			try
			{
				DirectoryInfo d =
					new DirectoryInfo(szLogDirectoryName);

				if (! d.Exists)
				{
					d.Create();
				}

				FileInfo[] fileList = d.GetFiles();
				for (int i = 0; i < fileList.Length; i++)
				{
					if (fileList[i].Name.StartsWith(szLogNameBase))
					{
						int iPos = fileList[i].Name.IndexOf('.');
						if (iPos >=0)
						{
							string sTmpIndex = fileList[i].Name.Substring(
								szLogNameBase.Length+1,
								iPos-(szLogNameBase.Length+1));
							// A name whose index part is no number is skipped.
							int iTmpResults;
							// Any error while listing or deleting is swallowed, and the write
							// still reports success.
							if (int.TryParse(sTmpIndex, out iTmpResults) && iTmpResults < iRemoveLogIndex)
							{
								File.Delete (fileList[i].FullName);
							}
						}
					}
				}
			}
			catch(Exception)
			{
			}
		}

		//----------------------
		// Functions to get log parameters from registry
		//----------------------
		private static string getLogDir()
		{
			String logDir = (string) Microsoft.Win32.Registry.GetValue(
				                       @"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange", 
				                       "InstallPath", 
				                       null);

			// "log" is appended without a separator, so InstallPath must end with a backslash; a
			// missing value yields the relative path "log".
			return logDir + @"log";
		}

		private static int getTraceLevel()
		{
			String strLogLevel = (string) Microsoft.Win32.Registry.GetValue(
				                      @"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange", 
				                      "TraceLevel", 
				                      null);

			if( string.IsNullOrEmpty( strLogLevel ) )
			{
				// The log level should be in the registry
				// but if it is not, default to 5.
				return 5;
			}

			// A value that is not numeric throws here, and the exception propagates out of Init to
			// the write call.
			return int.Parse( strLogLevel );
		}

		private static int getMaxHistory()
		{
			String strLogHistory = (string) Microsoft.Win32.Registry.GetValue(
				                       @"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange", 
				                       "TraceHistory", 
				                       null);

			if( string.IsNullOrEmpty( strLogHistory ) )
			{
				// The log history should be in the registry
				// but if it is not, default to 5.
				return 5;
			}

			// Parsed the same way as the trace level; a value that is not numeric throws out of
			// Init.
			return int.Parse( strLogHistory );
		}

		/// <summary>
		/// RmExch's names for some of its message ids (MsginclMessages.MessageIds), each with the
		/// value of the constant named in its comment.
		/// </summary>
		public class Messages
		{
			public const uint EXCH_EXCEPTION_OCCURRED = 0xC3011429;		// VCDBA_E_GEN_ERROR
			public const uint EXCH_CANNOT_FIND_LOCAL_EXO = 0xC301152B;	// VCDBA_E_CSHARP_VC_NOT_EXIST_ON_LOCAL
			public const uint EXCH_DEFAULT_PORT_USED = 0x43010CFD;		// RME_I_CUR_PORT
			public const uint EXCH_CANT_CONNECT_NBU_SERVER = 0xC3010C31;	// RME_E_UNREACHABLE_NETBACKUP_MASTER_SRV
			public const uint EXCH_MAX_POLICY_VC_CNT = 0xC3010C55;		// RME_E_INVALID_POLICY_VC_CNT
			public const uint EXCH_INVALID_PATH_FORMAT = 0xC3010C97;	// RME_E_NEED_FULLPATH
			public const uint EXCH_BKT_BELOW_MIN = 0xC3010C98;			// RME_E_INVALID_MIN_TIMEOUT_VALUE
			public const uint EXCH_BKT_ABOVE_MAX = 0xC3010C91;			// RME_E_INVALID_MAX_TIMEOUT_VALUE
			public const uint EXCH_NOT_INT_NUM = 0xC3010C92;			// RME_E_INVALID_TIME_VALUE
			public const uint EXCH_INTERVAL_BELOW_MIN = 0xC3010C8E;		// RME_E_INVALID_MIN_INTERVAL_VALUE
			public const uint EXCH_INTERVAL_ABOVE_MAX = 0xC3010C8B;		// RME_E_INVALID_MAX_INTERVAL_VALUE
			public const uint EXCH_INTERVAL_NOT_INT_NUM = 0xC3010BFC;	// RME_E_INTERVAL_TIME_VALUE
		}
	}
}
