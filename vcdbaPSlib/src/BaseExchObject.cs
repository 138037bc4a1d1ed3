/*
 * Manages virtual-copy snapshots for storage groups on this host: it checks that remote-copy
 * volumes are ready, runs the external vcdba.exe tool and coordinates it through named events, and
 * enforces the per-group retention policy in an on-disk repository. Paths come from registry
 * values read in the constructor and by static helpers. The repository holds one folder per server
 * and storage group, with one timestamp-named child per copy. PolicyCheck and SyncDeleteOldVCs
 * compare each copy's serial in its XML file with a reference serial, then order the copies by a
 * rearranged folder name. Snapshot creation uses CreateCLIProcess and then StartCreate, which
 * blocks until FinishCreate or process exit releases it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Xml;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using RcUtilWrap;


namespace vcdbaPSlib
{
	public class BaseExchObject
	{
        /// <summary>
        /// Hard cap on copies that match the current serial: once PolicyCheck finds this many or
        /// more, it returns -2, whatever the policy's own limit.
        /// </summary>
        private static int max_policy_vc_cnt = 500;
		public XmlDocument TestXML;
		public DirectoryInfo basedirectory, tempDirectory;
		/// <summary>
		/// Name of the cross-process event that FinishCreate(true) sets; initiateSYNCEvents opens
		/// or creates it in slot 0 of ewh.
		/// </summary>
		private const string cszREADY = "ZENTETRAReady";
		/// <summary>
		/// Name of the event that FinishCreate(false) sets; it lives in slot 1 of ewh.
		/// </summary>
		private const string cszFAIL = "ZENTETRAFailed";
		/// <summary>
		/// Stays -1 until GetResultsCLIProcess records the child's real exit code.
		/// </summary>
		private int exitcode = -1;
		private string result;
		private int vcdbaprocessid;
		private ProcessStartInfo startinfo;
		private bool locked;
		private DateTime starttime, exittime;
		private TimeSpan processtime;
		public Process vcdba;
		public string szRemoteRepLoc, szLogLoc, szRemoteHWPRVLoc;
		public Logger Log;
		private bool bCallBackComplete;
		/// <summary>
		/// The decoder is stateful, so a multi-byte UTF-8 character split across two 1024-byte
		/// reads in ReadCallBack is still decoded correctly.
		/// </summary>
		private Decoder StreamDecode = Encoding.UTF8.GetDecoder();
		private const int BUFFER_SIZE = 1024;
		private Byte[] BufferRead = new Byte[BUFFER_SIZE];
		/// <summary>
		/// Static, so every instance in the process shares it. Slot 0 is the ready event, slot 1
		/// the failure event and slot 2 the child process handle; StartCreate waits on all three at
		/// once.
		/// </summary>
		public static EventWaitHandle[] ewh;
		const string cszRM_KEY = @"Software\ZENTETRA\RM_Exchange";
        /// <summary>
        /// Named mutex handle kept between LockMutex and UnlockMutex.
        /// </summary>
        private static Mutex m;



		/// <summary>
		/// Reads the repository, log and HWPRV install paths from the registry before creating and
		/// initialising the logger, so the other methods can use them at once.
		/// </summary>
		public BaseExchObject()
		{
			// getRepositoryLocation appends "Repository\\" to the RepPath value. Every repository
			// path built later is this prefix followed by server, group and timestamp segments.
			szRemoteRepLoc = getRepositoryLocation();
			szLogLoc = getLogLocation();
			// Null when the InstallDir value is absent.
			szRemoteHWPRVLoc = (String) Registry.GetValue (@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\HWPRV", "InstallDir", null);
			Log = new Logger("RMServerWrapper", null, false, (10*1024*1024));
			Log.Init();
		}

		public void setProcessID(int iPID)
		{
			Log.setProcessID(iPID);
		}

		/// <summary>
		/// Finds the remote-copy group that contains the named volume and returns the group name
		/// through the ref argument. Returns false when remote copy is unlicensed or no group holds
		/// the volume.
		/// </summary>
		public bool getRCGroupNameByVvName(ref string sRCGroupName, string sVvName)
		{
			StringBuilder sServerName = new StringBuilder();
			StringBuilder sUserName = new StringBuilder();
            ArrayList targetvvlist = new ArrayList();

			RcUtilWrapper rcutilV2 = new RcUtilWrapper(1, "","");
            rcutilV2.SetRetryTimeOut(120); // two minutes
			if ( rcutilV2.CheckRCLicense() != 0 )
			{
				Log.Write(1,"Remote copy is not licensed.");
				return false;
			}
			// Group data is reloaded before the search so the lookup reflects the current group
			// membership.
			rcutilV2.ReloadRCGroupInformation();

			if ( rcutilV2.SearchRCGroupNameByVVMember( sVvName, 0, ref sRCGroupName ) == true )
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Fills arrTargetVvList with the target volumes of the named group. It follows the same
        /// license check and reload steps as getRCGroupNameByVvName.
        /// </summary>
        public bool getTargetRCVvListByGroupName(string sRCGroupName, ref System.Collections.ArrayList arrTargetVvList)
        {
            StringBuilder sServerName = new StringBuilder();
            StringBuilder sUserName = new StringBuilder();


            RcUtilWrapper rcutilV2 = new RcUtilWrapper(1, "", "");
            rcutilV2.SetRetryTimeOut(120); // two minutes;
            if (rcutilV2.CheckRCLicense() != 0)
            {
                Log.Write(1, "Remote copy is not licensed.");
                return false;
            }
            rcutilV2.ReloadRCGroupInformation();

            if (rcutilV2.QueryTargetVvListByRCGroup(sRCGroupName, ref arrTargetVvList) == true)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Passes the drive list straight to the wrapper and returns its integer result unchanged.
		/// No license check is made here.
		/// </summary>
		public int IsDriveBaseVolume(ArrayList aDrvList)
		{
			Log.Write(5, "Entered IsDriveBaseVolume");
	
			RcUtilWrapper rcutilV2 = new RcUtilWrapper(1, "","");
			return rcutilV2.IsDriveBaseVolume( aDrvList );
		}

		/// <summary>
		/// Returns true only when every listed drive maps to a volume, the first volume's
		/// remote-copy group is found, that group contains exactly the volumes validated by the
		/// wrapper, and the group state reads SYNCED. The group name comes back through the ref
		/// argument even when a later check fails.
		/// </summary>
		public bool IsRcReadyToSync(ArrayList aDrvList, ref string sRCGroupName)
		{
			StringBuilder sServerName = new StringBuilder();
			StringBuilder sUserName = new StringBuilder();
			ArrayList aVvNameList = new ArrayList();
            ArrayList targetvvlist = new ArrayList();

			RcUtilWrapper rcutilV2 = new RcUtilWrapper(1, "","");
			if ( rcutilV2.CheckRCLicense() != 0 )
			{
				Log.Write(1,"Remote copy is not licensed.");
				return false;
			}

			Log.Write(1, "1\n");
			rcutilV2.ReloadRCGroupInformation();

			if ( rcutilV2.GetVvNameListByDriveList( aDrvList, ref aVvNameList ) == true )
			{
				Log.Write(1, "2\n");
				if (aVvNameList.Count > 0)
				{
                    Log.Write(1, "3\n");
					// Only the first volume picks the group; ValidateVvBasedVolByRCGroup then
					// checks the whole list against that group.
					object vVvName = aVvNameList[0];
                    Log.Write(1, "4\n");
					if(rcutilV2.SearchRCGroupNameByVVMember(vVvName.ToString(), 0, ref sRCGroupName) == true)
					{
                        Log.Write(1, "5\n");
                        if (rcutilV2.ValidateVvBasedVolByRCGroup(sRCGroupName, aVvNameList) == true)
                        {
                            Log.Write(1, "6\n");

                            string sRCGroupState = "";
                            // If this status query itself returns false, the state is never
                            // compared and execution reaches the final return true.
                            if (rcutilV2.QueryRCGroupStatus2(sRCGroupName, 1, ref sRCGroupState) == true)
                            {
                                // ToUpper makes the comparison case-insensitive, so "Synced" or
                                // "synced" also pass.
                                Log.Write(1, "7\n");
                                // synced is the expected state for a group
                                if (sRCGroupState.ToUpper().CompareTo("SYNCED") != 0)
                                {
                                    Log.Write(1, "Remote copy is not ready for sync.\n");
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            // Logs each volume name to help diagnose a drive list that does not
                            // match the group's members.
                            for (int j = 0; j < aVvNameList.Count; j++)
                            {
                                object vTgtVvName = aVvNameList[j];
                                Log.Write(3, "Vv name for the specified storage group:" + vTgtVvName.ToString() + "\n");
                            }
                            Log.Write(1, "volume list mismatch the RC group volumes.\n");
                            return false;
                        }
					}
					else
					{
						Log.Write(1, "Unable to locate a RC group for the volumes.\n");
						return false;
					}
				}
				else
				{
					Log.Write(1, "No volume is found on InServ for corresponding drives.\n");
					return false;
				}
			}
			else
			{
				Log.Write(1, "Not all volumes are ZENTETRA disks.\n");
				return false;
			}
			return true;
		}

        public bool TestConnection()
        {
            Log.Write(3, "Client connected.");
            return true;
        }

		/// <summary>
		/// Writes the content to a new system temp file and returns its path. The file stays on
		/// disk until something deletes it, for example RemoveFile.
		/// </summary>
		public string CreateTemporaryPasswdPath(string sFileContent)
		{
			string sTmpFile = Path.GetTempFileName();
			if (false == PutFile(sFileContent, sTmpFile)) return null;
			else return sTmpFile;
		}

		/// <summary>
		/// TestXML is replaced before the existence check, so after a failed load GetXML returns
		/// the OuterXml of an empty document, which is an empty string.
		/// </summary>
		public bool Load(string file)
		{
			TestXML = new XmlDocument();
			try
			{
				if (File.Exists(file))
				{
					Log.Write(3,"Loading file " + file);
					TestXML.Load(file);
					return true;
				}  else {
					Log.Write(1,"File "+file+" does not exist.");
					return false;
				}
			} catch (Exception ex){ 
				Log.Write(1,"Failed to load " + file + " Error: " + ex.ToString()); 
			}
			return false;
		}

		/// <summary>
		/// Returns null when the file is missing. Read errors on an existing file propagate to the
		/// caller.
		/// </summary>
		public string LoadFile(string file)
		{
			if(File.Exists(file))
			{
				Log.Write(3,"Loading file " + file);
				return File.ReadAllText(file);
			}
			return null;
		}

		/// <summary>
		/// Requires an earlier Load; otherwise TestXML is null.
		/// </summary>
		public string GetXML()
		{
			return TestXML.OuterXml;
		}

		/// <summary>
		/// Overwrites the target file. Write errors are thrown rather than returned, so the result
		/// is true whenever the method returns.
		/// </summary>
		public bool PutXML(string szXML, string szFilename)
		{
			Log.Write(3,"Writing XML to file: " + szFilename);
			File.WriteAllText(szFilename, szXML);
			return true;
		}

		public bool PutFile(string szFileContent, string szFilename)
		{
			Log.Write(3,"Writing content to file: " + szFilename);
			File.WriteAllText(szFilename, szFileContent);
			return true;
		}

		/// <summary>
		/// Returns the FileVersion string of the ESE.dll found by Utilities.getExchangeESEPath. It
		/// returns null when no path is found, the file is missing or any exception occurs, and
		/// logs a reason in each case.
		/// </summary>
		public string GetExchangeESEVersion()
		{
            Log.Write(3, "Getting ese path.");
			try
			{
                string eseliblocation = Utilities.getExchangeESEPath();
                if (eseliblocation == null)
                {
                    Log.Write(1, "Recovery Manager did not find Exchange tools installation on this machine, please install it first before running.");
                    return null;
                }

                if (!File.Exists(eseliblocation))
                {
                    Log.Write(1, "Recovery Manager did not find a necessary Exchange component ESE.dll.  Re-installing Exchange tools installation may fix this problem.");
                    return null;
                }

                FileVersionInfo eseversion = FileVersionInfo.GetVersionInfo(eseliblocation);

                if (eseversion != null)
                    return eseversion.FileVersion;

                return null;
			}
			catch (Exception ex)
			{	Log.Write(1,"Exception thrown while getting ESE version: " + ex.ToString()); return null;
			}
		}

		/// <summary>
		/// Constructing DirectoryInfo does not require the folder to exist, so this fails only on
		/// an invalid path. DirectoryExists performs the actual existence check.
		/// </summary>
		public bool LoadDirectory( string dirpath )
		{
			try 
			{
				basedirectory = new DirectoryInfo(dirpath);
				Log.Write(3,"Loaded directory." + dirpath);
			} 
			catch (Exception ex) 
			{
				Log.Write(1,"Could not load directory " + dirpath + " because " + ex.Message);		
				return false;
			}
			return true;
		}

		/// <summary>
		/// Ignores every error, including a file that is locked or missing.
		/// </summary>
		public void RemoveFile(string sFilePath)
		{
			try
			{
				File.Delete(sFilePath);
			}
			catch (Exception){}
		}

		/// <summary>
		/// Deletes recursively and ignores every error, so a partial delete is not reported.
		/// </summary>
		public void RemoveDirectory(string sFolderName)
		{
			try
			{
				Directory.Delete(sFolderName, true);
			}
			catch (Exception){}
		}

		/// <summary>
		/// Returns true when the folder already exists and false only when the create throws.
		/// </summary>
		public bool CreateDirectory(string sFolderName)
		{
			try
			{
				if (!Directory.Exists(sFolderName)) {Directory.CreateDirectory(sFolderName);}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public bool LoadTempDirectory( string dirpath )
		{
			try 
			{
				tempDirectory = new DirectoryInfo(dirpath);
				Log.Write(3,"Loaded directory: - " + dirpath );
			}
			catch (Exception ex) 
			{
				Log.Write(1,"Could not load directory " + dirpath + " because " + ex.Message);		
				return false;
			}
			return true;
		}

		/// <summary>
		/// LoadDirectory must run first; basedirectory is null until then.
		/// </summary>
		public bool DirectoryExists()
		{
			return basedirectory.Exists;
		}
		
		/// <summary>
		/// Starts vcdba.exe with the given arguments, then blocks until FinishCreate signals
		/// success or failure from elsewhere, or until the child exits. Returns 0 on success, -1 on
		/// event setup failure, a missing process or a failure signal, -2 if the process ends
		/// first, and 1 if an exception occurs.
		/// </summary>
		public int StartCreate(string args)
		{
			int iRet = 1;	// VCDBA_FAIL default
			try 
			{
				Log.Write(3,"ExchangeObject Started.");
				// The events are reset or created before the child starts, so a signal left over
				// from an earlier run cannot end this wait early.
				if (initiateSYNCEvents())
				{
					CreateCLIProcess(args);
				}
				else
				{
					return -1;
				}

				if ( vcdba == null ) { return -1; }

				Log.Write(3,"created process event wait handle.");
				ewh[2] = new EventWaitHandle(false,EventResetMode.AutoReset);
				Log.Write(3,"creating SafeWaitHandle...");
				// ownsHandle is false, so the Process object keeps ownership of the handle; the
				// wait handle only watches the handle for process exit.
				ewh[2].SafeWaitHandle = new SafeWaitHandle(vcdba.Handle,false);
				
				Log.Write(3,"Wait on event handle now" );
				// WaitAny returns the lowest index among the signalled handles, so a success
				// signal raised together with process exit still reports 0.
				int iWaitSignal = WaitHandle.WaitAny(ewh);					

				if ( iWaitSignal == WaitHandle.WaitTimeout ) {
					Log.Write(3,"Wait timed out.");  
				} else if (iWaitSignal == 0) { 
					Log.Write(3,"Snapshot create - signal Success!"); 
					iRet = 0; // VCDBA_SUCCESS
				} else if (iWaitSignal == 1) { 
					Log.Write(3,"Snapshot failed - signal Failed.");
					return -1;
				} else if (iWaitSignal == 2) {
					Log.Write(3,"Create process terminated - not successful.");
					return -2;
				}
				// Clearing slot 2 drops the reference to the wrapped process handle before the
				// next run. The return paths above leave it set.
				ewh[2] = null;
				Log.Write(3,"Cleared ewh2, exitting try area.");

			}
			catch (Exception cwhe)
			{
				Log.Write(1, "Exception caught" + cwhe.ToString() );
			}

			Log.Write(3,"Create snapshot return code: " + iRet.ToString());

			return iRet;
		}

		/// <summary>
		/// Releases a StartCreate waiting in this process: true sets the ready event and false sets
		/// the failure event. Returns true only on the success path; exceptions, such as slots not
		/// yet initialised, are written to the console.
		/// </summary>
		public bool FinishCreate(bool bSuccess)
		{
			bool bRet = false;
			try
			{
				if (bSuccess)			
				{
					Log.Write(3,"Setting event success for snapshot create process.");
					ewh[0].Set();
					bRet = true;
				}
				else
				{
					Log.Write(3,"Setting event failure for snapshot create process.");
					ewh[1].Set();
				}
			}catch (Exception fce){ Console.WriteLine(fce.ToString()); }
			return bRet;
		}

		/// <summary>
		/// Starts vcdba.exe from the search path without a window, with stdout and stderr
		/// redirected. It records the process id, start time and start info for the getters. Stderr
		/// is read asynchronously; stdout is left for GetResultsCLIProcess or
		/// GetOnelineCLIProcessOutput.
		/// </summary>
		public void CreateCLIProcess(string args)
		{
			vcdba = new Process();
			vcdba.StartInfo.UseShellExecute = false;
			vcdba.StartInfo.FileName = "vcdba.exe";
			vcdba.StartInfo.Arguments = args;
			vcdba.StartInfo.CreateNoWindow = true;
			vcdba.StartInfo.RedirectStandardOutput = true;
			vcdba.StartInfo.RedirectStandardError = true;
			vcdba.EnableRaisingEvents = true;
			vcdba.Start();
			vcdba.BeginErrorReadLine();
			vcdbaprocessid = vcdba.Id;
			starttime = vcdba.StartTime;
			startinfo = vcdba.StartInfo;
		}

		/// <summary>
		/// Gives the caller a wait handle that becomes signalled when the child exits. The Process
		/// object still owns the underlying handle.
		/// </summary>
		public void GetCLIProcessHandle(ref EventWaitHandle hEventHandle)
		{
			hEventHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
			hEventHandle.SafeWaitHandle = new SafeWaitHandle(vcdba.Handle, false);
		}

		/// <summary>
		/// Stdout is read to the end before WaitForExit, so a child that fills the pipe buffer
		/// cannot block while this side waits for it to exit.
		/// </summary>
		public void GetResultsCLIProcess()
		{
			result = vcdba.StandardOutput.ReadToEnd();
			vcdba.WaitForExit();
			exitcode = vcdba.ExitCode;
			exittime = vcdba.ExitTime;
			processtime = vcdba.TotalProcessorTime;
		}

		/// <summary>
		/// Runs on a thread-pool thread for each completed stdout read. It appends the decoded text
		/// to result and issues the next read unless the marker text has appeared. A zero-byte read
		/// means the stream has ended and sets bCallBackComplete.
		/// </summary>
		private void ReadCallBack(IAsyncResult asyncResult) 
		{
			int iBytes = vcdba.StandardOutput.BaseStream.EndRead(asyncResult);
			if (iBytes > 0) 
			{
				// UTF-8 decoding produces no more characters than input bytes, plus any
				// carried-over state, so a buffer of BUFFER_SIZE characters holds one read.
				char[] s = new Char[BUFFER_SIZE];
				int iChars = StreamDecode.GetChars(BufferRead, 0, iBytes, s, 0); 
				if (iChars > 0) 
				{
					result += new string(s, 0, iChars);

					if (result.Contains("Waiting for process signal.....")) 
					{ 
						return; 
					}
				}
				vcdba.StandardOutput.BaseStream.BeginRead(BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), null);
			}
			else
				bCallBackComplete = true;
		}

		/// <summary>
		/// Resets the shared result and completion flag, starts the first asynchronous read, then
		/// polls every 100 ms. It returns once the output contains the marker or stdout reaches its
		/// end, and waits indefinitely if neither happens.
		/// </summary>
		public string GetOnelineCLIProcessOutput()
		{
			result = "";
			bCallBackComplete = false;

			vcdba.StandardOutput.BaseStream.BeginRead(BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), null);

			while (true) 
			{
				if (result.Contains( "Waiting for process signal.....") || bCallBackComplete) 
				{ 
					return result; 
				}
				Thread.Sleep(100);
			}
		}

		public int GetVcdbaProcessID()
		{
			Log.Write(1, "Request for vcdba process id:" + vcdbaprocessid.ToString());
			return vcdbaprocessid;
		}

		/// <summary>
		/// Returns -1 until GetResultsCLIProcess has run.
		/// </summary>
		public int getexit()
		{
			Log.Write(1,"Request for exit code."+exitcode.ToString());
			return exitcode;
		}

		public string getresult()
		{
			Log.Write(1,"Request for result."+result);
			return result;
		}

		/// <summary>
		/// CreateCLIProcess must run first; until then startinfo is null and the ToString call
		/// throws.
		/// </summary>
		public ProcessStartInfo getstartinfo()
		{
			Log.Write(1,"Request for start info."+startinfo.ToString());
			return startinfo;
		}

		public DateTime getstarttime()
		{
			return starttime;
		}

		public DateTime getexittime()
		{
			Log.Write(1, "Request for exit time." + exittime.ToString());
			return exittime;
		}

		public TimeSpan getprocesstime()
		{
			return processtime;
		}

		/// <summary>
		/// Deletes the folder for one copy, Repository\server\group\timestamp, recursively. It
		/// returns false for any null argument or a path that resolves outside the repository, and
		/// true even if the folder did not exist. Delete errors propagate.
		/// </summary>
		public bool CleanRepository(string ExchangeServer, string StorageGroup, string Timestamp)
		{
			if (ExchangeServer == null) { return false; } 
			if (StorageGroup == null) { return false;}
			if (Timestamp == null) { return false;}
			string sTimePath = szRemoteRepLoc + ExchangeServer + "\\" + StorageGroup + "\\" + Timestamp;
			if (!IsInsideRepository(sTimePath)) { return false; }
			DirectoryInfo dtime = new DirectoryInfo(sTimePath);
			if (dtime.Exists) { dtime.Delete(true);}
			return true;
		}

		/// <summary>
		/// Normalises both paths and tests for a prefix, ignoring case. For example, a base of
		/// C:\R\Repository\ and a path of C:\R\Repository\s\..\..\x resolve to C:\R\x, which fails
		/// the test. The separator added to the base keeps a sibling such as C:\R\RepositoryX out,
		/// and the base folder itself also fails.
		/// </summary>
		private bool IsInsideRepository(string sPath)
		{
			string sSep = Path.DirectorySeparatorChar.ToString();
			string sBase = Path.GetFullPath(szRemoteRepLoc);
			if (!sBase.EndsWith(sSep)) { sBase += sSep; }
			string sFull = Path.GetFullPath(sPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Fills slots 0 and 1 of a new ewh array with the ready and failure events, auto-reset and
		/// unsignalled. Each event is opened and reset if it exists, or created otherwise. Returns
		/// false if a reset fails or if another process creates the event between the open attempt
		/// and the create.
		/// </summary>
		private bool initiateSYNCEvents()
		{
			bool bCreated = false;
			ewh = new EventWaitHandle[3];
			
			try
			{
				Log.Write(3,"Opening event...");
				ewh[0] = System.Threading.EventWaitHandle.OpenExisting(cszREADY);
				if (false == ewh[0].Reset())
				{
					Log.Write(2,"Couldn't reset event 1.");
					return false;
				}
				Log.Write(3,"Opened event.");
			}
			catch (WaitHandleCannotBeOpenedException)
			{
				Log.Write(3,"Named event does not exist.");
				bCreated = true;
			}
			catch (UnauthorizedAccessException ex) { Log.Write(3,"Unauthorized access: " + ex.Message); }
			
			if (bCreated)
			{
				// bCreated is reused as the out flag: false here means the name already existed
				// when the create ran.
				ewh[0] = new EventWaitHandle(false,EventResetMode.AutoReset, cszREADY, out bCreated);
				if (true == bCreated && true == ewh[0].Reset()) { Log.Write(3,"Created and resetted the named event."); }
				else {
					Log.Write(3,"Unable to create or reset the event."); return false;
				}
			}

			bCreated = false;
			try
			{
				Log.Write(3,"Opening event...");
				ewh[1] = System.Threading.EventWaitHandle.OpenExisting(cszFAIL);
				Log.Write(3,"Opened event.");
				if (false == ewh[1].Reset())
				{
					Log.Write(3,"Unable to reset 2nd event."); return false;
				}
			}
			catch (WaitHandleCannotBeOpenedException)
			{	Log.Write(3,"Named event does not exist.");	bCreated = true; }
			catch (UnauthorizedAccessException ex)
			{	Log.Write(3,"Unauthorized access: " + ex.Message); }

			if (bCreated)
			{
				ewh[1] = new EventWaitHandle(false,EventResetMode.AutoReset, cszFAIL, out bCreated);
				if (true == bCreated && true == ewh[1].Reset()) { Log.Write(3,"Created and resetted the named event."); }
				else {
					Log.Write(3,"Unable to create or reset the event."); return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Always returns true and takes no lock; UnLock likewise does nothing.
		/// </summary>
		public bool	Lock()
		{
			return true;
		}

		public void UnLock()
		{	
		}

		private void UnlockMutex()
		{
			m.ReleaseMutex();
		}

		/// <summary>
		/// Opens the named mutex, or creates it owned by this thread with an ACL that denies
		/// Synchronize and Modify to the current user and allows reading and changing permissions.
		/// On access denied it reopens with permission rights, swaps the Deny rule for an Allow
		/// rule and opens again. When it did not create the mutex, it polls it once without
		/// blocking.
		/// </summary>
		private bool LockMutex()
		{
            bool bCreateMutexWorked = false;
            bool bMutexInitFailed = false;
            bool bMutexAccessDenied = false;

			try 
			{ 
				m = Mutex.OpenExisting("ZENTETRAIncLOCK");	
			}
			catch (WaitHandleCannotBeOpenedException) 
			{ 
				Log.Write(1,"Initiate import wait...");
				bMutexInitFailed = true;
			}
			catch (UnauthorizedAccessException) 
			{ 
				Log.Write(1,"Acquiring access...");
				bMutexAccessDenied = true;
			}
			
			if (bMutexInitFailed)
			{
                string l_systemName = Environment.UserDomainName + "\\" + Environment.UserName;

                MutexSecurity mSec = new MutexSecurity(); 

				MutexAccessRule mAR = new MutexAccessRule(l_systemName , MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Deny); 
                mSec.AddAccessRule(mAR);
				mAR = new MutexAccessRule (l_systemName, MutexRights.ReadPermissions | MutexRights.ChangePermissions, AccessControlType.Allow); 
                mSec.AddAccessRule(mAR);

                m = new Mutex(true,"ZENTETRAIncLOCK",out bCreateMutexWorked, mSec);

				if (bCreateMutexWorked)
					Log.Write(1,"Initiated import wait.");
				else
				{
					Log.Write(1,"ERROR: Could not initiate wait."); return false;
				}
			}
			else if (bMutexAccessDenied)
			{
				try
				{		
                    m = Mutex.OpenExisting("ZENTETRAIncLOCK", MutexRights.ReadPermissions | MutexRights.ChangePermissions);
					MutexSecurity mSec = m.GetAccessControl();
                    string l_systemName = Environment.UserDomainName + "\\" + Environment.UserName;

					MutexAccessRule mAR = new MutexAccessRule(l_systemName, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Deny); 

					mSec.RemoveAccessRule(mAR);

					mAR = new MutexAccessRule (l_systemName, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow); 

					mSec.AddAccessRule(mAR);

					m.SetAccessControl(mSec);

					m = Mutex.OpenExisting("ZENTETRAIncLOCK");
				}
				catch (UnauthorizedAccessException ex) { Log.Write(1,"ERROR: Unable to change mutex permissions: " + ex.Message); return false; }
			}

			if (!bCreateMutexWorked)
			{
				try 
				{
					Log.Write(1,"Attempt to acquire mutex.");
					// A zero timeout makes this a non-blocking attempt.
					if (m.WaitOne(0,false)) 
					{	Log.Write(1,"Couldn't acquire mutex lock."); return true; }
					else
					{
						Log.Write(1,"Acquired mutex lock.");
						return false;
					}
				}	
				catch (UnauthorizedAccessException ex) 
				{
					Log.Write(1,"ERROR: Unauthorized access: " + ex.Message);  
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Concatenating a null registry value yields just the suffix, so the result is never null.
		/// It is a relative path when the value is absent.
		/// </summary>
		static string getRepositoryLocation()
		{
			return ((String) Registry.GetValue (@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange", "RepPath", null)) + "Repository\\";
		}

		static string getLogLocation()
		{
			return ((String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange", "InstallPath", null)) + "Log\\";
		}

		/// <summary>
		/// Returns 1 when a subkey under the HWPRV InServConfig key parses as a decimal equal to
		/// the given serial, 0 when none matches, and -1 when the key is missing or any subkey name
		/// before a match fails to parse, since the exception ends the scan.
		/// </summary>
		public int matchingInServAccess(int nPSInServSerial)
		{
			string cszHWPRV_CONFIG = @"SOFTWARE\ZENTETRA\HWPRV\InServConfig\";
			Log.Write(5 ,"Matching InServSerial " + nPSInServSerial + ".");
			try 
			{
				RegistryKey HWPRVKey = Registry.LocalMachine.OpenSubKey(cszHWPRV_CONFIG);
				if ( HWPRVKey == null ) {  return -1; }
				Log.Write(1,"There are " + HWPRVKey.SubKeyCount.ToString() + " subkeys under " + HWPRVKey.Name);
				string[] subKeyNames = HWPRVKey.GetSubKeyNames();
				foreach (string sTemp in subKeyNames)
				{
					if (nPSInServSerial == Convert.ToInt32(sTemp, 10)) 
					{
						HWPRVKey.Close();
						return 1;
					}
				}
				HWPRVKey.Close();
			}
			catch (Exception ex) 
			{ 
				Log.Write(1,"Error in matchingInservAccess: " + ex.ToString()); 
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Trims the copies of one storage group down to the policy limit. The serial of the named
		/// copy is the reference; folders with any other serial are left alone, and the rest are
		/// sorted oldest-first by FileInfoNameComparer and deleted from the front. Errors are
		/// logged only, and the result is always 0.
		/// </summary>
		public int SyncDeleteOldVCs (string szServerName, string szStorageGroup, string szTimestamp)
		{	
			Log.WriteLogOnly (3, "SyncDeleteOldVCs " + szServerName + "//" + szStorageGroup + "//" + szTimestamp);

			try
			{
				// Throws if that copy's XML file is missing; the catch below then ends the whole
				// trim before anything is deleted.
				int nMainInServSerial = GetInServSerial(szServerName, szStorageGroup, szTimestamp);

				string sGroupPath = szRemoteRepLoc + szServerName + "\\" + szStorageGroup;
				if (!IsInsideRepository(sGroupPath))
				{
					Log.WriteLogOnly (1, "Storage group path is outside the repository: " + sGroupPath);
					return 0;
				}
				DirectoryInfo dInfo = new DirectoryInfo(sGroupPath);
				ArrayList dirs = new ArrayList(dInfo.GetDirectories());

				// Ignore directories we didn't create.
				for (int i=0; i<dirs.Count; i++)
				{
					// After a removal, i-- makes the loop recheck the element that shifted into
					// slot i.
					DirectoryInfo tempInfo = (DirectoryInfo) dirs[i];
					string szTempDirectory = tempInfo.Name;
					int tempInServSerial = GetInServSerial(szServerName, szStorageGroup, szTempDirectory);
					Log.WriteLogOnly(5, "Main: " + nMainInServSerial + " compared to " + tempInServSerial);
					if (tempInServSerial != nMainInServSerial)
					{
						dirs.RemoveAt(i);
						i--;
					}
				}

				dirs.Sort(new FileInfoNameComparer());

				// GetPolicy returns -1 when the policy cannot be read, and the condition below
				// then skips deletion entirely.
				int nMaxVCount = GetPolicy(szServerName, szStorageGroup);

				if (nMaxVCount >= 0 && nMaxVCount < dirs.Count)
				{
					for(int i=0; i<dirs.Count-nMaxVCount; i++)
					{
						// For example, 12 matching folders and a limit of 10 give 12 - 10 = 2
						// passes, deleting dirs[0] and dirs[1], the first two in sort order.
						Log.WriteLogOnly (2, "Removing VC entry " + ((DirectoryInfo)dirs[i]).Name);
						((DirectoryInfo)dirs[i]).Delete(true);
					}
				}

			}
			catch (Exception ex)
			{
				Log.WriteLogOnly (1, "Encountered error in SyncDeleteOldVCs: "+ex.ToString());
			}
			return 0;
		}

		/// <summary>
		/// Returns the timestamp folders of one storage group through the ref array, or -9 on any
		/// exception, leaving the array unchanged.
		/// </summary>
		public int GetRemoteDirectories(string szServerName, string szStorageGroup, ref DirectoryInfo[] dTimestamps)
		{	
			Log.WriteLogOnly (3, "SyncPull " + szServerName + "//" + szStorageGroup + "//");
			Console.WriteLine(szRemoteRepLoc + szServerName + "\\" + szStorageGroup);

			try
			{
				DirectoryInfo dInfo = new DirectoryInfo(szRemoteRepLoc + szServerName + "\\" + szStorageGroup);
				dTimestamps = dInfo.GetDirectories();
			}
			catch (Exception ex)
			{
				Log.WriteLogOnly(3, "SyncPull had an exception: " + ex.ToString());
				return -9;
			}
			return 0;
		}

		/// <summary>
		/// Reads iMaxVC from config\server\group\Policy.xml under RepPath. It returns 10 when the
		/// node is absent and -1 when the key, the file or the number cannot be read.
		/// </summary>
		public int GetPolicy(string szServer, string szStorageGroup)
		{
			string szTemp = null;
			int nVal=10;
			
			try
			{
				XmlDocument xmlPolicy = new XmlDocument();
				RegistryKey key = Registry.LocalMachine.OpenSubKey(cszRM_KEY);
				string szRepPath = (string) key.GetValue("RepPath");
				key.Close();
				xmlPolicy.Load(szRepPath + "config\\" + szServer + "\\" + szStorageGroup + "\\Policy.xml");
				XmlNode xmlMaxVC = xmlPolicy.SelectSingleNode("//CVcdbaPolicyData/iMaxVC");
				if (xmlMaxVC == null) {nVal=10;}
				else
				{
					szTemp = xmlMaxVC.InnerText;
					nVal = Int32.Parse(szTemp);
				}
			}
			catch (Exception)
			{
				return -1;
			}
			return nVal;
		}

		/// <summary>
		/// Reads InServSerial from the group-named XML file inside one copy folder. It returns -1
		/// when the node is missing or is not a decimal integer. A missing or malformed file throws
		/// to the caller.
		/// </summary>
		private int GetInServSerial( string szServer, string szStorageGroup, string szTimestamp )
		{
			Log.WriteLogOnly(4, "Entering GetInServSerial...");
			XmlDocument xmlVCFile = new XmlDocument();
			xmlVCFile.Load(szRemoteRepLoc + szServer + "\\" + szStorageGroup + "\\"+szTimestamp+"\\"+szStorageGroup+".xml");
			XmlNode xmlNodeInServSerial = xmlVCFile.SelectSingleNode ("//CVcdbaVCData/InServSerial");
			if (xmlNodeInServSerial == null)
			{
				Log.Write(1, "ERROR: Failed to retrieve VC InServ Serial information.");
				return -1;
			}

			try
			{
				string szReposInServSerial = xmlNodeInServSerial.InnerText;
				return System.Convert.ToInt32(szReposInServSerial, 10);
			}
			catch (Exception)
			{
				Log.WriteLogOnly(1, "ERROR: Failed to convert the InServSerial number.");
				Log.Write(1, "An error occurred during RM Exchange operations because we could not convert the InServ Serial number in the repository.");
				return -1;
			}
		}

		/// <summary>
		/// Decides whether a new copy may be made. It returns 0 when allowed, -1 for null arguments
		/// or missing policy nodes, -2 at the hard cap, -3 when the limit is reached and
		/// bDeleteOldVC is exactly "false", and the policy limit itself when one of the copies due
		/// for deletion is mounted. Exceptions are logged and yield 0.
		/// </summary>
		public int PolicyCheck(string szServer, string szStorageGroup, int nCurrentInservSerialNumber)
		{
			Log.WriteLogOnly(1, "in PolicyCheck "+ szServer +" "+ szStorageGroup +" "+ nCurrentInservSerialNumber.ToString());

			string targetDir=getRepositoryLocation();

			if (targetDir != null && szServer != null && szStorageGroup != null)
			{
				XmlDocument policyXML = new XmlDocument();

				try
				{
					string regRepPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange", "RepPath", null);
					policyXML.Load(regRepPath+"config\\"+szServer+"\\"+szStorageGroup+"\\Policy.xml");

					XmlNode xmlNodePtr = policyXML.SelectSingleNode("//CVcdbaPolicyData/iMaxVC");

					if (xmlNodePtr == null)
					{
						Log.WriteLogOnly(1, "XMLNodePtr == null for iMaxVC");
						return -1;
					}
					// A non-numeric value throws here and lands in the catch, which returns 0.
					string strMaxVCCnt = xmlNodePtr.InnerText;
					int nMaxVCCnt = int.Parse(strMaxVCCnt);

					//Scan existing repository for matching matching inservs
					DirectoryInfo dRepositoryServer = new DirectoryInfo(regRepPath + "Repository\\" + szServer + "\\" + szStorageGroup);

					// Get the list of sub directories in the repository
					DirectoryInfo[] subdirs = dRepositoryServer.GetDirectories();
					// Collects the copies that count against the limit: those whose serial equals
					// the current one, those with serial 0, and those with no serial node.
					ArrayList matchingList = new ArrayList();
					
					for(int i=0; i<subdirs.Length; i++)
					{
						XmlDocument xmlVCFile = new XmlDocument();
						xmlVCFile.Load(targetDir+szServer+"\\"+szStorageGroup+"\\"+subdirs[i].Name+"\\"+szStorageGroup+".xml");
						xmlNodePtr = xmlVCFile.SelectSingleNode("//CVcdbaVCData/InServSerial");
						
						if (xmlNodePtr == null)
						{
							Log.WriteLogOnly(1, "ERROR: Failed to retrieve InServ Serial number from repository.");
							// - Adding this will allow us to compensate for old VC catalog entries that do not have the sierial number.
							matchingList.Add(subdirs[i]);
						}
						else
						{					
							string strReposInServSerial = xmlNodePtr.InnerText; 
							int nReposSerialNumber = System.Convert.ToInt32(strReposInServSerial, 10);

							if ((nReposSerialNumber == nCurrentInservSerialNumber) || (nReposSerialNumber == 0))
							{
								matchingList.Add(subdirs[i]);
							}
						}
					}

					if (matchingList.Count <= 0)
					{
						Log.WriteLogOnly(1, "matchingList.Count <= 0");
						return 0;
					}

					if (matchingList.Count >= max_policy_vc_cnt)          
					{
						Log.WriteLogOnly(1, "There are currently "+max_policy_vc_cnt+" snapshots for server "+szServer+" and storage group "+szStorageGroup );
						return -2;
					}
					
					// Order in terms of timestamp
					if (matchingList.Count >= nMaxVCCnt)
					{
						XmlNode xmlNodePtrA= policyXML.SelectSingleNode ("//CVcdbaPolicyData/bDeleteOldVC");
						if (xmlNodePtrA == null)
						{
							Log.WriteLogOnly (1, "XMLNodePtrA == null for bDeleteOldVC");
							return -1;
						}

						string strbDeleteOldVC = xmlNodePtrA.InnerText;

						// The comparison is case-sensitive and exact, so "False" or any other text
						// takes the delete-old path.
						if (string.Equals(strbDeleteOldVC, "false"))
						{
							Log.WriteLogOnly (1, "Reached the maximum number of virtual copies allowed for the current policy and option is not delete old vc.");
							return -3;
						}
						else
						{
							// The number of oldest copies that would have to go to make room for
							// one more. For example, 10 matching copies with a limit of 10 give 10
							// - 10 + 1 = 1, so only the oldest is examined.
							int nNumScan = matchingList.Count-nMaxVCCnt+1;
							
							// Sort in DayHrMin order:
							SortedList<string, DirectoryInfo> slTimeStamps = new SortedList<string,DirectoryInfo>();
							// The key rearranges the folder name as characters 4 to 5, then 0 to
							// 3, then 6 to 11; for example "ABCDEFGHIJKL" becomes "EFABCDGHIJKL".
							// Names shorter than 12 characters, or two names with the same key,
							// throw, and the catch returns 0.
							for (int i=0; i<matchingList.Count; i++){slTimeStamps.Add(((DirectoryInfo)matchingList[i]).Name.Substring(4,2)+((DirectoryInfo)matchingList[i]).Name.Substring(0,4)+((DirectoryInfo)matchingList[i]).Name.Substring(6,6),(DirectoryInfo)matchingList[i]);}
							
							
							for(int i=0; i<nNumScan; i++){
								dRepositoryServer = slTimeStamps.Values[i];
                                FileInfo[] xmlDocCurr = dRepositoryServer.GetFiles();

								for (int j=0; j<xmlDocCurr.Length; j++)
								{
									// Every file in the copy folder is loaded as XML and must
									// contain a VCStatus node; a file without one makes the method
									// return -1, and a non-XML file throws into the catch.
									policyXML.Load(xmlDocCurr[j].FullName);
									xmlNodePtr = policyXML.SelectSingleNode("//CVcdbaVCData/VCStatus");
									if (xmlNodePtr == null)
									{
										Log.WriteLogOnly (1, "XMLNodePtr == null for VCStatus");
										return -1;
									}

									// Since this is just reading a simple string, it should be ok to do the comparison
									//	using InnerText instead of Value.
									if (0 == String.Compare(xmlNodePtr.InnerText, "Mounted", true))
									{
										Log.WriteLogOnly(1, "The maximum number of virtual copies " + nMaxVCCnt +
											" has been reached for Exchange Server " + szServer + " storage group " + szStorageGroup +
											" policy and the oldest Virtual Copy is currently mounted." + dRepositoryServer.Name);
										return nMaxVCCnt;
									}
								}
							}
						}
					}
					Log.WriteLogOnly(1, "policy ok");
					return 0;
				}
				catch (Exception ex)
				{
					Log.WriteLogOnly(3, "PolicyCheck-Exception: " + ex.ToString());
					return 0;
				}
			}

			return -1;
		}

        /// <summary>
        /// Orders DirectoryInfo folders by the same rearranged-name key used in PolicyCheck,
        /// characters 4 to 5, then 0 to 3, then 6 to 11. Both names need at least 12 characters or
        /// Substring throws.
        /// </summary>
        internal class FileInfoNameComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                //Get the first date and convert it over.
                DirectoryInfo fx = (System.IO.DirectoryInfo)x;
                DirectoryInfo fy = (System.IO.DirectoryInfo)y;
                string szYFirst = fy.Name.Substring(4, 2) + fy.Name.Substring(0, 4) + fy.Name.Substring(6, 6);
                string szXFirst = fx.Name.Substring(4, 2) + fx.Name.Substring(0, 4) + fx.Name.Substring(6, 6);
                // string.Compare without options is culture-sensitive, and a negative result
                // places x before y, so ArrayList.Sort produces ascending keys.
                return string.Compare(szXFirst, szYFirst);
            }
        }//Class FileInfoNameComparer

	}
}
