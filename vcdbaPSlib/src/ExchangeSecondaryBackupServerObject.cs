/*
 * Exposes an Exchange secondary backup server's operations as one object: each public method
 * except TestConnection and GetCLIProcessStatus passes its arguments straight to a single wrapped
 * ExchSecondaryBSObj and returns that object's result unchanged. The wrapped object is created in
 * the constructor, so all calls on one instance share its state, including the loaded directories,
 * the XML, the CLI process and the lock. GetCLIProcessStatus adds its own logic: it waits up to
 * one minute on the CLI process handle.
 */
using System;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Threading;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Collections;

using RCCLIWRAPLib;
using RCMGRLib;
using RcUtilWrap;

namespace vcdbaPSlib
{
	/// <summary>
	/// Deriving from MarshalByRefObject means a caller in another application domain works through
	/// a proxy, so every call runs against the ExchObj held here rather than against a copy.
	/// </summary>
	[Serializable] 
	public class ExchangeSecondaryBackupServerObject : MarshalByRefObject
	{
		/// <summary>
		/// Set only in the constructor and read by every forwarding method.
		/// </summary>
		private ExchSecondaryBSObj  ExchObj;
		private Mutex m;
		
		
		public ExchangeSecondaryBackupServerObject()
		{
            ExchObj = new ExchSecondaryBSObj();
		
		}

        /// <summary>
        /// These getters read the wrapped object's fields when called, so they return its current
        /// values and not ones captured when this object was built.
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
        /// The answer comes back through the ref argument, and the bool result is passed on from
        /// the wrapped call.
        /// </summary>
        public bool getRCGroupNameByVvName(ref string sRCGroupName, string sVvName)
        {
            return ExchObj.getRCGroupNameByVvName(ref sRCGroupName, sVvName);
        }
        public bool getTargetRCVvListByGroupName(string sRCGroupName, ref ArrayList arrTargetVvList)
        {
            return ExchObj.getTargetRCVvListByGroupName(sRCGroupName, ref arrTargetVvList);
        }

        /// <summary>
        /// Returns the wrapped object's int result unchanged; this class does not interpret it.
        /// </summary>
        public int IsDriveBaseVolume(ArrayList aDrvList)
        {
            return ExchObj.IsDriveBaseVolume(aDrvList);
        }

         public bool IsRcReadyToSync( ArrayList aDrvList, ref string sRCGroupName)
        {
            return ExchObj.IsRcReadyToSync( aDrvList, ref sRCGroupName);
        }

        /// <summary>
        /// Returns true without touching ExchObj, so a successful call shows only that this object
        /// can be reached.
        /// </summary>
        public Boolean TestConnection() {
            return true;
            }
     
        public string CreateTemporaryPasswdPath(string sFileContent) 
        {
            return ExchObj.CreateTemporaryPasswdPath(sFileContent);
        }
        
        public bool Load(string file) {
            return ExchObj.Load( file);
            }
        public string LoadFile(string file) {
            return ExchObj.LoadFile( file);
            }
        public bool PutXML(string szXML, string szFilename) {
            return ExchObj.PutXML( szXML, szFilename);
            }
        public string GetXML() {
            return ExchObj.GetXML();
            }
        public bool PutFile(string szFileContent, string szFilename) {
            return ExchObj.PutFile(szFileContent, szFilename);
            }
        public string GetExchangeESEVersion() {
            return ExchObj.GetExchangeESEVersion();
            }
        public bool LoadDirectory(string dirpath) {
            return ExchObj.LoadDirectory(dirpath);
            }
        public void RemoveFile(string sFilePath) { 
            ExchObj.RemoveFile( sFilePath); 
        }
        public void RemoveDirectory(string sFolderName) {
            ExchObj.RemoveDirectory( sFolderName); 
        }
        public bool CreateDirectory(string sFolderName) {
            return ExchObj.CreateDirectory( sFolderName);
        }
        public bool LoadTempDirectory(string dirpath) {
            return ExchObj.LoadTempDirectory( dirpath);
        }
        public bool DirectoryExists() {
            return ExchObj.DirectoryExists();
        }
        public int StartCreate( string args) {
            return ExchObj.StartCreate( args);
        }
        public bool FinishCreate(bool bSuccess) {
            return ExchObj.FinishCreate( bSuccess);
        }
        public void CreateCLIProcess(string args) {
            ExchObj.CreateCLIProcess( args);
        }
        public void GetResultsCLIProcess() {
            ExchObj.GetResultsCLIProcess();
        }
        public string GetOnelineCLIProcessOutput() {
             return ExchObj.GetOnelineCLIProcessOutput();
        }
        public int GetCLIProcessStatus() {
            
            // WaitAny needs an array, so a one-element array holds the handle that the wrapped
            // object supplies through ref.
            EventWaitHandle[] waithandles = new EventWaitHandle[1];
            ExchObj.GetCLIProcessHandle( ref waithandles[0]);
            // Returns 0 if the handle is signalled within 60000 ms (60 seconds), or
            // WaitHandle.WaitTimeout (258) if it is not. Passing false means the wait does not
            // exit the synchronization context first.
            return WaitHandle.WaitAny( waithandles, 60000, false);
        }
        public int  getexit() {
            return ExchObj.getexit();
        }
        public int  GetVcdbaProcessID() {
            return ExchObj.GetVcdbaProcessID();
        }
       public string getresult() {
            return ExchObj.getresult();
        }
        public ProcessStartInfo getstartinfo() 
        {
            return ExchObj.getstartinfo();
        }
        public DateTime getstarttime() {
            return ExchObj.getstarttime();
        }
        public DateTime getexittime() {
            return ExchObj.getexittime();
        }
        public TimeSpan getprocesstime() {
            return ExchObj.getprocesstime();
        }
        /// <summary>
        /// The server, storage group and timestamp strings are passed on unchanged; the success
        /// flag comes from the wrapped object.
        /// </summary>
        public bool CleanRepository (string ExchangeServer, string StorageGroup, string Timestamp) {
            return ExchObj.CleanRepository (ExchangeServer, StorageGroup, Timestamp);
        }
        public bool Lock() {
            return ExchObj.Lock();
            }

        public void UnLock() {
            ExchObj.UnLock();
        }

        public int SyncDeleteOldVCs(string szServerName, string szStorageGroup, string szTimestamp)
        {
            return ExchObj.SyncDeleteOldVCs(szServerName, szStorageGroup, szTimestamp);
        }
        /// <summary>
        /// The int result comes from the wrapped call, and the directories it finds are written
        /// into dTimestamps through ref.
        /// </summary>
        public int GetRemoteDirectories(string szServerName, string szStorageGroup, ref DirectoryInfo[] dTimestamps)
        {
            return ExchObj.GetRemoteDirectories(szServerName, szStorageGroup, ref dTimestamps);
        }


	}
}
