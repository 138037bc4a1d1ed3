using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using System.Runtime.Remoting.Lifetime;
using MsginclMessages;
using vcdbaPSlib;

namespace RMexch
{
	// Define a Class for Recovery Manager for Exchange 2003/2007
	internal partial class RMexch
	{
		// Global mutex variable
		static Mutex m = null;
		static int exitcode = -1;
		
		// Main checks the storage group before it makes the log of the command, so a log is there
		// from the start.
		static Logger Log = new Logger("RMExch", null, true, 10485760);

		static int max_policy_vc_cnt = 500;



		// This inner class controls the sort order of a list of directories by name
		internal class FileInfoNameComparer : System.Collections.IComparer
		{
			public int Compare(Object x, Object y)
			{
				DirectoryInfo dix = (DirectoryInfo)x;
				DirectoryInfo diy = (DirectoryInfo)y;

				// xx is built from y and yy from x, so comparing yy with xx yields Compare(keyX,
				// keyY), which is an ascending order.
				string xx = diy.Name.Substring (4, 2) + diy.Name.Substring (0, 4) + diy.Name.Substring (6, 6);
				string yy = dix.Name.Substring (4, 2) + dix.Name.Substring (0, 4) + dix.Name.Substring (6, 6);

				return string.Compare(yy, xx);
			}
		}

		/// <summary>
		/// Runs the create on the production server, moves snapshotinfo.xml and the repository to
		/// the backup server, and runs the import or verify there. It can also start remote
		/// replication on the RC target. Every failure path unlocks and finishes the create with
		/// false and returns -1. The success value is rc, the exit code from the last remote
		/// process.
		/// </summary>
		public static int CreateSnapshot(bool bRcSnap, bool bSignalGUI, bool bLocalMachine, ref int rc, ref ExchangeBackupServerObject ExchBackupServerObject, ref ExchangeRemoteObject ExchRemoteObject,
			ref ExchangeRCObject RCTargetExchObj, string szServerName, string szStorageGroup, ref string szRepTimestamp, ref string szCreateArgs, ref string szVerifyArgument, string szBackupServer,
			string sRCGroupName, string sRCTargetServer, bool bSimple, bool bDebug, ref bool bImportSuccess, string[] args, bool bBackup)
		{
			Log.WriteLogOnly(4, "Entering CreateSnapshot");
		
			if (bRcSnap)
			{
				szCreateArgs = szCreateArgs + " -rc";
			}

			Log.WriteLogOnly(1, "szCreateArgs: " + szCreateArgs);

			int iSnap = 0;
			
			iSnap = ExchRemoteObject.StartCreate(szCreateArgs);

			if (iSnap == 0)
			{
				bool bIsLocalMachine = false;
				// bIsLocalMachine compares the backup server with this machine, while
				// bLocalMachine says whether the production server is this machine. The two flags
				// decide separately whether the XML and the repository must be pulled and whether
				// they must be pushed.
				IsLocalMachine (szBackupServer, ref bIsLocalMachine);
			
				// New method to get 1 line of output returned from the create statement
				string szOut = ExchRemoteObject.GetOnelineCLIProcessOutput();
				Log.Write(1, MessageIds.VSS3PAR_INFO_CLI_EXEC, szOut);

				// This section stages the data on the source server so that it can later be presented to the backup server.
				// That is accomplished in the remote run.
				
				if (!bLocalMachine)
				{
					Log.WriteLogOnly (3, "Finished 1st part of create.");

					// Get xml file from source that contains the map information
					if (!ExchRemoteObject.Load (@ExchRemoteObject.GetRemoteHWPRVLoc() + "snapshotinfo.xml"))
					{
						throw new LoadFailure();
					}

					// Save xml file
					File.WriteAllText(szHWPRVLoc + "snapshotinfo.xml", ExchRemoteObject.GetXML());

					Log.WriteLogOnly(3, "Retrieved snapshotinfo.xml and placed in " + szHWPRVLoc);

					if (!bIsLocalMachine)
					{
						// Copy xml file from this machine to the backup server
						ExchBackupServerObject.PutFile (ExchRemoteObject.GetXML(), @ExchBackupServerObject.GetRemoteHWPRVLoc() + "snapshotinfo.xml");
						Log.WriteLogOnly(3, "Pushed snapshotinfo.xml to server " + szBackupServer);
					}
				}
				else
				{
					if (!bIsLocalMachine)
					{
						// Copy xml file from this machine to the backup server
						ExchBackupServerObject.PutFile (File.ReadAllText(szHWPRVLoc + "snapshotinfo.xml"), @ExchBackupServerObject.GetRemoteHWPRVLoc() + "snapshotinfo.xml");
						Log.WriteLogOnly(3, "Pushed snapshotinfo.xml to server " + szBackupServer);
					}
				}

				// Load timestamp from the xml file
				// Get xml file from source that contains the map information
				XmlDocument doc = new XmlDocument();
				doc.Load (szHWPRVLoc + "snapshotinfo.xml");
				XmlNode node = doc.SelectSingleNode("//Snapshotinfo/SnapshotSet/TimeStamp");

				// With no timestamp, no repository path can be formed, so the create is abandoned
				// before any repository transfer.
				if (node == null)
				{
					ExchRemoteObject.UnLock();
					if (bRcSnap)
					{
						Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI);
					}
					// Write the error to the log
					WriteToEventLog(EventLogEntryType.Error, MessageIds.RME_E_PROVXML_READ_TIMESTAMP);
					Log.Write(1, MessageIds.RME_E_PROVXML_READ_TIMESTAMP);
					ExchRemoteObject.FinishCreate(false);
					Log.Write(1, MessageIds.VSS3PAR_INFO_CLI_EXEC, ExchRemoteObject.getresult());
					return -1;
				}
				
				szRepTimestamp = node.InnerText;

				if (!bLocalMachine)
				{
					// Bring back repository
					if (GetVirtualCopyRepository(szServerName, szStorageGroup, szRepTimestamp, ref ExchRemoteObject))
					{
						Log.WriteLogOnly(3, "Retrieved remote repository /" + szServerName + "/" + szStorageGroup + "/" + szRepTimestamp);
					}
					else
					{
						WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_REMOTE_REP_INFO);
						Log.WriteLogOnly(1, "ERROR: Failed to retrieved remote repository /" + szServerName + "/" + szStorageGroup + "/" + szRepTimestamp);
						Log.Write(1, MessageIds.VCDBA_E_CSHARP_REMOTE_REP_INFO);
						ExchRemoteObject.UnLock();
						if (bRcSnap)
						{
							Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI);
						}
						ExchRemoteObject.FinishCreate(false);
						Log.Write(1, MessageIds.VSS3PAR_INFO_CLI_EXEC, ExchRemoteObject.getresult());
						return -1;
					}
				}

				if (!bIsLocalMachine)
				{
					// Send repository to the backup server
					if (PutVirtualCopyRepository(szServerName, szStorageGroup, szRepTimestamp, ref ExchBackupServerObject))
					{
						Log.WriteLogOnly(3, "Pushed remote repository /" + szServerName + "/" + szStorageGroup + "/" + szRepTimestamp);
						// Once the backup server holds the repository, the local staging copy is
						// removed.
						CleanRepository(szServerName, szStorageGroup, szRepTimestamp);
					}
					else
					{
						Log.WriteLogOnly(1, "ERROR: Failed to push remote repository /" + szServerName + "/" + szStorageGroup + "/" + szRepTimestamp + " to backup server " + szBackupServer);
						ExchRemoteObject.UnLock();
						if (bRcSnap)
						{
							Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI);
						}
						ExchRemoteObject.FinishCreate(false);
						Log.Write(1, MessageIds.VSS3PAR_INFO_CLI_EXEC, ExchRemoteObject.getresult());
						return -1;
					}
				}
				
				// Build new command to import and issue verify statement
				szVerifyArgument = szVerifyArgument + " -bcd \"" + szRepLoc + szServerName + "\\" + szStorageGroup + "\\" +	szRepTimestamp + "\\BCD\\BCD.xml\" -t " + szRepTimestamp;
				if (bBackup) 
				{
					szVerifyArgument = szVerifyArgument + " -kmt";
				}

				if (bRcSnap)
				{
					szVerifyArgument = szVerifyArgument + " -rc " + sRCGroupName + " -ts " + sRCTargetServer;			
				}

				// Serialises verify runs on the backup server. ReleaseMutex is reached on both
				// success and exception because the catch swallows everything.
				WaitOnMutex();
				if (bDebug)
				{
					Log.Write(1, szVerifyArgument);
				}

				try 
				{
					ExchBackupServerObject.CreateCLIProcess(szVerifyArgument);

					ExchBackupServerObject.GetResultsCLIProcess();
					if (ExchBackupServerObject.getresult().Length > 0)
					{
						Log.Write(1, MessageIds.VSS3PAR_INFO_CLI_EXEC, ExchBackupServerObject.getresult());
					}
					else
					{
						Log.WriteLogOnly(1, ExchBackupServerObject.getresult());
					}

					rc = ExchBackupServerObject.getexit();
				
					if (rc == 0)
					{
						bImportSuccess = true;

						if (!bSimple)
						{
							Log.Write(3, MessageIds.RME_S_VERIFICATION_COMPLETE);
						}
						else
						{
							Log.WriteLogOnly(3, "Completed no check verification."); 
						}
					}
					else 
					{
						// An exit code of -7 skips the failure messages here and below, but the
						// create is still finished as failed.
						if (rc != -7)
						{
							Log.Write(3, MessageIds.VCDBA_E_CSHARP_VC_VERIFICATION_FAILED);
						}
						bImportSuccess = false;
					}
				} 
				catch (Exception) 
				{
					// Exchange database may not have been attached
					bImportSuccess = false;
					Log.Write(3, MessageIds.VCDBA_E_CSHARP_VC_VERIFICATION_FAILED);
				}

				ReleaseMutex();

				if (bImportSuccess & bSimple)
				{
					Log.Write(1, MessageIds.RME_S_NO_CHK_SNAP_COMPLETE);
				}
				else if (bImportSuccess)
				{					
					Log.Write(1, MessageIds.RME_S_SNAP_COMPLETE);
				}
				else 
				{
					if (rc != -7)
					{
						Log.Write(1, MessageIds.VCDBA_E_CSHARP_VC_CREATE_FAILED);
					}
					
					if (bRcSnap)
					{
						Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI);
					}
					ExchRemoteObject.UnLock();
					ExchRemoteObject.FinishCreate(false);
					ExchRemoteObject.GetResultsCLIProcess();
					if (rc != -7)
					{
						Log.Write(1, MessageIds.VSS3PAR_INFO_CLI_EXEC, ExchRemoteObject.getresult());
					}
					rc = ExchRemoteObject.getexit();
					return -1;
				}
				
				// Start the import process on RCTarget
				if (bRcSnap)
				{
					Log.Write(1, MessageIds.RME_I_SIG_RC_HOST);
					bool bStatusSuccess = false;

					ArrayList rcTVVList = new ArrayList();
					String sRcGroupName = "";
					// The replication group is resolved on the RC target through the first target
					// volume of the named group. An empty volume list counts as failure.
					if ((ExchBackupServerObject.getTargetRCVvListByGroupName(sRCGroupName, ref rcTVVList) == true) && 
						(rcTVVList.Count > 0) && 
						(RCTargetExchObj.getRCGroupNameByVvName(ref sRcGroupName, rcTVVList[0].ToString()) == true))
					{
						bStatusSuccess = true;
					}

					if (bStatusSuccess)
					{
						string szTargetRCCommand = AppendMD5Encryption("SHARED_SECRET_PLACEHOLDER");

						if (hasCommandLineArg(args, "-defer"))
						{
							szTargetRCCommand = szTargetRCCommand + " remoterun -defer -rcgroup \"" + sRcGroupName + "\"" + " -t " + 
								"\"" + szRepTimestamp + "\"" + " -s " + "\"" + szServerName + "\"" + " -g " + "\"" + szStorageGroup + "\"" +
								" -caller " + Environment.MachineName + " -ts " + sRCTargetServer; 
						}
						else
						{
							szTargetRCCommand = szTargetRCCommand + " remoterun -rcgroup \"" + sRcGroupName + "\"" + " -t " + 
								"\"" + szRepTimestamp + "\"" + " -s " + "\"" + szServerName + "\"" + " -g " + "\"" + szStorageGroup + "\"" +
								" -caller " + Environment.MachineName + " -ts " + sRCTargetServer; 
						}

						// The repository has to be on the RC target before remoterun is started
						// there. On failure, any partial copy on the target and the backup
						// server's copy are removed.
						if (PutRCVirtualCopyRepository(szServerName, szStorageGroup, szRepTimestamp, ref RCTargetExchObj) == false)
						{
							// Write event
							try   
							{
								RCTargetExchObj.RemoveDirectory(RCTargetExchObj.GetRemoteRepLoc() + 
									szServerName + "\\" + szStorageGroup + "\\" + szRepTimestamp); 
							} 
							catch (Exception) 
							{
							}

							WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_REMOTE_REP_INFO_CREATE_ERROR, sRCTargetServer);
							Log.Write(1, MessageIds.VCDBA_E_CSHARP_REMOTE_REP_INFO_CREATE_ERROR, sRCTargetServer);

							ExchBackupServerObject.RemoveDirectory(szRepLoc + szServerName + "\\" + szStorageGroup + "\\" + szRepTimestamp);
							Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI);

							ExchRemoteObject.UnLock();
							ExchRemoteObject.FinishCreate(false);
							ExchRemoteObject.GetResultsCLIProcess();
							rc = ExchRemoteObject.getexit();
							return -1;
						}
						else
						{
							Win32.NotifyRMGUI(Win32.MYWN_CREATERCINPROCESS, bSignalGUI);
						}

						// Starts remoterun without waiting for it. Its process ID is recorded in
						// the history, and the status is left as "Unavailable" until it is updated
						// later.
						RCTargetExchObj.CreateCLIProcess(szTargetRCCommand);		
					
						// Write the history
						string szHistory = getRepositoryLocation() + szServerName + "\\" + szStorageGroup + "\\RCHistory.xml";
						UpdateRCStatusHistory(szHistory, 
							RCTargetExchObj.GetVcdbaProcessID().ToString(), szServerName, szStorageGroup,
							szRepTimestamp, sRCGroupName, 
							"Unavailable", Environment.MachineName, sRCTargetServer);
					}
					else
					{
						Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI);

						// Write event
						WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_TARGET_REMOTE_GROUP_NOT_FOUND);
						Log.Write(1, MessageIds.VCDBA_E_CSHARP_TARGET_REMOTE_GROUP_NOT_FOUND);

						ExchBackupServerObject.RemoveDirectory(szRepLoc + szServerName + "\\" + szStorageGroup + "\\" + szRepTimestamp);
						ExchRemoteObject.UnLock();
						ExchRemoteObject.FinishCreate(false);
						ExchRemoteObject.GetResultsCLIProcess();
						rc = ExchRemoteObject.getexit();
						return -1;
					}
	
					// The backup server's repository copy is deleted after the RC handoff, on
					// success as well.
					ExchBackupServerObject.RemoveDirectory(szRepLoc + szServerName + "\\" + szStorageGroup + "\\" + szRepTimestamp);		

					// With -defer, the create is not finished here and rc is forced to 0.
					// Finishing is left to the deferred run.
					if (!hasCommandLineArg(args, "-defer"))
					{
						ExchRemoteObject.FinishCreate(true);
						ExchRemoteObject.GetResultsCLIProcess();
						Log.Write(1, MessageIds.VSS3PAR_INFO_CLI_EXEC, ExchRemoteObject.getresult());
						rc = ExchRemoteObject.getexit();
					}
					else
					{
						Log.Write(1, MessageIds.VCDBA_I_EXCHANGE_VC_CREATED_WITH_TIMESTAMP, szStorageGroup, szRepTimestamp);
						rc = 0;
					}
				}
				else if (bBackup && hasCommandLineArg(args, "-defer"))
				{
					Log.Write(1, MessageIds.VCDBA_I_EXCHANGE_VC_CREATED_WITH_TIMESTAMP, szStorageGroup, szRepTimestamp);
					rc = 0;
				}
				else
				{
					ExchRemoteObject.FinishCreate(true);
					ExchRemoteObject.GetResultsCLIProcess();
					Log.Write(1, MessageIds.VSS3PAR_INFO_CLI_EXEC, ExchRemoteObject.getresult());
					rc = ExchRemoteObject.getexit();
				}
			}
			else if (iSnap == -1 || iSnap == -2)
			{
				ExchRemoteObject.GetResultsCLIProcess();
				Log.Write(1, MessageIds.VSS3PAR_INFO_CLI_EXEC, ExchRemoteObject.getresult());

				Log.Write(1, MessageIds.RME_I_EXIT_TIME, (ExchRemoteObject.getexittime()).ToString());

				rc = ExchRemoteObject.getexit();
			}
			else if (iSnap == -51)
			{
				Log.Write(1, "There was a problem building the repository on the production server.");
			}
			else
			{
				// Write the error to the log
				WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_START_PROCESS_FAILED);
				Log.Write(1, MessageIds.VCDBA_E_CSHARP_RM_START_PROCESS_FAILED);
				ExchRemoteObject.FinishCreate(false);
				rc = -1;
			}
			
			Log.WriteLogOnly(4, "Exiting CreateSnapshot");
			return rc;
		}


		// Check if this server is the primary backup server.
		// We will use that knowledge to control repository
		// updates.

		public static int IsPrimaryServer()
		{
			// See if backupserver entries are allocated.  If
			// they are then only execute if this is the primary
			// server.
			bool bDone = false;
			XmlDocument XMLServerConfigFile = new XmlDocument();
			try 
			{
				XMLServerConfigFile.Load(szRepLoc + cszSERVERCONFIGFILE);
				bDone = true;
			} 
			catch (Exception) 
			{
				// File does not exist.  This is OK
				// It means that we are not participating
				// in a CCR configuration.
				return 0;
			}
			
			if (bDone == true)
			{
				XmlNode XMLNodePrimaryPtr = XMLServerConfigFile.SelectSingleNode("//BackupServers/Primary");
					
				if (XMLNodePrimaryPtr != null)
				{
					if (string.Compare(XMLNodePrimaryPtr.InnerText, Environment.MachineName, true ) == 0)
					{
						// This is primary server
						return 0;
					}
					else
					{
						// This is not the primary server stop everything
						Log.Write(1, "The current server is not the primary server in your CCR configuration.  You may only execute commands from your primary backup server.");
						return -1;
					}
				}
				else
				{
					// Broke configuration
					Log.Write(1, "You did not configure the CCR configuration correctly.  Both primary and secondary must be configured or not configured with the -clear option.");
					return -1;
				}
			}
			
			// CCR is not configured
			return 0;
		}

		// Return the secondary backup server
		public static int GetSecondaryBackupServer (ref string szSecondaryBackupServer)
		{
			bool bDone = false;
			XmlDocument XMLServerConfigFile = new XmlDocument();
			try 
			{
				XMLServerConfigFile.Load(szRepLoc + cszSERVERCONFIGFILE);
				bDone = true;
			} 
			catch (Exception) 
			{
				Log.WriteLogOnly(1, "Could not get load config file!"); 
				return -1;
			}
			
			if (bDone == true)
			{
				XmlNode XMLNodeSecondaryPtr = XMLServerConfigFile.SelectSingleNode("//BackupServers/Secondary");
					
				if (XMLNodeSecondaryPtr != null)
				{
					szSecondaryBackupServer = XMLNodeSecondaryPtr.InnerText;
					return 0;
				}
				else
				{
					Log.WriteLogOnly(1, "Could not get Secondary Backup server information.");
					return -1;
				}					
			}
			return -1;
		}		
		
		// This function writes the xml file specified in XMLServerConfigFile
		// in all the repositories that are in the cluster when there is a
		// cluster.  In other words: Any time, any place there is a repository
		// (local or remote) this function should be called with the XML file
		// that needs to be placed on that remote backup server.
		public static int PushXMLBackupServerConfig (ref XmlDocument XMLServerConfigFile, XmlNode XMLNodePrimaryPtr, XmlNode XMLNodeSecondaryPtr)
		{
			Log.WriteLogOnly(5, "Push BackupServer Config");
			
			// Check if we need to communicate with another machine
			if (XMLNodePrimaryPtr != null &&
				XMLNodeSecondaryPtr != null && 
				(string.Compare(XMLNodeSecondaryPtr.InnerText, XMLNodePrimaryPtr.InnerText, true) != 0))
			{
				Log.WriteLogOnly(5, "Push BackupServer Config - PBS: " + XMLNodePrimaryPtr.InnerText + " SBS: " + XMLNodeSecondaryPtr.InnerText);

				// Figure out the target                 
				string szTarget = "";
				// The target is always the other role's server relative to this machine. If this
				// machine is neither role, the primary is used.
				if (string.Compare(XMLNodePrimaryPtr.InnerText, Environment.MachineName, true) == 0)
				{
					szTarget = XMLNodeSecondaryPtr.InnerText;
				}
				else
				{
					szTarget = XMLNodePrimaryPtr.InnerText;
				}
				
				string szPortNum = getPortnumber();

				string szurl = "tcp://" + szTarget + ":" + szPortNum + "/ExchangeBackupServerObject";
				try 
				{
					WellKnownClientTypeEntry entry = new WellKnownClientTypeEntry(typeof(ExchangeBackupServerObject), szurl);
					RemotingConfiguration.RegisterWellKnownClientType(entry);	
				}
				catch (SocketException) 
				{          
					Log.Write(1, "WARNING: Could not push Backup Server config file to other backup server " + szTarget);
					return -1;
				}

				try
				{
					// Create the remote backup server object
					ExchangeBackupServerObject exchobj = new ExchangeBackupServerObject();
					
					// Put on remote machine						 
					exchobj.PutFile(XMLServerConfigFile.OuterXml, exchobj.GetRemoteRepLoc() + cszSERVERCONFIGFILE);
				}
				catch (Exception)
				{
					Log.Write(1, "WARNING: Could not push Backup Server config file to other backup server " + szTarget);
					return -1;
				}
			}
			else
			{
				Log.WriteLogOnly(5, "Finished Push BackupServer Config");
				return -1;
			}

			return 0;
		}

		public static bool CleanRepository(String ExchangeServer, String StorageGroup, String Timestamp) 
		{
			
			// When any part is null, nothing is deleted and the result is false.
			if (ExchangeServer == null || StorageGroup == null || Timestamp == null)
			{
				return false;
			}

			DirectoryInfo dirRepSrc = new DirectoryInfo(szRepLoc + ExchangeServer + "\\" +
				StorageGroup + "\\" + Timestamp);
			if (dirRepSrc.Exists)
			{
				dirRepSrc.Delete(true);
			}

			// Remove exchange server entry if empty
			DirectoryInfo dirRepSrcDest = new DirectoryInfo(szRepLoc + ExchangeServer + "\\" + StorageGroup + "\\");
			if (dirRepSrcDest.Exists)
			{
				DirectoryInfo[] dirs = dirRepSrcDest.GetDirectories();
				if (dirs.Length == 0)
				{
					dirRepSrcDest.Delete(true);
				}
			}
			return true;
		}
		
		// This function deletes any vcs that are not in service, the newest vc,
		// and max vc entries
		public static int SyncDeleteOldVCs(String szServerName, String szStorageGroup, String szTimestamp)
		{
			Log.WriteLogOnly(3, "SyncDeleteOldVCs " + szServerName + "//" + szStorageGroup + "//" + szTimestamp);
			// Get the serial number of the timestamp passed in (the one they are trying to create)
			int iMainSerial = GetInServSerial(szServerName, szStorageGroup, szTimestamp);
						
			// Get rid of all entries with a mismatching serial number
			DirectoryInfo dirRepSrc = new DirectoryInfo(szRepLoc + szServerName + "\\" + szStorageGroup);			
			ArrayList al = new ArrayList (dirRepSrc.GetDirectories());

			for (int iA = 0; iA < al.Count; iA ++)
			{
				String szCurrTimeStamp = ((DirectoryInfo)al[iA]).Name;
				int iSerial = GetInServSerial(szServerName, szStorageGroup, szCurrTimeStamp);
				Log.WriteLogOnly(5, "Main: " + iMainSerial + " compared to " + iSerial);
				
				// Serial numbers do not match
				if (iSerial != iMainSerial)
				{
					// Removing from array - gets rid of limit of one reference
					al.RemoveAt (iA);
					// Step back after RemoveAt so the element that shifted into this slot is still
					// checked.
					iA--;
				}
			}

			// Sort based on date/time
			al.Sort (new FileInfoNameComparer()); 
			
			// Check archive count vs. policy; an unreadable policy (-1) removes nothing
			int iPolicyCnt = GetPolicy(szServerName, szStorageGroup);
			if (iPolicyCnt >= 0 && iPolicyCnt < al.Count)
			{
				// Over limit - trim
				for (int iA = 0; iA < (al.Count - iPolicyCnt); iA ++)
				{
					Log.WriteLogOnly(2, "Removing VC entry " + ((DirectoryInfo)al[iA]).Name);
					((DirectoryInfo)al[iA]).Delete(true);
				}
			}
			
			return 0;
		}
		
		/// <summary>
		/// The maximum is 10 when Policy.xml has no iMaxVC node. It is -1 when the registry key,
		/// the file or the number cannot be read.
		/// </summary>
		public static int GetPolicy(String szServer, string szStorageGroup)
		{
			String szMax = null;
			int iMax = 10;
			
			try
			{
				XmlDocument doc = new XmlDocument();
				RegistryKey key = Registry.LocalMachine.OpenSubKey (cszRM_KEY);
	
				string szDestRepPath = (String)key.GetValue("RepPath");
				key.Close();
				doc.Load(szDestRepPath + "config\\" + szServer + "\\" + szStorageGroup + "\\Policy.xml");
				XmlNode node = doc.SelectSingleNode("//CVcdbaPolicyData/iMaxVC");
				if (node == null)
				{
					iMax = 10;
				}
				else
				{
					szMax = node.InnerText;
					iMax = int.Parse (szMax);
				}
			}
			catch (Exception) 
			{
				return -1;
			}
			
			return iMax;
		}

		public static int CreateConnection(String sSecondaryBackupServer, String szPortNum, ref ExchangeSecondaryBackupServerObject ExchSecondaryBackupServerObject)
		{
			String szurl = "tcp://" + sSecondaryBackupServer + ":" + szPortNum + "/ExchangeSecondaryBackupServerObject";
			try 
			{
				WellKnownClientTypeEntry entry = new WellKnownClientTypeEntry(typeof(ExchangeSecondaryBackupServerObject), szurl);
				RemotingConfiguration.RegisterWellKnownClientType(entry);
			}
			catch (SocketException socketException) 
			{
				// Write the error event						
				WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, Environment.MachineName);
				Log.Write(1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, Environment.MachineName);
				Log.WriteLogOnly(1, "Connection exception: " + socketException.ToString());
				return -1;
			}

			ExchSecondaryBackupServerObject=new ExchangeSecondaryBackupServerObject();
			try
			{
				ILease lease = (ILease)RemotingServices.GetLifetimeService(ExchSecondaryBackupServerObject);
				// Setup the remote object so that it exists for 10 hours
				lease.Renew(TimeSpan.FromHours(10));
			}
			catch (SocketException socketException) 
			{
				// Write the error event						
				WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, Environment.MachineName);
				Log.Write(1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, Environment.MachineName);
				Log.WriteLogOnly(1, socketException.ToString());
				return -1;
			}
			catch (Exception e)
			{
				// Write the error event						
				WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, Environment.MachineName);
				Log.Write(1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, Environment.MachineName);
				Log.WriteLogOnly(1, e.ToString());
				return -1;
			}
								
			ExchSecondaryBackupServerObject.setProcessID(2);
			Log.WriteLogOnly(1, "Process Time:" + (ExchSecondaryBackupServerObject.getprocesstime()).ToString());
			Log.WriteLogOnly(1, "Exit Time:" + (ExchSecondaryBackupServerObject.getexittime()).ToString());
			return 0;
		}
	}
}
