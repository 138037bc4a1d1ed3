/*
 * Supports building a storage group replica that involves a production server and backup servers.
 * PrepareForCreate checks through the remote object that the group's drives are usable. It then
 * calls CheckEseVersion to match the local ESE file version against the remote one, and builds the
 * create argument string; if either check fails, the remote lock is released first.
 * ReleaseLockWithExchRemoteObject reaches the production server over .NET Remoting, passes the
 * create outcome to FinishCreate and unlocks it. The backup server is chosen by testing InServ
 * access for the local machine and for hosts named in a server config XML under szRepLoc, which
 * ConfigPeer edits and DisplayBackupServerConfig prints.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Collections;
using System.Xml;
using Microsoft.Win32;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

using MsginclMessages;
using vcdbaPSlib;

namespace RMexch {
	/// <summary>
	/// RMexch class
	/// </summary>
	internal partial class RMexch {


        /// <summary>
        /// Check for Ese Compatibility
        /// </summary>
        private static bool CheckEseVersion(ref ExchangeRemoteObject ExchObj, string sServerName)
        {
            FileVersionInfo chosenfile;
            string esefile = Utilities.getExchangeESEPath();
            if (esefile == null)  //this just checks if it's Exchange 2007
            {
                WriteToEventLog(EventLogEntryType.Error, ExchangeEvent.unableToReadFSfile);
                Log.Write(1, ExchangeEvent.unableToReadFSfile);
                return false;
            }
            // The path can be known while the file is absent; that case and an unreadable version
            // are both reported as unableToFindFSfile, unlike a failed path lookup.
            if (!File.Exists(esefile))
            {
                WriteToEventLog(EventLogEntryType.Error, ExchangeEvent.unableToFindFSfile);
                Log.Write(1, ExchangeEvent.unableToFindFSfile);
                return false;
            }

            chosenfile = System.Diagnostics.FileVersionInfo.GetVersionInfo(esefile);
            if (chosenfile == null)
            {
                WriteToEventLog(EventLogEntryType.Error, ExchangeEvent.unableToFindFSfile);
                Log.Write(1, ExchangeEvent.unableToFindFSfile);
                return false;
            }

            // The version comes from the remote object, so it describes the connected server;
            // sServerName is used only to name that server in the error event.
            string eseVersionDB = ExchObj.GetExchangeESEVersion();
            if (eseVersionDB == null)
            {
                WriteToEventLog(EventLogEntryType.Error, ExchangeEvent.unableToReadESE, new string[] { sServerName});
                Log.Write(1, ExchangeEvent.unableToReadESE, new string[] { sServerName});
                return false;
            }

            // Exact string comparison, so any difference in the version text counts as a mismatch,
            // not only a different number. A mismatch is written to the log but not to the event
            // log, unlike the other failures.
            if (chosenfile.FileVersion != eseVersionDB)
            {
                Log.Write(1, ExchangeEvent.eseMismatch, new string[] { chosenfile.FileVersion, eseVersionDB});
                return false;
            }
            return true;
        }

        /// <summary>
        /// Release lock on master.
        /// </summary>
        private static void ReleaseLockWithExchRemoteObject(string sProductionServer, string szPortNum, bool bSuccess)
        {
            bool bProceed = true;
            string szExchangeServer = "tcp://" + sProductionServer + ":" + szPortNum + "/ExchangeRemoteObject";
            WellKnownClientTypeEntry weCvExchangeRemoteObject;
            try
            {

                weCvExchangeRemoteObject = new WellKnownClientTypeEntry(typeof(ExchangeRemoteObject), szExchangeServer);
                // Registering the well-known client type makes the later new
                // ExchangeRemoteObject() create a proxy to that URL rather than a local instance,
                // so this must come before the construction below.
                RemotingConfiguration.RegisterWellKnownClientType(weCvExchangeRemoteObject);
            }
            catch (System.Net.Sockets.SocketException exRem)
            {
                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szExchangeServer });
                Log.Write(1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szExchangeServer });
                Log.WriteLogOnly(1, "ERROR: Exception:" + exRem.ToString());
                bProceed = false;
            }
            if (bProceed)
            {
                ExchangeRemoteObject objExchMaster = new ExchangeRemoteObject();
                try
                {
                    // Renewing the lease to ten hours keeps the remote object alive under the
                    // remoting lifetime service. Any exception here ends the method with only a
                    // log entry, before the unlock calls.
                    ILease lease = (ILease)RemotingServices.GetLifetimeService(objExchMaster);
                    lease.Renew(TimeSpan.FromHours(10));
                }
                catch (System.Net.Sockets.SocketException exRem)
                {
                    Log.WriteLogOnly(1, exRem.ToString());
                    return;
                }
                catch (System.Exception exRem)
                {
                    Log.WriteLogOnly(1, exRem.ToString());
                    return;
                }

                objExchMaster.setProcessID(1);

                try
                {
                    // A false result and a thrown exception are handled alike: both log
                    // cannotConnectToProduction and skip FinishCreate and UnLock.
                    if (!objExchMaster.TestConnection())
                    {
                        Log.Write(1, ExchangeEvent.cannotConnectToProduction, new string[] { sProductionServer });
                        bProceed = false;
                    }
                    else
                        Log.Write(1, ExchangeEvent.connectedToProduction, new string[] { sProductionServer });
                }
                catch (Exception)
                {
                    Log.Write(1, ExchangeEvent.cannotConnectToProduction, new string[] { sProductionServer });
                    bProceed = false;
                }

                if (bProceed)
                {
                    Log.WriteLogOnly(2, "Release lock on production.");
                    // bSuccess reaches FinishCreate unchanged; the branch only picks which event
                    // is logged.
                    if (bSuccess)
                    {
                        Log.Write(2, ExchangeEvent.releaseLockSuccess);
                        objExchMaster.FinishCreate(true);
                    }
                    else
                    {
                        Log.Write(2, ExchangeEvent.releaseLockFailure);
                        objExchMaster.FinishCreate(false);
                    }
                    // UnLock runs after FinishCreate in both outcomes, so the lock is released
                    // whether the create succeeded or failed.
                    objExchMaster.UnLock();
                }
            }
        }

		/// <summary>
		/// Determine if the Netbackup policy specified by szPolicy and szSchedule exists.
		/// </summary>
		public static bool IsNBUPolicyValid(string sMasterServer, string szPolicy, string szSchedule) {
			// The comparison ignores case. When the given master is another host, every check is
			// skipped and the policy counts as valid.
			if (string.Compare(sMasterServer, Environment.MachineName, true) != 0) {
				Log.WriteLogOnly(5,
								 "Specified NetBackup master is different than this server, we will skip the NetBackup checks.");
				return true;
			}

			// Verify this host is a valid master server
			bool bIsValidMaster = false;

			// A missing install-type value means this host has no backup install, which fails the
			// check with NOT_ON_NUBA_MA.
			string szInstallType = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\VERITAS\\NetBackup\\CurrentVersion",
				                                             "Install Type",
				                                             null);

			if (szInstallType == null) {
				WriteToEventLog(EventLogEntryType.Error, ExchangeEvent.NOT_ON_NUBA_MA);
				Log.Write(1, ExchangeEvent.NOT_ON_NUBA_MA);
				return false;
			}

			// The Server value is read as a multi-string registry value. The master must appear in
			// it by an exact, case-sensitive match.
			string[] servers = (string[])Registry.GetValue
				("HKEY_LOCAL_MACHINE\\SOFTWARE\\VERITAS\\NetBackup\\CurrentVersion\\Config", "Server", null);

			foreach (string server in servers) {
				if (server.CompareTo(sMasterServer) == 0)
				{
					bIsValidMaster = true;
				}
			}

			if (!bIsValidMaster)
			{
				Log.Write(1, ExchangeEvent.NOT_VALID_NUBA_MA);
				return false;
			}

			// Only the master-server install type goes on to the policy check; any other install
			// type returns true without checking the policy.
			if (szInstallType == "NetBackup Master Server" &&
				string.Compare(sMasterServer, Environment.MachineName, true) == 0)
			{
				// this server is the master server

				string szInstallDir;

				szInstallDir = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\VERITAS\\NetBackup\\CurrentVersion",
					                                     "INSTALLDIR",
					                                     null);

				if (szInstallDir == null) {
					return false;
				}

				// Quotes are stripped from the policy name before it is wrapped in quotes, so it
				// stays a single argument; a null policy becomes an empty quoted argument. The
				// tool's output text is searched below.
				CreateCLIProcess("\"" + (szPolicy ?? "").Replace("\"", "") + "\" -L", szInstallDir + "NetBackup\\bin\\admincmd\\bpplsched.exe");
				string szResults = GetResultsCLIProcess();

				// exitcode, a static field, is taken as the status of the run above; any nonzero
				// value rejects the policy.
				if (exitcode == 0)
				{
					if (szSchedule != null)
					{
						// The schedule check is a plain substring search in the output, so a name
						// that is part of a longer schedule name also passes; a null schedule
						// skips this check.
						if (!szResults.Contains(szSchedule))
						{
							WriteToEventLog(EventLogEntryType.Error, ExchangeEvent.NOT_VALID_NUBA_POLICY_SCHED,
								new string[] { szPolicy, szSchedule });
							Log.Write(1, ExchangeEvent.NOT_VALID_NUBA_POLICY_SCHED,
								new string[] { szPolicy, szSchedule });
							return false;
						}
						else
						{
							Log.Write(2, ExchangeEvent.VALID_NUBA_POLICY_SCHED,
								new string[] { szPolicy, szSchedule });
						}
					}
				}
				else
				{
					WriteToEventLog(EventLogEntryType.Error, ExchangeEvent.NOT_VALID_NUBA_POLICY,
						new string[] { szPolicy });
					Log.Write(1, ExchangeEvent.NOT_VALID_NUBA_POLICY,
						new string[] { szPolicy });
					return false;
				}
				return true;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Determine if the input hostname is the local machine
		/// </summary>
		public static int IsLocalMachine(string szRemoteHostname, ref bool bLocalMachine) {

			Log.WriteLogOnly(4, "Entering IsLocalMachine...");
			// Returns 0 with bLocalMachine set, or -1 when a DNS lookup throws. A case-insensitive
			// name match is enough without any lookup.
			if (System.String.Compare(szRemoteHostname, System.Environment.MachineName, true) == 0) {
				bLocalMachine = true;
			} else {

				// The server specified is not the same as local host name
				// Check if it is an alias of local host name, if it is compare IP addresses

				try {
						Log.WriteLogOnly(4, "Check if the specified host name is an alias of local system.");
						string szHostName = Dns.GetHostName();
						Log.WriteLogOnly(4, "Local Machine's Host Name: " + szHostName);

						// Resolves the local host name to its address list, so an alias of this
						// machine can be recognised by a shared address.
						IPHostEntry lc_he_IP = Dns.GetHostEntry(szHostName);

						IPAddress[] lc_ia_ipaddr = lc_he_IP.AddressList;
						for ( int i = 0; i < lc_ia_ipaddr.Length; i++ ) {
							Log.WriteLogOnly(4, "IP Address " + i + ": " + lc_ia_ipaddr[i] );
						}

						IPHostEntry user_he_IP = Dns.GetHostEntry(szRemoteHostname);

						IPAddress[] user_ia_ipaddr = user_he_IP.AddressList;
						for ( int i = 0; i < user_ia_ipaddr.Length; i++ ) {
							Log.WriteLogOnly(4, "IP Address " + i + ": " + user_ia_ipaddr[i] );
						}

						bool bFound = false;
						for ( int i = 0; i < lc_ia_ipaddr.Length; i++ ) {
							for ( int j = 0; j < user_ia_ipaddr.Length; j++ ) {
								if ( lc_ia_ipaddr[i].ToString() == user_ia_ipaddr[j].ToString() ) {
									bFound = true;
									break;
								}
							}
							if ( bFound ) {
								break;
							}
						}

						if ( bFound ) {
							bLocalMachine = true;
							Log.WriteLogOnly(4, szRemoteHostname + " is an alias name of the local system.");
						} else {
							bLocalMachine = false;
							Log.WriteLogOnly(4, szRemoteHostname + " is not an alias name of the local system.");
						}

				} catch (System.Exception e) {
							Log.WriteLogOnly(1, "ERROR: Could not get Local Machine information for server " + szRemoteHostname + " with Exception: " + e.ToString());
							Log.Write(1, MessageIds.RME_E_NETWORK_RESOURCE, new string[] { szRemoteHostname });
							return -1;
				}
			}

			Log.WriteLogOnly(4, "Exiting IsLocalMachine - " + szRemoteHostname + bLocalMachine);
			return 0;
		}

		/// <summary>
		/// Determine the clustered node name for a given host or storage group
		/// </summary>
		public static string GetClusterNode(string szServerName, string szStorageGroup, bool bPassiveNode) {
			string szClusterName = "";

			// In passive mode the result is the passive copy's server name, or null if the group
			// is not clustered or its copy is unhealthy. Otherwise the cluster owner node is
			// returned.
			if (bPassiveNode) {

				// Check if the storage group specified is replicated
				EMSAssembly.ExchangeManagementShell ehEmsShell = new EMSAssembly.ExchangeManagementShell();
				EMSAssembly.structStorageGroup[] sgAll = ehEmsShell.GetStorageGroupDetails(szServerName, szStorageGroup);
				// A failed query returns null: the storage group cannot be checked.
				if (sgAll == null) {
					Log.Write(1, VC_Utility.VCDBA_E_CSHARP_SG_VERIFY_ERROR, new string[] { szStorageGroup });
					return null;
				}
				foreach (EMSAssembly.structStorageGroup sgOne in sgAll) {
					// Every returned storage group must report replicated as exactly Clustered;
					// the first that does not ends the method with null.
					if (sgOne.replicated == null || sgOne.replicated.CompareTo("Clustered") != 0) {
						// The storage group is not clustered
						Log.Write(1, ExchangeEvent.NOT_REPLICATED, new string[] { szServerName, szStorageGroup });
						return null;
					}
				}

				string szPassiveServerName = null;
				// The passive server name comes back through the ref argument. The return value is
				// the copy status, which must be exactly Healthy.
				string szCopyStatus = ehEmsShell.GetStorageGroupCopyPassiveNode(szServerName, szStorageGroup, ref szPassiveServerName);
				if (szCopyStatus == null || szCopyStatus.CompareTo("Healthy") != 0) {
					// The sg copy not health
					Log.Write(1, ExchangeEvent.UNHEALTHY_COPY, new string[] { szServerName, szStorageGroup });
					return null;
				}
				Log.Write(2, ExchangeEvent.HEALTHY_COPY, new string[] { szServerName, szStorageGroup });
                return szPassiveServerName;
			} else {
				// The owner name is written into szClusterName through the ref argument; a null
				// result falls back to the server name that was passed in.
				Utilities.getClusterNodeOwnerName(szServerName, ref szClusterName, ref Log);
				if (szClusterName == null)
				{
					szClusterName = szServerName;
				}

				if (szClusterName == null) {
					szClusterName = Environment.MachineName;
				}

				return szClusterName;
			}
		}

		/// <summary>
		/// Verify the drives and the ESE version and build the arguments for the replica create.
		/// </summary>
		public static int PrepareForCreate(string szServerName, string szStorageGroup,
			ref ExchangeRemoteObject ExchRemoteObject,
			string szConnectToServerName, ref string szCreateArgs,
			bool bRcSnap, ref ArrayList aDrvList, bool bSignalGUI,
			string[] args, bool bSimple, bool bTruncate, bool bForceKeepLog, ref int nInServSerialNum) {
			/*
			 * Verify VSS snap is possible
			 * We need to see if all the drives for the database are base volumes
			 * and not dynamic or spanned volumes.
			 */
			GetDriveListByExchangeStorageGroupName(szServerName, szStorageGroup, ref aDrvList);

			// A negative result is an error code. Any other value is kept as the InServ serial,
			// and a value of 0 later makes DetermineBackupServer skip the InServ check.
			nInServSerialNum = ExchRemoteObject.IsDriveBaseVolume(aDrvList);

			if (nInServSerialNum < 0) {
				// -1 and -8 have their own events; any other negative code is reported as a
				// non-local drive.
				if (nInServSerialNum == -1) {
					Log.Write(1, ExchangeEvent.REMOTE_DRIVE_ENUM_FAILURE);
				} else if (nInServSerialNum == -8) {
					Log.Write(1, ExchangeEvent.BASIC_VOLUME_FAILURE);
				} else {
					Log.Write(1, ExchangeEvent.NOT_LOCAL_DRIVE);
				}
				Log.WriteLogOnly(1, "ERROR: IsDriveBaseVolume returned an error " + nInServSerialNum);

				/*
				* Release the LOCK on the database. The destination server will attempt to
				* acquire this lock before perfoming any recovery function. So this LOCK
				* must be released if we are unable to perform the replica for any reason.
				*/
				ExchRemoteObject.UnLock();
				return -1;
			}


			// The ESE check runs only after the drive check passes. On failure the lock is
			// released here too, and the GUI is notified only for bRcSnap runs.
			if (!CheckEseVersion(ref ExchRemoteObject, szConnectToServerName))
			{
				ExchRemoteObject.UnLock();
				if (bRcSnap) {
					Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI);
				}
				return -1;
			}

			// Now build the "rmexch create ..." arguments
			szCreateArgs = "";
			// The string starts with AppendMD5Encryption's result for a fixed input, followed by
			// the create verb with the server and group quoted; for example, EX1 and SG1 give
			// create -s "EX1" -g "SG1".
			szCreateArgs = AppendMD5Encryption("zenteTraData") + " create -s \"" + szServerName + "\" -g \"" + szStorageGroup + "\"";
			// -lcr and -passive are copied through from the caller's own command line when
			// present.
			if (hasCommandLineArg(args, "-lcr"))
				szCreateArgs += " -lcr";
			if (hasCommandLineArg(args, "-passive"))
				szCreateArgs += " -passive";

			// -truncate is added only together with -nc, and -keeplog only without it, so the two
			// never appear in the same arguments.
			if (bSimple) {
				szCreateArgs += " -nc";
				if (bTruncate)
					szCreateArgs += " -truncate";
			}
			else
			{
				if (bForceKeepLog)
					szCreateArgs += " -keeplog";
			}

			return 0;

		}

		public static int DetermineBackupServer(int nInServSerialNum, ref string szBackupServer) {
			// A serial of 0 means there is no InServ to match, so the local machine is chosen
			// without reading the config file.
			if (nInServSerialNum == 0) {
				Log.WriteLogOnly(2, "Skip InServ compatibility check.");
				szBackupServer = Environment.MachineName;  // the local server
				return 0;
			}

			XmlDocument serverConfig = new XmlDocument();

			try {

				serverConfig.Load(szRepLoc+cszSERVERCONFIGFILE );

			} catch (System.Exception) {
				/*
				* The serverConfig.xml contains the file used to determine peer/primary/secondary
				* for dual backup server configurations
				*/
				Log.Write(1, ExchangeEvent.NO_CFG_FILE);
				// Without a readable config file only the local machine can qualify; -55 means it
				// has no access to this InServ.
				if (matchingInServAccess(nInServSerialNum, Environment.MachineName) == 1) {
					szBackupServer = Environment.MachineName;  // the local server
					return 0;
				}
				Log.Write(1, ExchangeEvent.INSERV_ACCESS);
				return -55;
			}
			// Order of preference is the local machine first, then the Peer entry if the file has
			// one. A matchingInServAccess result of 1 means access.
			XmlNode bserver = serverConfig.SelectSingleNode("//BackupServers/Peer");

			/*
             * Check for local access first, then for peer access
             */
			if (matchingInServAccess(nInServSerialNum, Environment.MachineName) == 1) {
				szBackupServer = Environment.MachineName;  // the local server
				return 0;
            }
			else {
				if (bserver != null && matchingInServAccess(nInServSerialNum, bserver.InnerText) == 1) {
					szBackupServer = bserver.InnerText;
					return 0;
				}
			}
			Log.Write(1, ExchangeEvent.INSERV_ACCESS_NOTAG);
			return -55;
		}


		public static int DetermineBackupServerBetweenPrim_and_Second(int nInServSerialNum, ref string szBackupServer) {

			bool bFileExists = false;
			XmlDocument serverConfig = new XmlDocument();

			// Unlike DetermineBackupServer, a missing or unreadable config file falls back to the
			// local machine with success and no InServ check.
			try {
				serverConfig.Load(szRepLoc+cszSERVERCONFIGFILE );
				bFileExists = true;
			} catch (System.Exception) {
				Log.Write(1, ExchangeEvent.NO_CFG_FILE);
				szBackupServer = Environment.MachineName;
				return 0;
			}

			if (bFileExists) {
				XmlNode bserver_p = serverConfig.SelectSingleNode("//BackupServers/Primary");

				XmlNode bserver_s = serverConfig.SelectSingleNode("//BackupServers/Secondary");

				// Both the Primary and Secondary entries must exist, even when Primary alone would
				// match; either one missing returns -1.
				if (bserver_p == null) {
					Log.Write( 1, ExchangeEvent.NO_CFG_PRIMARY );
					return -1;
				}

				if (bserver_s == null) {
					Log.Write( 1, ExchangeEvent.NO_CFG_SECONDARY );
					return -1;
				}

				// Primary is tried before Secondary. If neither has access the result is -1 and
				// szBackupServer is left unchanged.
				if (matchingInServAccess(nInServSerialNum, bserver_p.InnerText) == 1) {
					szBackupServer = bserver_p.InnerText;
					return 0;
				}
				else
				{
					if ( matchingInServAccess( nInServSerialNum, bserver_s.InnerText ) == 1 ) {
						szBackupServer = bserver_s.InnerText;
						return 0;
					}
				}
				return -1;
			}

			szBackupServer = Environment.MachineName;
			return 0;
		}

		public static int ConfigPeer( string[] args ) {
			string szNewPeerName = "";

			// Exactly one of clear, display or -bs must be present. No option, or any pair of
			// them, prints usage and returns 0, so wrong usage does not produce an error code.
			if ( !hasCommandLineArg( args, "clear" ) && !hasCommandLineArg( args, "display" ) && !hasCommandLineArg( args, "-bs" )) {
				PrintPeerUsage();
				return 0;
			}

			// functional checks: user can not clear and display or clear and add a peer (this function should either
			//                    clear, display, or add a peer).
			if (( hasCommandLineArg( args, "clear" ) && hasCommandLineArg( args, "display" ) ) ||
				( hasCommandLineArg( args, "clear" ) && hasCommandLineArg( args, "-bs" ) ) ||
				( hasCommandLineArg( args, "-bs" ) && hasCommandLineArg( args, "display" ) )) {

					PrintPeerUsage();
					return 0;
			}

			if ( hasCommandLineArg( args, "clear" ) ) {
				try
				{
					// Clearing deletes the whole config file, including any Primary and Secondary
					// entries, not only the Peer.
					File.Delete(szRepLoc + cszSERVERCONFIGFILE);
					Log.Write(2, ExchangeEvent.CLEAR_CONFIG);
				}
				catch (System.Exception)
				{
					Log.WriteLogOnly( 1, "ERROR: Could not delete the local configuration file." );
					return -1;
				}

				return 0;
            }

			bool bFileExists = false;
			XmlDocument serverConfig = new XmlDocument();

			// A failed load is silent here; it only means a new file is built from scratch further
			// down.
			try {
				serverConfig.Load( szRepLoc+cszSERVERCONFIGFILE );
				bFileExists = true;
			} catch (System.Exception) {
			}

			// check if they are just looking for info about file
			if ( hasCommandLineArg( args, "display" ) ) {
				// DisplayBackupServerConfig loads the file itself, so the document loaded above is
				// not used on this path.
				return DisplayBackupServerConfig();
			}

			// checking for the -bs parameter
			if ( hasCommandLineArgNonDashParam( args, "-bs" ) ) {
				szNewPeerName = getCommandLineArg( args, "-bs" );
			} else {
				PrintPeerUsage();
				return 0;
			}

			if (bFileExists) {
				XmlNode bserver = serverConfig.SelectSingleNode("//BackupServers/Peer");
				XmlNode oServers = serverConfig.SelectSingleNode("//BackupServers");

				// A file that holds only the Primary and Secondary entries gets a Peer entry
				if (bserver == null && oServers != null) {
					// Appending under the existing BackupServers element keeps the Primary and
					// Secondary entries when the file is saved.
					bserver = oServers.AppendChild(serverConfig.CreateElement("", "Peer", ""));
				}

				// we found the "Peers" tab in the file
				if (bserver != null) {

					// check if they tried to assign the same peer server as they currently have
					if ( string.Compare( bserver.InnerText, szNewPeerName, true ) == 0 ) {
						// The match ignores case, so a new name that differs only in case is
						// reported as already set and is not saved.
						Log.Write(2, ExchangeEvent.PEER_IS_ALREADY_SET, new string[] { szNewPeerName });
						return 0;
					}
					else {
						bserver.InnerText = szNewPeerName;
						try
						{
							serverConfig.Save(szRepLoc + cszSERVERCONFIGFILE);
						}
						catch (System.Exception)
						{
							// This save failure goes to the console and returns -1; a successful
							// update returns 0 without logging CONFIG_PEER.
							Console.WriteLine( "Unable to configure peer server." );
							return -1;
						}
					}
				}
				else
				{
					Log.WriteLogOnly( 1, "ERROR: Failed to retrieve peer information" );
					return -1;
				}
			} else {

				// get the first node in the document
				XmlNode oDeclaration = serverConfig.CreateNode(XmlNodeType.XmlDeclaration, "", "");
				serverConfig.AppendChild(oDeclaration);

				// create the "BackupSever" tag and append it
				XmlElement oRoot1 = serverConfig.CreateElement("", "BackupServers", "");
				serverConfig.AppendChild(oRoot1);

				// create the "Peer" tag and child text.
				// this will then append inside the "BackupServer" tag
				XmlElement oRoot2 = serverConfig.CreateElement("", "Peer", "");
				XmlText oBackupServer = serverConfig.CreateTextNode( szNewPeerName );

				oRoot2.AppendChild(oBackupServer);
				// Item(1) is the BackupServers element because the declaration was appended first
				// at index 0, so the order of the two AppendChild calls above matters.
				serverConfig.ChildNodes.Item(1).AppendChild(oRoot2);

				try
				{
					serverConfig.Save(szRepLoc+cszSERVERCONFIGFILE);
				}
				catch (System.Exception)
				{
					Log.Write(1, ExchangeEvent.ERROR_SAVE_CFG);
					return -1;
				}

				Log.Write(2, ExchangeEvent.CONFIG_PEER, new string[] { szNewPeerName });
				return 0;
			}
			return 0;
		}

		/// <summary>
		/// Display the backup server configurations
		/// </summary>
		static int DisplayBackupServerConfig() {

			bool bFileExists = false;
			XmlDocument serverConfig = new XmlDocument();

			try {
				Log.WriteLogOnly(5, "Loading file "+szRepLoc+cszSERVERCONFIGFILE+" in DisplayBackupServerConfig.");
				serverConfig.Load(szRepLoc+cszSERVERCONFIGFILE );
				bFileExists = true;
			} catch (System.Exception) {
			}

		    if (bFileExists) {
				XmlNode xe = serverConfig.SelectSingleNode("//BackupServers/Peer");
				// A file without a Peer entry prints nothing and still returns 0; only a missing
				// or unreadable file prints the setup hint.
				if ( xe != null ) {
					Console.WriteLine( "Peer Backup Server: " + xe.InnerText );
			    }
			}
			else {
				Console.WriteLine("\nYour server settings are currently undefined.");
				Console.WriteLine("\nPlease run: [rmexch peer -bs serverName] to define your peer backup server.\n");
			}
			return 0;
		}

		/// <summary>
		/// Get the InServ number by the inserv tag in the vcdba xml.
		///
		/// If the inserv tag does not exist, get it from the registry.
		/// </summary>
		static int GetInServSerial(string szServer, string szStorageGroup, string szTimestamp) {

			Log.WriteLogOnly(4, "Entering GetInServSerial...");

			XmlDocument xDoc = new XmlDocument();
			try {
				// The per-backup XML sits under szRepLoc in server, group and timestamp folders;
				// for example, EX1, SG1 and T give EX1\SG1\T\SG1.xml.
				xDoc.Load(szRepLoc+szServer+"\\"+szStorageGroup+"\\"+szTimestamp+"\\"+szStorageGroup+".xml");
			} catch (System.Exception es) {
				Log.Write( 1, ExchangeEvent.NO_VCDBA_XML, new string[] { szServer, szStorageGroup, szTimestamp } );
				Log.WriteLogOnly( 1, "ERROR: Exception:" + es.ToString());
				return -1;
			}

			try {
				XmlNode inserv_node = xDoc.SelectSingleNode("//CVcdbaVCData/InServSerial");
				int iInservSerial = -1;

				if (inserv_node != null) {
					String szInServ = inserv_node.InnerText;
					// Parsed as base 10; non-numeric text throws and is caught by the outer
					// handler, which returns -1.
					iInservSerial = Convert.ToInt32(szInServ, 10);
				}
				// A missing node and a serial of 0 both fall back to the registry default.
				if (inserv_node == null || iInservSerial == 0) {

					Log.WriteLogOnly(1, "NOTICE: Couldn't retrieve VC InServ Serial information, using default value from registry.");

					// try to get the default id from the registry
					const string cszREGISTRY_INSERVID = "HKEY_LOCAL_MACHINE\\SOFTWARE\\ZENTETRA\\HWPRV\\InServConfig\\";
					try {
						string szInServ = (string)
							Registry.GetValue(cszREGISTRY_INSERVID, "InServID", null);

						// A missing registry value yields null, which Convert.ToInt32 turns into
						// 0, so the method returns 0 in that case. Text that cannot be parsed
						// throws and returns -1.
						iInservSerial = Convert.ToInt32(szInServ, 10);

					} catch (System.Exception es) {
						Log.WriteLogOnly( 1, "Exception: Couldn't open local registry key - " + es.ToString());
						return -1;
					}
				}

				// The result is the serial number, or -1 when loading, reading or converting
				// fails.
				return iInservSerial;
			}
			catch (System.Exception)
			{
				Log.WriteLogOnly( 1, "ERROR: Failed to convert the InServSerial number." );
				Log.Write(1, ExchangeEvent.UNABLE_TO_CONVERT_INSERV);
				return -1;
			}

		}
	}
}
