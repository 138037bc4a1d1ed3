using System;
using System.Reflection;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using MsginclMessages;
using vcdbaPSlib;

namespace RMexch
{
	/// <summary>
	/// Thrown by CreateSnapshot when the production server cannot load its snapshotinfo.xml.
	/// </summary>
	class LoadFailure : Exception
	{
	}

	/// <summary>
	/// Names the code gives to message ids of MessageIds, each with that constant's value.
	/// </summary>
	class ExchangeEvent
	{
		public const uint unableToReadFSfile = MessageIds.RME_E_EXCH_TOOLS_ABSENT;
		public const uint unableToFindFSfile = MessageIds.RME_E_ESE_DLL_ABSENT;
		public const uint unableToReadESE = MessageIds.RME_E_EXCH_VERSION_ABSENT;
		public const uint eseMismatch = MessageIds.RME_E_EXCH_VERSION_MISMATCH;
		public const uint cannotConnectToProduction = MessageIds.RME_E_CONNECTION_FAILURE;
		public const uint connectedToProduction = MessageIds.RME_I_CONNECTTED;
		public const uint releaseLockSuccess = MessageIds.RME_I_NOTIFY_SUCCESS_TO_PRODUCTION_SRV;
		public const uint releaseLockFailure = MessageIds.RME_I_NOTIFY_FAILURE_TO_PRODUCTION_SRV;
		public const uint NOT_ON_NUBA_MA = MessageIds.VCDBA_E_CSHARP_NETBACKUP_NOT_FOUND;
		public const uint NOT_VALID_NUBA_MA = MessageIds.RME_E_NETBACK_UNREGISTERED;
		public const uint NOT_VALID_NUBA_POLICY_SCHED = MessageIds.RME_E_INVALID_POLICY_SCHEDULE;
		public const uint VALID_NUBA_POLICY_SCHED = MessageIds.RME_I_POLICY_SCHEDULE_CHECK_COMPLETE;
		public const uint NOT_VALID_NUBA_POLICY = MessageIds.RME_E_POLICY_ABSENT;
		public const uint NOT_REPLICATED = MessageIds.RME_I_REPLICATION_DISABLED;
		public const uint UNHEALTHY_COPY = MessageIds.RME_E_UNHEALTHY_COPY_STATUS;
		public const uint HEALTHY_COPY = MessageIds.RME_I_HEALTHY_COPY_STATUS;
		public const uint REMOTE_DRIVE_ENUM_FAILURE = MessageIds.VSS3PAR_ERROR_LUN_NOT_IDENTIFIED;
		public const uint BASIC_VOLUME_FAILURE = MessageIds.RME_E_NO_ZENTETRA_BASE_VOL_DRIVE;
		public const uint NOT_LOCAL_DRIVE = MessageIds.VSS3PAR_ERROR_LUN_NOT_SUPPORT;
		public const uint NO_CFG_FILE = MessageIds.RME_E_CONFIG_PATH_NOT_EXIST;
		public const uint INSERV_ACCESS = MessageIds.RME_E_CHK_LOCAL_CONFIG;
		public const uint INSERV_ACCESS_NOTAG = MessageIds.RME_E_CHK_LOCAL_AND_PEER_CONFIG;
		public const uint NO_CFG_PRIMARY = MessageIds.RME_I_PRIMARY_NOT_CONFIGURED;
		public const uint NO_CFG_SECONDARY = MessageIds.RME_I_SECONDARY_NOT_CONFIGURED;
		public const uint CLEAR_CONFIG = MessageIds.RME_I_PEER_CONFIG_CLEAR;
		public const uint PEER_IS_ALREADY_SET = MessageIds.RME_E_PEER_ALREADY_CONFIG;
		public const uint ERROR_SAVE_CFG = MessageIds.RME_E_PEER_CONFIG_FAILED;
		public const uint CONFIG_PEER = MessageIds.RME_S_PEER_CONFIG_COMPLETE;
		public const uint NO_VCDBA_XML = MessageIds.VCDBA_E_CHECK_ES_SG_TS;
		public const uint UNABLE_TO_CONVERT_INSERV = MessageIds.RME_E_INSERV_SERIAL_READ_FAIL;
	}

	/// <summary>
	/// The directory checks' names for message ids of MessageIds.
	/// </summary>
	class VC_Utility
	{
		public const uint VCDBA_E_CSHARP_EXCHSERV_VERIFY_ERROR = MessageIds.VCDBA_E_CSHARP_EXCHSRV_VERIFY_ERROR;
		public const uint VCDBA_E_CSHARP_SG_VERIFY_ERROR = MessageIds.VCDBA_E_CSHARP_SG_VERIFY_ERROR;
		public const uint VCDBA_E_CSHARP_ACCESSEXCH_ERROR = MessageIds.RME_E_LDAP_NOT_ACCESSIBLE;
	}

	internal partial class RMexch
	{
		const string cszMUTEX = @"ZENTETRARMExch";

		/// <summary>
		/// The registry of the -h host: this machine's own when szHost is this machine, else the
		/// host's remote registry; null, logged, when it cannot be reached.
		/// </summary>
		static RegistryKey OpenHostRegistry(string szHost)
		{
			bool bLocal = false;
			try
			{
				if ((IsLocalMachine(szHost, ref bLocal) == 0) && bLocal)
					return Registry.LocalMachine;
				return RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, szHost);
			}
			catch (Exception e)
			{
				Log.Write(1, MessageIds.RME_E_KEY_OPEN, szHost);
				Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
				return null;
			}
		}

		/// <summary>
		/// Shows the port that RMEService of szHost listens on (PortNo of cszPORTKEY), or, when
		/// nPort is not -1, sets it; the service takes a new port when it next starts.
		/// </summary>
		static int PortConfiguration(string szHost, int nPort)
		{
			RegistryKey rkHost = OpenHostRegistry(szHost);
			if (rkHost == null)
				return -1;
			try
			{
				if (nPort == -1)
				{
					RegistryKey rkPort = rkHost.OpenSubKey(cszPORTKEY);
					string szPort = (rkPort == null) ? null : (string)rkPort.GetValue("PortNo");
					// Without a value the service listens on 9933, as getPortnumber says.
					Log.Write(1, MessageIds.RME_I_PORT_CONFIGURED, szHost, szPort ?? "9933 (default)");
					return 0;
				}
				rkHost.CreateSubKey(cszPORTKEY).SetValue("PortNo", nPort.ToString());
			}
			catch (Exception e)
			{
				Log.Write(1, MessageIds.VCDBA_E_CSHARP_COMMU_PORT_UPDATE_ERROR, szHost);
				Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
				return -1;
			}
			Log.Write(1, MessageIds.RME_I_UPDATED_REMOTE_PORT, szHost, nPort.ToString());
			Log.Write(1, MessageIds.RME_I_RESTART_RM_SVC, szHost);
			return 0;
		}

		/// <summary>
		/// Shows the create timeout in minutes on szHost (Timeout of cszTIMEOUTKEY), or, when
		/// nTimeout is not -1, sets it.
		/// </summary>
		static int CreateTimeoutConfig(string szHost, int nTimeout)
		{
			RegistryKey rkHost = OpenHostRegistry(szHost);
			if (rkHost == null)
				return -1;
			try
			{
				if (nTimeout == -1)
				{
					RegistryKey rkTimeout = rkHost.OpenSubKey(cszTIMEOUTKEY);
					string szTimeout = (rkTimeout == null) ? null : (string)rkTimeout.GetValue("Timeout");
					if (szTimeout == null)
					{
						Log.Write(1, MessageIds.RME_E_KEY_NOT_FOUND, cszTIMEOUTKEY, szHost);
						return -1;
					}
					Log.Write(1, "The create timeout on " + szHost + " is " + szTimeout + " minutes.");
					return 0;
				}
				rkHost.CreateSubKey(cszTIMEOUTKEY).SetValue("Timeout", nTimeout.ToString());
			}
			catch (Exception e)
			{
				Log.Write(1, MessageIds.RME_E_KEY_OPEN, szHost);
				Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
				return -1;
			}
			Log.Write(1, "The create timeout on " + szHost + " is now " + nTimeout + " minutes.");
			return 0;
		}

		/// <summary>
		/// nSetting 1 is the backup timeout (-bktmout), 2 the remote-copy monitoring interval
		/// (-rcintvl), both in minutes under cszRM_KEY of szHost. bQuery shows it (the usage's
		/// default when it was never set), else szMinutes is set. The other strings are unused.
		/// </summary>
		static int MiscConfiguration(string szHost, int nSetting, bool bQuery, string szArg1, string szArg2, string szMinutes, string szArg4)
		{
			string szValue = (nSetting == 1) ? "BackupTimeout" : "RCInterval";
			RegistryKey rkHost = OpenHostRegistry(szHost);
			if (rkHost == null)
				return -1;
			try
			{
				if (bQuery)
				{
					RegistryKey rkRM = rkHost.OpenSubKey(cszRM_KEY);
					szMinutes = (rkRM == null) ? null : (string)rkRM.GetValue(szValue);
					if (szMinutes == null)
						szMinutes = (nSetting == 1) ? "5" : "3";
				}
				else
					rkHost.CreateSubKey(cszRM_KEY).SetValue(szValue, szMinutes);
			}
			catch (Exception e)
			{
				Log.Write(1, (nSetting == 1) ? MessageIds.RME_E_REG_KEY_READ_FAILURE_BACKUP_TIMEOUT :
					MessageIds.RME_E_REG_KEY_READ_FAILURE_RC_MONITORING_INTERVAL, szHost);
				Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
				return -1;
			}
			Log.Write(1, (nSetting == 1) ? MessageIds.RME_I_BACKUP_TIMEOUT_IS : MessageIds.RME_I_RC_INTERVAL_IS,
				szHost, szMinutes);
			return 0;
		}

		/// <summary>
		/// Asks the remote-copy target of each snapshot in the group's RCHistory.xml for its
		/// status and writes it into this history (-update without -t).
		/// </summary>
		static int QueryRCStatusHistory(string szServerName, string szStorageGroup)
		{
			string szHistory = getRepositoryLocation() + szServerName + "\\" + szStorageGroup + "\\RCHistory.xml";
			string szPortNum = getPortnumber();
			try
			{
				XmlDocument xmlHistory = new XmlDocument();
				xmlHistory.Load(szHistory);
				foreach (XmlElement xmlSnapshot in xmlHistory.SelectNodes("//ENTITY[@type='Snapshot']"))
				{
					XmlNode xmlTarget = xmlSnapshot.SelectSingleNode("TargetServer");
					string szStatus = null;
					if (xmlTarget == null)
						continue;
					ExchangeNotifyObject myTargetNotify = (ExchangeNotifyObject)Activator.GetObject(typeof(ExchangeNotifyObject),
						"tcp://" + xmlTarget.InnerText + ":" + szPortNum + "/ExchangeNotifyObject");
					if (myTargetNotify.QueryRCStatusByTimestamp(szServerName, szStorageGroup, xmlSnapshot.GetAttribute("value"), ref szStatus))
						UpdateRCStatusHistory(szHistory, null, szServerName, szStorageGroup, xmlSnapshot.GetAttribute("value"), null, szStatus, null, null);
				}
			}
			catch (Exception e)
			{
				Log.Write(1, MessageIds.RME_E_RC_STATUS_FOR_SG_READ_FAILURE, szServerName, szStorageGroup);
				Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Prints the group's remote-copy history (RCHistory.xml), one snapshot a line.
		/// </summary>
		static int DisplayRCStatusHistory(string szServerName, string szStorageGroup)
		{
			XmlDocument xmlHistory = new XmlDocument();
			try
			{
				xmlHistory.Load(getRepositoryLocation() + szServerName + "\\" + szStorageGroup + "\\RCHistory.xml");
			}
			catch (Exception)
			{
				Log.Write(1, MessageIds.RME_E_RC_STATUS_FOR_SG_READ_FAILURE, szServerName, szStorageGroup);
				return -1;
			}
			Console.WriteLine("Remote copy history of " + szServerName + ", storage group " + szStorageGroup + ":");
			foreach (XmlElement xmlSnapshot in xmlHistory.SelectNodes("//ENTITY[@type='Snapshot']"))
			{
				Console.WriteLine("  " + xmlSnapshot.GetAttribute("value") +
					"  Status: " + xmlSnapshot.SelectSingleNode("Status")?.InnerText +
					"  RC group: " + xmlSnapshot.SelectSingleNode("RCGroupName")?.InnerText +
					"  Caller: " + xmlSnapshot.SelectSingleNode("CallerServer")?.InnerText +
					"  Target: " + xmlSnapshot.SelectSingleNode("TargetServer")?.InnerText);
			}
			return 0;
		}

		/// <summary>
		/// Waits for the mutex that serialises RmExch's verify runs on this machine.
		/// </summary>
		static void WaitOnMutex()
		{
			try
			{
				if (m == null)
					m = new Mutex(false, cszMUTEX);
				m.WaitOne();
			}
			catch (UnauthorizedAccessException)
			{
				Log.Write(1, MessageIds.VCDBA_E_CSHARP_MUTEX_PERMISSION_FAILED);
			}
		}

		static void ReleaseMutex()
		{
			if (m != null)
				m.ReleaseMutex();
		}

		/// <summary>
		/// This program's version, major.minor.build; null when the assembly carries none.
		/// </summary>
		static string GetVersionString()
		{
			Version vVersion = Assembly.GetExecutingAssembly().GetName().Version;
			if (vVersion.Major == 0 && vVersion.Minor == 0 && vVersion.Build == 0)
				return null;
			return vVersion.Major + "." + vVersion.Minor + "." + vVersion.Build;
		}

		static string GetBuildNumber()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.Revision.ToString();
		}

		/// <summary>
		/// The create's policy check on the backup server (and on the remote-copy target of an -rc
		/// create): true when the group's policy allows one more virtual copy.
		/// </summary>
		static bool PolicyCheck(string szServerName, string szStorageGroup, int nInServSerial, bool bRcSnap,
			ref ExchangeBackupServerObject ExchBackupServerObject, ref ExchangeRCObject RCTargetExchObj)
		{
			int nPolicy = ExchBackupServerObject.PolicyCheck(szServerName, szStorageGroup, nInServSerial);
			if ((nPolicy == 0) && bRcSnap && (RCTargetExchObj != null))
				nPolicy = RCTargetExchObj.PolicyCheck(szServerName, szStorageGroup, nInServSerial);
			if (nPolicy == 0)
				return true;
			if (nPolicy == -2)
				Log.Write(1, MessageIds.RME_E_MAX_VC_REACHED, max_policy_vc_cnt.ToString());
			else if (nPolicy == -3)
				Log.Write(1, MessageIds.RME_E_REACHED_MAX_VC_COUNT_DELETE_REQ, szServerName, szStorageGroup);
			else if (nPolicy > 0)
				Log.Write(1, MessageIds.RME_E_REACHED_MAX_VC_COUNT_UNMOUNT_REQ, nPolicy.ToString(), szServerName, szStorageGroup);
			else
				Log.Write(1, MessageIds.RME_E_POLICY_SETTING_ABSENT, szServerName, szStorageGroup);
			return false;
		}
	}
}
