/*
 * Serves a remoting notification endpoint with three jobs. GenerateRMReport empties a temp folder,
 * runs a report script found through the registry and hands back the single file the script leaves
 * there. getBinaryFileContent and closeBinaryFileHandle then read that file's bytes through one
 * shared ReportFileUtil, so each read must be closed before the next one opens.
 * UpdateRCStatusHistory and QueryRCStatusByTimestamp write and read a per-server,
 * per-storage-group RCHistory.xml under the repository folder, where each snapshot timestamp
 * carries ProcessID, RCGroupName, Status, CallerServer and TargetServer values. Writing a Status
 * also posts a message to the tray GUI.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Xml;
using vcdbaPSlib;

namespace vcdbaPSlib
{
	/// <summary>
    /// The ExchangeNotifyObject class is used as .net remoting notification object for the local command line.
    /// It generates reports, reads the report files and keeps the remote copy status history.
    /// </summary>	
	[Serializable]
	public class ExchangeNotifyObject : MarshalByRefObject
	{
        Logger     Log;
        /// <summary>
        /// One reader is shared by all calls on this instance and holds at most one open file. A
        /// second open replaces the fields holding the first one's stream.
        /// </summary>
        ReportFileUtil ReportFileHandler;
		public ExchangeNotifyObject()
		{
			Log = new Logger("RMServerNotification", null, false, 10485760); 
			// The logger is initialised here, before GenerateRMReport or CreateCLIProcess write to
			// it.
			Log.Init();
            ReportFileHandler = new ReportFileUtil();
		}
        public Boolean GenerateRMReport(ref string sOutputFilePath, ref string sOutputFileName)
		{
			Log.Write(1, "Enter GenerateRMReport");

			// Path.GetTempPath ends with a separator, so a temp path of C:\Temp\ gives
			// C:\Temp\RMReport\.
			string localTemppath =  System.IO.Path.GetTempPath() + "RMReport" + System.IO.Path.DirectorySeparatorChar;

            // Wraps the folder in double quotes so that a path with spaces reaches the script as a
            // single /path= argument.
            string sPathArg = @"/path=""" + localTemppath + @"""";
			Log.Write(3, "LocalTempPath:" + localTemppath);

            /*  Read the install path of the report script*/
            string InstallPath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\ZENTETRA\\RM_Exchange", "InstallPath", null);

			/*  Create the local temp folder for remote artifacts*/
            if (System.IO.Directory.Exists(localTemppath))
            { 
                // Deletes the folder and everything under it first, so files left by an earlier
                // run cannot be counted as this run's report.
                System.IO.Directory.Delete(localTemppath, true);
            }
            System.IO.Directory.CreateDirectory(localTemppath);
			// InstallPath is used as a prefix with no separator added, so the registry value must
			// end in one. If the value is missing, the null concatenates as an empty string and
			// the bare relative path goodies\RMReport.cmd is run. Launch errors are only logged,
			// so here a failed run shows up only as a missing report.
			CreateCLIProcess(sPathArg, InstallPath + "goodies\\RMReport.cmd");
			
			/*  Get the report file*/	
			System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(localTemppath);
			System.IO.FileInfo[] rgFiles = di.GetFiles();
			// Exactly one file counts as success. An empty folder and a folder with two or more
			// files both return false and leave the ref arguments unchanged.
			if (rgFiles.Length != 1)
			{
				Log.Write(1, "Report is not found.");
                return false;
			}

            sOutputFilePath = rgFiles[0].FullName;
            sOutputFileName = rgFiles[0].Name;

			Log.Write(1, "Exit GenerateRMReport");
			return true;
		}

        /// <summary>
        /// Runs the executable synchronously and discards its output. The caller gets no exit code,
        /// and any exception is logged at level 1 instead of being raised.
        /// </summary>
        public void CreateCLIProcess(string args, string executable_name)
        {
            Log.Write(3, "Enter CreateCLIProcess: " + executable_name + ", " + args);
			try
			{
				// Prepare the process to run
				ProcessStartInfo start = new ProcessStartInfo();
				// Enter the executable to run, including the complete path
				start.FileName = executable_name;
				// Set UseShellExecute to false for redirection
				start.UseShellExecute = false;
				// Redirect the standard output of the command 
				start.RedirectStandardOutput = true;
				start.RedirectStandardError = true;
				// pass args
				start.Arguments = args;
				// set to no show window
				start.CreateNoWindow = true;
				// Now we create a process, assign its ProcessStartInfo and start it
				Process p = new Process();
				p.StartInfo = start;
				p.Start();

				// Standard error is drained by an asynchronous reader while ReadToEnd consumes
				// standard output, so the child cannot stall on a full stderr pipe while this
				// thread waits on stdout.
				p.BeginErrorReadLine();
				p.StandardOutput.ReadToEnd();
				// ReadToEnd returns once stdout closes. WaitForExit then waits for the process
				// itself to end before Close releases its resources.
				p.WaitForExit();
				p.Close();
				Log.Write(3, "Exit CreateCLIProcess");
            }
			catch (Exception e)
			{
					Log.Write(1, "Create process error:" + e.Message);
			}
        }


        /// <summary>
        /// This gets the repository location from the registry.
        /// </summary>
        /// <returns></returns>
        private string getRepositoryLocation()
        {
            // RepPath is joined to "Repository\" without a separator being added. A missing value
            // yields the relative path Repository\.
            string localRepoPath = (string)Registry.GetValue(
                "HKEY_LOCAL_MACHINE\\SOFTWARE\\ZENTETRA\\RM_Exchange", "RepPath", null);
 
            return localRepoPath + "Repository\\";
        }

        /// <summary>
        /// This reads binary file and returns content in byte array.
        /// </summary>
        public byte[] getBinaryFileContent(string sPathToRead)
        {
            long lFileSize = 0;
            // On success the stream stays open inside ReportFileHandler, and closeBinaryFileHandle
            // must be called afterwards to release it.
            if (ReportFileHandler.OpenReadDataFile(sPathToRead, ref lFileSize))
            {
                // Reads the whole file length in one call. A missing or unopenable file gives null
                // instead.
                return ReportFileHandler.ReadDataStream(lFileSize);
            }
            return null;
        }

        public void closeBinaryFileHandle()
        {
            ReportFileHandler.CloseReadDataFile();
        }

        /// <summary>
        /// sStorageGroup and sTimestamp must not be null, because XPathLiteral calls Contains on
        /// them. Every other value may be null, which leaves that child element as it was, while a
        /// non-null value replaces it. The file is rewritten in full on save, and the
        /// sExchServer\sStorageGroup folder under the repository must already exist because nothing
        /// here creates it.
        /// </summary>
        public void UpdateRCStatusHistory(string sProcessID, string sExchServer, string sStorageGroup, string sTimestamp, string sRCGroupName, string sStatus, string sCallerServer, string sTargetServer)
        {
            bool bXmlFileExists = true;
            XmlDocument XMLFile = new XmlDocument();
            // With no resolver set, loading does not fetch any external DTD or entity the file
            // refers to.
            XMLFile.XmlResolver = null;
            XmlElement pRoot = null;

            //Get XML file full path name

            string strHistoryFileName = getRepositoryLocation() + sExchServer + "\\" + sStorageGroup + "\\RCHistory.xml";

            if (File.Exists(strHistoryFileName))
            {
                XMLFile.Load(strHistoryFileName);
                // A file that lacks the StorageGroups entity is treated like a missing file and
                // rebuilt from scratch.
                pRoot = (XmlElement)XMLFile.SelectSingleNode("//RMXMLFILE/ROOT/SERVER/ENTITY[@type='StorageGroups']");
                if (pRoot == null)
                {
                    bXmlFileExists = false;
                    // RemoveAll empties the document. This matters because an XmlDocument accepts
                    // only one document element and the rebuild below appends a new RMXMLFILE
                    // root; the old contents are lost.
                    XMLFile.RemoveAll();

                }
            }
            else
                bXmlFileExists = false;

            // If XML file has to be created
            if (!bXmlFileExists)
            {
                //Set XML entension
                XmlProcessingInstruction pi = XMLFile.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                // With a null reference node, InsertBefore appends, and on the now-empty document
                // that puts the XML declaration first.
                XMLFile.InsertBefore(pi, null); 

                //Create elements for XML file RMXMLFILE->ROOT->SERVER
                XmlElement pElement = XMLFile.CreateElement("RMXMLFILE");
                pElement.SetAttribute("name", "ExchangeRCHistory.xml");
                XMLFile.AppendChild(pElement);
                // The header is written only when the file is built here, so its GeneratedOn and
                // UpdatedOn dates stay at the creation day on later updates.
                XmlElement OutputFileHeader = CreateOutputFileHeader(XMLFile, "2.2.4");
                XMLFile.DocumentElement.AppendChild(OutputFileHeader);
                XmlElement pRootForServer = XMLFile.CreateElement("ROOT");
                pRootForServer.SetAttribute("module", "Exchange");
                pRootForServer.SetAttribute("datatype", "RCHistory");
                XmlElement iHostElement = XMLFile.CreateElement("SERVER");
                iHostElement.SetAttribute("name", sExchServer);
                pRootForServer.AppendChild(iHostElement);

                //Create elements for server->StorageGroups
                XmlElement iStorageGroupsElement = XMLFile.CreateElement("ENTITY");
                iStorageGroupsElement.SetAttribute("type", "StorageGroups");

                pRoot = (XmlElement)iHostElement.AppendChild(iStorageGroupsElement);
                // ROOT goes in after FILEHEADER, giving RMXMLFILE > FILEHEADER, ROOT > SERVER >
                // ENTITY[StorageGroups]. pRoot already points at that innermost entity.
                XMLFile.DocumentElement.AppendChild(pRootForServer);
            }

            //Create elements for ->StorageGroup
            XmlElement pEntity = (XmlElement)pRoot.SelectSingleNode("ENTITY[@value=" + XPathLiteral(sStorageGroup) + "]");

            if (pEntity != null)
                pRoot = pEntity;
            else
            {
                XmlElement pStorageGroup = XMLFile.CreateElement("ENTITY");
                pStorageGroup.SetAttribute("type", "StorageGroup");
                pStorageGroup.SetAttribute("value", sStorageGroup);
                pRoot = (XmlElement)pRoot.AppendChild(pStorageGroup);
            }
            //Create elements for ->Snapshots
            pEntity = (XmlElement)pRoot.SelectSingleNode("ENTITY[@type='Snapshots']");

            if (pEntity != null)
                pRoot = pEntity;
            else
            {
                XmlElement pSnapshots = XMLFile.CreateElement("ENTITY");
                pSnapshots.SetAttribute("type", "Snapshots");
                pRoot = (XmlElement)pRoot.AppendChild(pSnapshots);
            }

            //Create elements for ->Snapshot
            pEntity = (XmlElement)pRoot.SelectSingleNode("ENTITY[@value=" + XPathLiteral(sTimestamp) + "]");

            if (pEntity != null)
                pRoot = pEntity;
            else
            {
                XmlElement pSnapshot = XMLFile.CreateElement("ENTITY");
                pSnapshot.SetAttribute("type", "Snapshot");
                pSnapshot.SetAttribute("value", sTimestamp);
                pRoot = (XmlElement)pRoot.AppendChild(pSnapshot);
            }

            //Set ProcessID node
            if (sProcessID != null)
            {
                // Removing and re-appending keeps a single ProcessID child. Each value below is
                // handled the same way, so a rewritten value moves to the end of the snapshot's
                // children.
                XmlNode pInfoNode = pRoot.SelectSingleNode("ProcessID");

                if (pInfoNode != null)
                {
                    pRoot.RemoveChild(pInfoNode);
                }
                pRoot.AppendChild(CreateInfoNode(XMLFile, "ProcessID", sProcessID));
            }

            //Set RCGroupName node
            if (sRCGroupName != null)
            {
                XmlNode pInfoNode = pRoot.SelectSingleNode("RCGroupName");

                if (pInfoNode != null)
                {
                    pRoot.RemoveChild(pInfoNode);
                }
                pRoot.AppendChild(CreateInfoNode(XMLFile, "RCGroupName", sRCGroupName));
            }

            //Set Status node
            if (sStatus != null)
            {
                XmlNode pInfoNode = pRoot.SelectSingleNode("Status");

                if (pInfoNode != null)
                {
                    pRoot.RemoveChild(pInfoNode);
                }
                pRoot.AppendChild(CreateInfoNode(XMLFile, "Status", sStatus));

                //Notify RMGUI of RCsets creation result
                if (string.Compare(sStatus, "Success", true) == 0)
                {
                    Win32.NotifyRMGUI(Win32.MYWN_CREATERCDONE);
                }
                else
                {
                    Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL);
                }
            }

            //Set CallerServer node
            if (sCallerServer != null)
            {
                XmlNode pInfoNode = pRoot.SelectSingleNode("CallerServer");

                if (pInfoNode != null)
                {
                    pRoot.RemoveChild(pInfoNode);
                }
                pRoot.AppendChild(CreateInfoNode(XMLFile, "CallerServer", sCallerServer));
            }

            //Set TargetServer node
            if (sTargetServer != null)
            {
                XmlNode pInfoNode = pRoot.SelectSingleNode("TargetServer");

                if (pInfoNode != null)
                {
                    pRoot.RemoveChild(pInfoNode);
                }
                pRoot.AppendChild(CreateInfoNode(XMLFile, "TargetServer", sTargetServer));
            }

            //Save XML file
            XMLFile.Save(strHistoryFileName);
        }

        /// <summary>
        /// Returns true only when the file exists and the full path down to the snapshot's Status
        /// element matches; otherwise sStatus keeps the value it came in with. For server EX1,
        /// group SG1 and timestamp T, the file read is the repository folder plus
        /// EX1\SG1\RCHistory.xml.
        /// </summary>
        public bool QueryRCStatusByTimestamp(string sServerName, string sStorageGroup, string sTimestamp, ref string sStatus)
        {
            bool bResult = false;
            XmlDocument XMLFile = new XmlDocument();
            XMLFile.XmlResolver = null;
            XmlElement pRoot = null;

            //Get XML file full path name
            string strHistoryFileName = getRepositoryLocation() + sServerName + "\\" + sStorageGroup + "\\RCHistory.xml";

            if (File.Exists(strHistoryFileName))
            {
                // A malformed file makes Load throw, and this method does not catch it.
                XMLFile.Load(strHistoryFileName);

                string strQueryPara = "//RMXMLFILE/ROOT/SERVER/ENTITY[@type='StorageGroups']/ENTITY[@value=" + XPathLiteral(sStorageGroup) + "]/ENTITY[@type='Snapshots']/ENTITY[@value=" + XPathLiteral(sTimestamp) + "]/Status";
                pRoot = (XmlElement)XMLFile.SelectSingleNode(strQueryPara);
                if (pRoot != null)
                {
                    sStatus = pRoot.InnerText;
                    bResult = true;
                }
            }

            return bResult;
        }

        // A value as an XPath string literal, in the quote it does not hold.
        private static string XPathLiteral(string sValue)
        {
            // For SG1 the result is 'SG1'. For SG'A it is "SG'A", because the apostrophe would
            // otherwise close the literal.
            string sQuote = sValue.Contains("'") ? "\"" : "'";
            return sQuote + sValue + sQuote;
        }

        // Create an element holding a single text value.
        private static XmlElement CreateInfoNode(XmlDocument XMLFile, string sNodeName, string sNodeValue)
        {
            XmlElement pNodeElement;
            // Using a text node lets the XML writer escape characters such as & and < in the value
            // when the document is saved.
            XmlText pNodeText = XMLFile.CreateTextNode(sNodeValue);
            pNodeElement = XMLFile.CreateElement(sNodeName);
            pNodeElement.AppendChild(pNodeText);
            return pNodeElement;
        }

        private static XmlElement CreateOutputFileHeader(XmlDocument pDoc, string sVersion)
        {
            //Create elements for server information
            XmlElement pOutputHeader = pDoc.CreateElement("FILEHEADER");
            pOutputHeader.AppendChild(CreateInfoNode(pDoc, "Version", sVersion));
            pOutputHeader.AppendChild(CreateInfoNode(pDoc, "GeneratedOnHost", System.Environment.MachineName));
            pOutputHeader.AppendChild(CreateInfoNode(pDoc, "GeneratedByUser", System.Environment.UserName));
            // Both dates use the current culture's long date format, so their text depends on the
            // machine's regional settings.
            pOutputHeader.AppendChild(CreateInfoNode(pDoc, "GeneratedOn", DateTime.Now.ToLongDateString()));
            pOutputHeader.AppendChild(CreateInfoNode(pDoc, "UpdatedOn", DateTime.Now.ToLongDateString())); 
            return pOutputHeader;
        }
        
	}
}
