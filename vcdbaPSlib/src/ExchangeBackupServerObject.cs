/*
 * Exposes an Exchange backup-server endpoint over .NET remoting. Each public method forwards its
 * arguments unchanged to a private ExchLocalObj created in the constructor and returns that
 * object's answer, so all working state lives in ExchLocalObj for as long as this instance lives.
 * Because the class derives from MarshalByRefObject, remote callers hold a proxy and the calls run
 * in the hosting process. Only GetCLIProcessStatus and TestConnection do any work of their own
 * here.
 */
using System;
using System.IO;

using System.Management;
using System.Diagnostics;
using System.Collections;
using System.Security.Principal;
using Microsoft.Win32;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace vcdbaPSlib
{
	/// <summary>
	/// Remoting object that passes backup server requests to the local Exchange object.
	/// </summary>
	[Serializable]
	public class ExchangeBackupServerObject : MarshalByRefObject
	{
        /// <summary>
        /// The single delegate for every call below. It is created once per instance, so separate
        /// instances of this class do not share its directories, process or lock state.
        /// </summary>
        ExchLocalObj ExchObj;
        System.Threading.Mutex m;

        public ExchangeBackupServerObject()
                {
            ExchObj = new ExchLocalObj();
                }

        /// <summary>
        /// Reads the field straight from ExchObj with no check, so the caller gets whatever it
        /// holds at the moment of the call, null included.
        /// </summary>
        public DirectoryInfo GetTempDirectory()
        {
            return ExchObj.tempDirectory;
        }

        public DirectoryInfo GetBaseDirectory()
        {
            return ExchObj.basedirectory;
        }
        
        public string GetRemoteHWPRVLoc()
        {
            return ExchObj.szRemoteHWPRVLoc;
        }

        public string GetRemoteRepLoc()
        {
            return ExchObj.szRemoteRepLoc;
        }

        public void setProcessID(int iPID)
        {
            ExchObj.setProcessID(iPID);
        }

        /// <summary>
        /// sRCGroupName is a ref parameter: whatever ExchObj writes into it is what the remote
        /// caller sees after the call, alongside the bool result.
        /// </summary>
        public bool getRCGroupNameByVvName(ref string sRCGroupName, string sVvName)
        {
            return ExchObj.getRCGroupNameByVvName(ref sRCGroupName, sVvName);
        }

        public bool getTargetRCVvListByGroupName(string sRCGroupName, ref ArrayList arrTargetVvList)
        {
            return ExchObj.getTargetRCVvListByGroupName(sRCGroupName, ref arrTargetVvList);
        }

        /* IsDriveBaseVolume is used by server GUI to check if the selected LUNs are created by VLUN base volume
			* source_type=0 for "vv"
			* source_type=1 for "vv base"
		   return the index of the SG for the volume list;*/
        public int IsDriveBaseVolume(ArrayList aDrvList)
        {
            return ExchObj.IsDriveBaseVolume(aDrvList);
        }

        // Called from server.
		public bool IsRcReadyToSync(ArrayList aDrvList, ref string sRCGroupName)
        {
            return ExchObj.IsRcReadyToSync(aDrvList, ref sRCGroupName);
        }

   
        //add Test Connection for wn64 execution.

        public bool TestConnection()
        {
            // Returns true without doing anything else, so getting an answer only proves that the
            // remoting channel reaches this object. A broken connection shows up as an exception
            // on the caller's side, not as false.
            return true;
        }

        //create a temporary file used to store seed info
       
        public string CreateTemporaryPasswdPath(string sFileContent)
        {
            return ExchObj.CreateTemporaryPasswdPath(sFileContent);
        }

    	public bool Load(string file)
    	{
            return ExchObj.Load(file);
    	}

		public string LoadFile(string file)
		{
            return ExchObj.LoadFile(file);
		}

        //add PutXML method for refresh operations 03-16-2009
        public bool PutXML (string szXML, string szFilename)
        {
            return ExchObj.PutXML(szXML, szFilename);
        }

		public string GetXML()
		{
            return ExchObj.GetXML();
            
        }
        
        public bool PutFile(string szFileContent,string szFilename)
        {
            return ExchObj.PutFile(szFileContent, szFilename);
        }


        public string GetExchangeESEVersion()
        {
            return ExchObj.GetExchangeESEVersion();
        }

        public bool LoadDirectory(string dirpath)
        {
            return ExchObj.LoadDirectory(dirpath);
        }

        public void RemoveFile(string sFilePath)
        {
            ExchObj.RemoveFile(sFilePath);
        }

        public void RemoveDirectory(string sFolderName)
        {
            ExchObj.RemoveDirectory(sFolderName);
        }

        public bool CreateDirectory(string sFolderName)
        {
            return ExchObj.CreateDirectory(sFolderName);
        }

        public bool LoadTempDirectory(string dirpath)
        {
            return ExchObj.LoadTempDirectory(dirpath);
        }

                public bool DirectoryExists()
                {
            return ExchObj.DirectoryExists();
                }

                public int StartCreate(string args)
                {
            return ExchObj.StartCreate(args);
        }

        public bool FinishCreate(bool bSuccess)
        {
            return ExchObj.FinishCreate(bSuccess);
        }

        public void CreateCLIProcess(string args)
        {
            ExchObj.CreateCLIProcess(args);
        }

        public void GetResultsCLIProcess()
        {
            ExchObj.GetResultsCLIProcess();
        }

        public string GetOnelineCLIProcessOutput()
        {
            return ExchObj.GetOnelineCLIProcessOutput();
        }

        public int GetCLIProcessStatus()
        {
            // Builds a one-slot handle array that GetCLIProcessHandle fills through its ref
            // parameter. WaitHandle.WaitAny rejects an array holding null, so that call must set
            // the slot.
            EventWaitHandle[] handles = new EventWaitHandle[1];
            ExchObj.GetCLIProcessHandle(ref handles[0]);
            // Waits at most 60000 ms (one minute). It returns 0 when the handle is signalled in
            // time and WaitHandle.WaitTimeout (258) when it is not, and a caller that gets 258 can
            // call again to keep waiting.
            return WaitHandle.WaitAny(handles, 60000, false);
        }

        public int getexit()
        {
            return ExchObj.getexit();
        }

        public int GetVcdbaProcessID()
        {
            return ExchObj.GetVcdbaProcessID();
        }

        public string getresult()
        {
            return ExchObj.getresult();
        }

        public ProcessStartInfo getstartinfo()
        {
            return ExchObj.getstartinfo();
        }

        public DateTime getstarttime()
        {
            return ExchObj.getstarttime();
        }

        public DateTime getexittime()
        {
            return ExchObj.getexittime();
        }

        public TimeSpan getprocesstime()
        {
            return ExchObj.getprocesstime();
        }

        public bool CleanRepository(string ExchangeServer, string StorageGroup, string Timestamp)
        {
            return ExchObj.CleanRepository(ExchangeServer, StorageGroup, Timestamp);
        }

        /// <summary>
        /// Passes ExchObj's answer through. The matching release is UnLock, which returns nothing,
        /// so its outcome is not passed back to the caller.
        /// </summary>
        public bool Lock()
        {
            return ExchObj.Lock();
        }

        public void UnLock()
        {
            ExchObj.UnLock();
        }

        public int GetRemoteDirectories(string szServerName, string szStorageGroup, ref DirectoryInfo[] dTimestamps)
        { 
            // dTimestamps is filled by ExchObj through the ref parameter and travels back to the
            // remote caller together with the int result.
            return ExchObj.GetRemoteDirectories( szServerName, szStorageGroup, ref dTimestamps);
        }

        public int PolicyCheck(string szServer, string szStorageGroup, int nCurrentInservSerialNumber)
        {
            return ExchObj.PolicyCheck(szServer, szStorageGroup, nCurrentInservSerialNumber);
        }

	};
}
