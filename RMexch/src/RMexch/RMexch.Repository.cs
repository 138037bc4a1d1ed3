/*
 * Reads and updates the virtual-copy repository, a tree of XML files laid out as server\storage
 * group\timestamp under a repository root, and supplies the shared static helpers around it. The
 * status readers isVirtualCopyMountedtoServer, getVCMountHost and isVirtualCopyAvailable list one
 * timestamp folder and read VCStatus and VCMountHost from each file. They report through return
 * codes and log messages rather than exceptions. The GetVirtualCopyRepository overloads pull a
 * remote timestamp folder into the local tree under szRepLoc through copyRemoteFileObjects, while
 * sendVirtualCopyRepository pushes a local tree back out. Registry lookups, the recovery-history
 * XML update, command-line scanning and event-log writing complete the set.
 */
using System;
using System.IO;
using MsginclMessages;
using vcdbaPSlib;
using System.Xml;
using System.DirectoryServices;
using System.Diagnostics;

using Microsoft.Win32;

namespace RMexch
{
    internal partial class RMexch
    {
        #region Declarations

        

        #endregion

        /// <summary>
        /// Writes a message-file based entry to the application event log held in the static
        /// eAppLog. When that log has not been set up, the call is silently dropped, so callers may
        /// log before or without event-log setup. msgId selects the message text and paramArr fills
        /// its insertion strings in order.
        /// </summary>
        static void WriteToEventLog(System.Diagnostics.EventLogEntryType evtType, uint msgId, params string[] paramArr)
        {
            if (null == eAppLog)
            {
                return;
            }

            // Category 0 is passed, so entries carry no category. The entry type is set separately
            // because this EventInstance constructor leaves it at Information.
            EventInstance EvtInst = new EventInstance(msgId, 0);
           
            EvtInst.EntryType = evtType;
            eAppLog.WriteEvent(EvtInst, paramArr);
        }
        /// <summary>
        /// Convenience overload for messages without insertion strings. It passes an empty array
        /// rather than null, so WriteEvent in the main overload gets a valid parameter list.
        /// </summary>
        static void WriteToEventLog(System.Diagnostics.EventLogEntryType evtType, uint msgId)
        {
            WriteToEventLog(evtType, msgId, new string[0]);            
        }

        /// <summary>
        /// Checks whether nPSInServSerial appears as a subkey name under the InServConfig key. It
        /// looks on this machine when szMachineName is null and on the named host otherwise.
        /// Returns 1 on a match, 0 when no subkey matches (including a key with no subkeys), and -1
        /// when the key cannot be opened or does not exist. Example: subkeys 1001 and 1002 with
        /// serial 1002 give 1.
        /// </summary>
        static int matchingInServAccess(int nPSInServSerial, string szMachineName)
        {
            string SubKey;
            RegistryKey SWkey;

            SubKey = @"SOFTWARE\ZENTETRA\HWPRV\InServConfig\";
            Log.WriteLogOnly(5, "Matching InServSerial " + nPSInServSerial + ".");

            if (szMachineName == null) // GET LOCAL MACHINE REGISTRY HIVE
            {
                try
                {
                    SWkey = Registry.LocalMachine.OpenSubKey(SubKey);
                }
                catch (Exception exp)
                {
                    Log.WriteLogOnly(1, "Exception: Couldn't open local registry key - " + exp.ToString());
                    return -1; // UNABLE TO READ REG KEY
                }
            }
            else // GET REMOTE MACHINE REGISTRY HIVE
            {
                try
                {
                    // OpenHostRegistry supplies the remote hive. Any exception from it or from
                    // OpenSubKey is logged at level 1 and turned into -1 instead of propagating.
                    SWkey = OpenHostRegistry(szMachineName).OpenSubKey(SubKey);
                }
                catch (Exception exp)
                {
                    Log.WriteLogOnly(1, "Exception: Couldn't open remote registry key - " + exp.ToString());
                    return -1; // UNABLE TO READ REG KEY
                }
            }
            // OpenSubKey returns null rather than throwing when the key is absent, so this check
            // is what covers a missing InServConfig key on either hive.
            if (SWkey == null) return -1; // UNABLE TO READ REG KEY !!

            foreach (string subkey in SWkey.GetSubKeyNames())
            {
                // Subkey names are parsed as base-10 integers, so a subkey named 0042 matches
                // serial 42. A name that is not a decimal number makes Convert.ToInt32 throw, and
                // that exception leaves this method.
                if (nPSInServSerial == Convert.ToInt32(subkey, 10))
                {
                    // The key is closed on both the match and the no-match paths before returning.
                    SWkey.Close();
                    return 1;
                }
            }

            SWkey.Close();
            return 0;
        }



        /// <summary>
        /// Reports whether the virtual copy for the given timestamp is mounted to szServerName,
        /// judging from every XML file in the folder server\storage group\timestamp. Returns 1 when
        /// every file read is Mounted and at least one names szServerName as mount host, ignoring
        /// case. Returns 0 for null arguments, an empty folder, a missing VCStatus, or the first
        /// file whose status is not Mounted. Returns -1 when the folder is missing or any other
        /// exception occurs.
        /// </summary>
        static int isVirtualCopyMountedtoServer(string szExchangeServer, string szStorageGroup, string szTimestamp, string szServerName)
        {
            string szXMLFileName;
            string szVCStatus;
            string szVCMountHost;

            int retVal = 0;

            try
            {
                if ((szExchangeServer == null) || (szServerName == null) || (szStorageGroup == null) || (szTimestamp == null))
                {
                    Log.WriteLogOnly(1, "One of the parameters to isVirtualCopyMounted is null.");
                    return 0;
                }

                // getRepositoryLocation() is joined directly to the server name, so it has to end
                // with a path separator. Example: root C:\Rep\ with server EX1, group SG1 and
                // timestamp T1 gives C:\Rep\EX1\SG1\T1.
                szXMLFileName = getRepositoryLocation() + szExchangeServer + "\\" + szStorageGroup + "\\" + szTimestamp;

                DirectoryInfo conf = new System.IO.DirectoryInfo(szXMLFileName);
                // GetFiles lists only the top level of the timestamp folder. A missing folder
                // raises DirectoryNotFoundException, which maps to -1 below.
                FileInfo[] XMLFiles = conf.GetFiles();

                for (int j = 0; j < XMLFiles.Length; j++)
                {
                    XmlDocument docIn = new XmlDocument();

                    docIn.Load(XMLFiles[j].FullName);

                    XmlNode xmlStatus = docIn.SelectSingleNode("//CVcdbaVCData/VCStatus");
                    XmlNode xmlMountHost = docIn.SelectSingleNode("//CVcdbaVCData/VCMountHost");

                    // Only VCStatus is checked; a file with a status but no VCMountHost throws on
                    // xmlMountHost below and the method returns -1.
                    if (xmlStatus == null) { Log.Write(1, MessageIds.RME_E_VCSTATUS_FROM_XML); return 0; }

                    szVCStatus = xmlStatus.InnerText;
                    szVCMountHost = xmlMountHost.InnerText;

                    // Status and host are both compared ignoring case. Example: two Mounted files
                    // with hosts NodeA and NodeB and szServerName nodeb give 1. If the second file
                    // were Available instead, the method would return 0 at that file, whatever the
                    // first file matched.
                    if (string.Compare(szVCStatus, "Mounted", true) == 0)
                    {
                        Log.Write(2, MessageIds.RME_I_MOUNTED_FROM_XML, new string[] { szTimestamp });
                        if (string.Compare(szVCMountHost, szServerName, true) == 0)
                        {
                            Log.Write(2, MessageIds.RME_I_DB_MOUNTED, new string[] { szVCMountHost });
                            // retVal is only ever raised to 1 and the loop continues, so a later
                            // file can still make the result 0 through the else branch.
                            retVal = 1;
                        }
                    }
                    else
                    {
                        Log.Write(2, MessageIds.RME_I_STATUS_FROM_XML, new string[] { szTimestamp, szVCStatus });
                        return 0;
                    }
                }
                return retVal;
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // A timestamp folder that does not exist gets its own message, distinct from the
                // generic error path below, although both return -1.
                Log.Write(1, MessageIds.RME_E_TIMESTAMP_NOT_FOUND);
                return -1;
            }
            catch (Exception exp)
            {
                Log.Write(1, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Exception occurred." });
                Log.WriteLogOnly(1, "ERROR: Exception:" + exp.ToString());
                return -1;
            }
        }

        /// <summary>
        /// Returns the mount host recorded for the virtual copy at server\storage group\timestamp,
        /// or null when no file shows it in use. The result comes from the last file whose status
        /// is anything other than Available, since each such file overwrites szVCMountHost.
        /// bExposed is set to true when one of those files says Exposed and is never reset here, so
        /// callers initialise it before the call.
        /// </summary>
        static string getVCMountHost(string szExchangeServer, string szStorageGroup, string szTimestamp, ref bool bExposed)
        {
            string szVCMountHost = null;
            bool bPrintFail = false;
            string szXMLFileName;
            string szVCStatus;

            try
            {
                if ((szExchangeServer == null) || (szStorageGroup == null) || (szTimestamp == null))
                {
                    Log.WriteLogOnly(1, "One of the parameters to getVCMountHost is null.");
                    return szVCMountHost;
                }

                szXMLFileName = getRepositoryLocation() + szExchangeServer + "\\" + szStorageGroup + "\\" + szTimestamp;

                DirectoryInfo conf = new System.IO.DirectoryInfo(szXMLFileName);
                FileInfo[] XMLFiles = conf.GetFiles();

                // Unlike isVirtualCopyMountedtoServer, a failure on one file is logged inside the
                // loop and the scan moves on to the next file.
                for (int j = 0; j < XMLFiles.Length; j++)
                {
                    try
                    {
                        XmlDocument docIn = new XmlDocument();

                        docIn.Load(XMLFiles[j].FullName);

                        XmlNode xmlStatus = docIn.SelectSingleNode("//CVcdbaVCData/VCStatus");
                        XmlNode xmlMountHost = docIn.SelectSingleNode("//CVcdbaVCData/VCMountHost");

                        // Both nodes are required here. A file missing either ends the scan and
                        // returns whatever host an earlier file already supplied, possibly null.
                        if (xmlStatus == null || xmlMountHost == null)
                        {
                            Log.Write(1, MessageIds.RME_E_VCSTATUS_FROM_XML);
                            return szVCMountHost;
                        }

                        szVCStatus = xmlStatus.InnerText;


                        if (string.Compare(szVCStatus, "Available", true) == 0)
                        {
                            Log.WriteLogOnly(2, "VC " + szTimestamp + " is not mounted or exposed.");
                            // bPrintFail limits the user-visible Available message to one per
                            // call, while the log-only line is still written for every Available
                            // file.
                            if (!bPrintFail)
                            {
                                Log.Write(2, MessageIds.RME_I_STATUS_FROM_XML, new string[] { szTimestamp, szVCStatus });
                                bPrintFail = true;
                            }
                        }
                        else
                        {
                            // Any status other than Available counts as in use, such as Mounted or
                            // Exposed, and its mount host replaces any value taken from an earlier
                            // file.
                            szVCMountHost = xmlMountHost.InnerText;
                            Log.WriteLogOnly(2, "VC " + szTimestamp + " is " + szVCStatus + " to " + szVCMountHost);

                            if (string.Compare(szVCStatus, "Exposed", true) == 0) { bExposed = true; }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Write(1, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Exception occurred." });
                        Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());

                    }

                }

            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // Both outer handlers return the host gathered so far instead of throwing, so a
                // null result does not tell an absent copy apart from a read failure.
                Log.Write(1, MessageIds.RME_E_TIMESTAMP_NOT_FOUND, new string[] { szTimestamp });
                return szVCMountHost;
            }
            catch (Exception exp)
            {
                Log.Write(1, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Exception occurred." });
                Log.WriteLogOnly(1, "ERROR: Exception:" + exp.ToString());
                return szVCMountHost;
            }

            return szVCMountHost;
        }

        /// <summary>
        /// Sets bAvailable from the VCStatus of the files in the timestamp folder and returns a
        /// status code. The code is -1 for a null argument or a file without VCStatus, and -2 for a
        /// missing folder or a file that fails to load or parse. It is 0 otherwise, including an
        /// empty folder and other exceptions outside the file loop. bAvailable is cleared first, so
        /// failures leave it false unless an earlier file already set it true.
        /// </summary>
        static int isVirtualCopyAvailable(string szExchangeServer, string szStorageGroup, string szTimestamp, ref bool bAvailable)
        {
            string szXMLFileName;
            string szVCStatus;

            bAvailable = false;

            try
            {
                if ((szExchangeServer == null) || (szStorageGroup == null) || (szTimestamp == null))
                {
                    Log.Write(1, "One of the parameters to isVirtualCopyAvailable is null.");
                    return -1;
                }

                szXMLFileName = getRepositoryLocation() + szExchangeServer + "\\" + szStorageGroup + "\\" + szTimestamp;

                DirectoryInfo conf = new System.IO.DirectoryInfo(szXMLFileName);
                FileInfo[] XMLFiles = conf.GetFiles();

                for (int j = 0; j < XMLFiles.Length; j++)
                {
                    try
                    {
                        XmlDocument docIn = new XmlDocument();

                        docIn.Load(XMLFiles[j].FullName);

                        XmlNode xmlStatus = docIn.SelectSingleNode("//CVcdbaVCData/VCStatus");
                        XmlNode xmlMountHost = docIn.SelectSingleNode("//CVcdbaVCData/VCMountHost");

                        if (xmlStatus == null) { Log.Write(1, MessageIds.RME_E_VCSTATUS_FROM_XML); return -1; }

                        szVCStatus = xmlStatus.InnerText;


                        // Each file overwrites bAvailable, so the last file decides. Available
                        // then Mounted gives false; Mounted then Available gives true.
                        if (string.Compare(szVCStatus, "Available", true) == 0)
                        {
                            Log.Write(2, MessageIds.RME_I_AVAILABLE_FROM_XML, new string[] { szTimestamp });
                            bAvailable = true;
                        }
                        else
                        {
                            Log.Write(2, MessageIds.RME_I_STATUS_FROM_XML, new string[] { szTimestamp, szVCStatus });
                            bAvailable = false;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Write(1, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Exception occurred." });
                        Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
                        return -2;
                    }

                }

            }
            catch (System.IO.DirectoryNotFoundException)
            {
                Log.Write(1, MessageIds.RME_E_TIMESTAMP_NOT_FOUND, new string[] { szTimestamp });
                return -2;
            }
            catch (Exception exp)
            {
                Log.Write(1, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Exception occurred." });
                Log.WriteLogOnly(1, "ERROR: Exception:" + exp.ToString());
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Returns the argument after the first exact, case-sensitive match of parameter, or null
        /// when there is none. An occurrence in the last position has no value, and the scan
        /// continues past it. Example: args -s srv1 with parameter -s give srv1, while args -s
        /// alone give null. The value is returned even if it starts with a dash.
        /// </summary>
        static string getCommandLineArg(string[] args, string parameter)
        {
            int argCount = args.GetLength(0);
            for (int i = 0; i < argCount; i++)
            {
                if (string.Equals(args[i], parameter) && (i + 1 < argCount)) return args[i + 1];
            }
            return null;
        }

        /// <summary>
        /// Treats the presence of the local key Backup\server\storage group\timestamp under the
        /// RM_Exchange software key as a backup in progress. Only existence matters: no values are
        /// read, and an exception from OpenSubKey is not caught here.
        /// </summary>
        static bool IsVCBackupInProgress(string szServerName, string szStorageGroup, string szTimestamp)
        {
            RegistryKey SWkey;

            string SubKey = @"SOFTWARE\ZENTETRA\RM_Exchange\Backup\" + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp;

            SWkey = Registry.LocalMachine.OpenSubKey(SubKey);

            if (SWkey == null) return false;

            //  Close the Registry Key.
            SWkey.Close();

            return true;
        }

        /// <summary>
        /// Builds an element named sNodeName whose only child is a text node holding sNodeValue,
        /// for example a Version element with text 2.2.4. The element belongs to XMLFile but is not
        /// attached, so the caller must append it. Characters such as an ampersand in the value are
        /// escaped when the document is saved.
        /// </summary>
        static XmlElement CreateInfoNode(XmlDocument XMLFile, string sNodeName, string sNodeValue)
        {

            XmlElement elemRet;

            XmlText textNodetext = XMLFile.CreateTextNode(sNodeValue);

            elemRet = XMLFile.CreateElement(sNodeName);
            elemRet.AppendChild(textNodetext);

            return elemRet;
        }

        /// <summary>
        /// Builds a detached FILEHEADER element. Its children record the version passed in, the
        /// machine and user running the process, and the current date twice, as GeneratedOn and
        /// UpdatedOn. The dates come from ToLongDateString, so their text follows the current
        /// culture and carries no time of day.
        /// </summary>
        static XmlElement CreateOutputFileHeader(XmlDocument pDoc, string sVersion)
        {
            // CREATES THE HEADER NODE
            XmlElement elemRet = pDoc.CreateElement("FILEHEADER");

            // ADD THE OUTPUT FILES VERSION IN THE HEADER
            elemRet.AppendChild(CreateInfoNode(pDoc, "Version", sVersion));

            // ADD THE MACHINE NAME THIS OUTPUT FILE IS CREATED FOR
            elemRet.AppendChild(CreateInfoNode(pDoc, "GeneratedOnHost", System.Environment.MachineName));


            // ADD THE USER ACCOUNT NAME USED TO CREATE THE OUTPUT FILE
            elemRet.AppendChild(CreateInfoNode(pDoc, "GeneratedByUser", System.Environment.UserName));

            // HISTORY OF THE FILE

            // ADD THE DATE (WITH FORMAT) ON WHICH THE FILE WAS CREATED
            elemRet.AppendChild(CreateInfoNode(pDoc, "GeneratedOn", System.DateTime.Now.ToLongDateString()));

            // ADD THE DATE (WITH FORMAT) ON WHICH THE FILE WAS LAST UPDATED
            elemRet.AppendChild(CreateInfoNode(pDoc, "UpdatedOn", System.DateTime.Now.ToLongDateString()));

            return elemRet;
        }

        /// <summary>
        /// Records one recovery status entry in the XML file at sXMLPath, creating the file when it
        /// is missing or its lookup throws. The tree runs RMXMLFILE (holding FILEHEADER and ROOT),
        /// SERVER, a StorageGroups ENTITY, one StorageGroup ENTITY per group, a Snapshots ENTITY,
        /// then one Snapshot ENTITY per timestamp. The text fields sit under the Snapshot. Each
        /// non-null argument replaces its field, and a null one leaves any existing value
        /// untouched. Exceptions from Load or Save are not caught.
        /// </summary>
        static void UpdateRCStatusHistory(string sXMLPath, string sProcessID, string sExchServer, string sStorageGroup, string sTimestamp, string sRCGroupName, string sStatus, string sCallerServer, string sTargetServer)
        {
            bool bXMLFileExist = true;

            XmlDocument rcStatusXML = new XmlDocument();
            XmlElement elemRoot = null;
            XmlElement elemParentElem;
            XmlElement elemInfo = null;

            if (File.Exists(sXMLPath))
            {
                rcStatusXML.Load(sXMLPath);

                try
                {
                    // The lookup does not filter by SERVER name, so for an existing file the first
                    // StorageGroups entity is used whatever sExchServer is.
                    elemInfo = (XmlElement)(rcStatusXML.SelectSingleNode("//RMXMLFILE/ROOT/SERVER/ENTITY[@type='StorageGroups']"));
                }
                catch (Exception)
                {
                    bXMLFileExist = false;
                    // If the XPath or the cast throws, the loaded content is discarded and the
                    // file is rebuilt from scratch below, dropping its earlier history.
                    rcStatusXML.RemoveAll();
                }
            }
            else
            {
                bXMLFileExist = false;
            }


            if (!bXMLFileExist)
            {
                XmlProcessingInstruction procInstruction;
                // The XML declaration is added while the document is empty, so it precedes the
                // root element when saved.
                procInstruction = rcStatusXML.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                rcStatusXML.InsertBefore(procInstruction, null);

                elemRoot = rcStatusXML.CreateElement("RMXMLFILE");
                elemRoot.SetAttribute("name", "ExchangeRCHistory.xml");

                rcStatusXML.AppendChild(elemRoot);                



                // The header is appended to the document element before ROOT, so it comes first in
                // the saved file.
                rcStatusXML.DocumentElement.AppendChild(CreateOutputFileHeader(rcStatusXML, "2.2.4"));

                XmlElement elemRoot1; 
                XmlElement elemRoot2;

                elemRoot1 = rcStatusXML.CreateElement("ROOT");
                elemRoot1.SetAttribute("module", "Exchange");
                elemRoot1.SetAttribute("datatype", "RCHistory");

                elemRoot2 = rcStatusXML.CreateElement("SERVER");
                elemRoot2.SetAttribute("name", sExchServer);
                
                elemRoot1.AppendChild(elemRoot2);

                elemParentElem = rcStatusXML.CreateElement("ENTITY");
                elemParentElem.SetAttribute("type", "StorageGroups");

                // elemInfo now points at the new StorageGroups entity, the same node the load path
                // finds. The steps below therefore work the same for a new or an existing file.
                elemInfo = (XmlElement)elemRoot2.AppendChild(elemParentElem);
                
                rcStatusXML.DocumentElement.AppendChild(elemRoot1);
            }

            // The storage group name is quoted with a quote character that it does not contain.
            string szQuote = (sStorageGroup.IndexOf('\'') < 0) ? "'" : "\"";
            // Example: group First SG is looked up as ENTITY[@value='First SG'], while a name
            // containing an apostrophe is wrapped in double quotes instead.
            if ((elemParentElem = (XmlElement)elemInfo.SelectSingleNode("ENTITY[@value=" + szQuote + sStorageGroup + szQuote + "]")) != null)
            // IF STORAGE GROUP ENTITY ALREADY EXIST DONT CREATE ANOTHER STORAGE GROUP ENTITY
            {
                // IF STORAGE GROUP ENTITY ALREADY EXIST, DONT CREATE ANOTHER STORAGE GROUP ENTITY
                elemInfo = elemParentElem;
            }
            else
            {
                // IF STORAGE GROUP ENTITY DOESN'T ALREADY EXIST, CREATE A NEW STORAGE GROUP ENTITY
                elemParentElem = rcStatusXML.CreateElement("ENTITY");
                elemParentElem.SetAttribute("type", "StorageGroup");
                elemParentElem.SetAttribute("value", sStorageGroup);
                elemInfo = (XmlElement)elemInfo.AppendChild(elemParentElem);
            }

            // Each level is found or created in turn, with elemInfo descending one level per step.
            // Repeated calls for the same group and timestamp therefore reuse one path instead of
            // adding duplicates.
            if ((elemParentElem = (XmlElement)elemInfo.SelectSingleNode("ENTITY[@type='Snapshots']")) != null)
            // IF Snapshots ENTITY ALREADY EXIST DONT CREATE ANOTHER Snapshots ENTITY
            {
                // IF Snapshots ENTITY ALREADY EXIST, DONT CREATE ANOTHER Snapshots ENTITY
                elemInfo = elemParentElem;
            }
            else
            {
                // IF Snapshots ENTITY DOESN'T ALREADY EXIST, CREATE A NEW Snapshots ENTITY
                elemParentElem = rcStatusXML.CreateElement("ENTITY");
                elemParentElem.SetAttribute("type", "Snapshots");
                elemInfo = (XmlElement)elemInfo.AppendChild(elemParentElem);
            }

            // Timestamps are matched by exact value. A new timestamp adds a sibling Snapshot under
            // the same Snapshots entity and keeps the entries of earlier snapshots.
            if ((elemParentElem = (XmlElement)elemInfo.SelectSingleNode("ENTITY[@value='" + sTimestamp + "']")) != null)
            // IF Snapshot ENTITY ALREADY EXIST DONT CREATE ANOTHER Snapshot ENTITY
            {
                // IF Snapshot ENTITY ALREADY EXIST, DONT CREATE ANOTHER Snapshot ENTITY
                elemInfo = elemParentElem;
            }
            else
            {
                // IF Snapshot ENTITY DOESN'T ALREADY EXIST, CREATE A NEW Snapshot ENTITY
                elemParentElem = rcStatusXML.CreateElement("ENTITY");
                elemParentElem.SetAttribute("type", "Snapshot");
                elemParentElem.SetAttribute("value", sTimestamp);
                elemInfo = (XmlElement)elemInfo.AppendChild(elemParentElem);
            }


            XmlNode nd;

            // Each field follows the same pattern: remove the old child, then append a new one.
            // The updated field moves to the end of the Snapshot's children, and a file written
            // only by this method holds one of each.
            if (sProcessID != null)
            {
                if ((nd = elemInfo.SelectSingleNode("ProcessID")) != null)
                {
                    elemInfo.RemoveChild(nd);
                }

                // ADD THE PROCESS ID
                elemInfo.AppendChild(CreateInfoNode(rcStatusXML, "ProcessID", sProcessID));
            }

            if (sRCGroupName != null)
            {
                if ((nd = elemInfo.SelectSingleNode("RCGroupName")) != null)
                {
                    elemInfo.RemoveChild(nd);
                }

                // ADD THE RC GROUP NAME ID
                elemInfo.AppendChild(CreateInfoNode(rcStatusXML, "RCGroupName", sRCGroupName));
            }

            if (sStatus != null)
            {
                if ((nd = elemInfo.SelectSingleNode("Status")) != null)
                {
                    elemInfo.RemoveChild(nd);
                }

                // ADD THE STATUS
                elemInfo.AppendChild(CreateInfoNode(rcStatusXML, "Status", sStatus));
            }

            if (sCallerServer != null)
            {
                if ((nd = elemInfo.SelectSingleNode("CallerServer")) != null)
                {
                    elemInfo.RemoveChild(nd);
                }

                // ADD THE INITIATING MACHINE
                elemInfo.AppendChild(CreateInfoNode(rcStatusXML, "CallerServer", sCallerServer));
            }

            if (sTargetServer != null)
            {
                if ((nd = elemInfo.SelectSingleNode("TargetServer")) != null)
                {
                    elemInfo.RemoveChild(nd);
                }

                // ADD THE TARGET MACHINE
                elemInfo.AppendChild(CreateInfoNode(rcStatusXML, "TargetServer", sTargetServer));
            }
            // Save overwrites the whole file with the in-memory tree, whether that tree was
            // loaded, rebuilt or newly created.
            rcStatusXML.Save(sXMLPath);

            return;
        }

        /// <summary>
        /// Exact, case-sensitive match anywhere in args, so -v matches neither -V nor -verbose.
        /// </summary>
        static bool hasCommandLineArg(string[] args, string parameter)
        {
            int argCount = args.GetLength(0);
            for (int i = 0; i < argCount; i++)
            {
                if (string.Equals(args[i], parameter)) return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the first occurrence of parameter that has a following argument is
        /// followed by one not starting with a dash. Example: -t host gives true, -t -x gives
        /// false, and -t as the last argument gives false. Once an earlier occurrence has decided,
        /// a later one is not examined.
        /// </summary>
        static bool hasCommandLineArgNonDashParam(string[] args, string parameter)
        {
            int argCount = args.GetLength(0);
            for (int i = 0; i < argCount; i++)
            {
                if (string.Equals(args[i], parameter) && (i+1 < argCount))
                {
                    if (args[i + 1].StartsWith("-")) return false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies a remote timestamp tree into LocalDirectory in mode 1, which writes each file's
        /// text as returned by LoadFile. Mode 0 is not reached through this wrapper.
        /// </summary>
        static bool copyVirtualCopyRepository(DirectoryInfo RemoteDirectory, DirectoryInfo LocalDirectory, ref ExchangeRemoteObject ExchObj)
        {
            return copyRemoteFileObjects(RemoteDirectory, LocalDirectory, ref  ExchObj, 1);
        }

        /// <summary>
        /// iFileType 0 loads each file and writes its XML form, 1 copies the text as read; any
        /// other value copies nothing. A failed file, here or in a subdirectory, stops the copy
        /// with false.
        /// </summary>
        static bool copyRemoteFileObjects(DirectoryInfo RemoteDirectory, DirectoryInfo LocalDirectory, ref ExchangeRemoteObject ExchObj, int iFileType)
        {
            // Files in this directory are copied before any subdirectory, giving a depth-first
            // copy that stops at the first failure. Files already written stay in place.
            FileInfo[] FileNames = RemoteDirectory.GetFiles();
            DirectoryInfo[] Directories;
            int i;

            for (i = 0; i < FileNames.Length; i++)
            {
                try
                {
                    if (iFileType == 0)
                    {
                        ExchObj.Load(FileNames[i].FullName);
                        // Mode 0 runs each file through ExchObj, which is shared across the whole
                        // recursion, and writes the XML it produces. WriteAllText replaces any
                        // local file of the same name.
                        File.WriteAllText(LocalDirectory.FullName + "\\" + FileNames[i].Name, ExchObj.GetXML());
                    }
                    else if (iFileType == 1)
                    {
                        File.WriteAllText(LocalDirectory.FullName + "\\" + FileNames[i].Name, ExchObj.LoadFile(FileNames[i].FullName)); 
                    }
                }
                catch (Exception)
                {
                    return false;                    
                }
            }
            
            // Exceptions from GetFiles, GetDirectories or directory creation are not caught in
            // this method and reach the caller.
            Directories = RemoteDirectory.GetDirectories();
            
            for (i = 0; i < Directories.Length; i++)
            {
                DirectoryInfo newLocaDirectory = new DirectoryInfo (LocalDirectory.FullName + "\\" + Directories[i].Name);
                // The local subdirectory is created on demand so the recursive call can write into
                // it.
                if (!newLocaDirectory.Exists) { newLocaDirectory.Create(); }
                if (!copyRemoteFileObjects(Directories[i],newLocaDirectory, ref ExchObj, iFileType))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same mode-1 copy as the ExchangeRemoteObject overload, here through an
        /// ExchangeBackupServerObject.
        /// </summary>
        static bool copyVirtualCopyRepository(DirectoryInfo RemoteDirectory, DirectoryInfo LocalDirectory, ref ExchangeBackupServerObject ExchObj)
        {
            return copyRemoteFileObjects(RemoteDirectory, LocalDirectory, ref  ExchObj, 1);
        }

        /// <summary>
        /// Mirrors the ExchangeRemoteObject version. Mode 0 writes GetXML output and mode 1 writes
        /// LoadFile text. A file failure returns false, and subdirectories are recreated locally
        /// and copied recursively.
        /// </summary>
        static bool copyRemoteFileObjects(DirectoryInfo RemoteDirectory, DirectoryInfo LocalDirectory, ref ExchangeBackupServerObject ExchObj, int iFileType)
        {
            FileInfo[] FileNames = RemoteDirectory.GetFiles();
            DirectoryInfo[] Directories;
            int i;

            for (i = 0; i < FileNames.Length; i++)
            {
                try
                {
                    if (iFileType == 0)
                    {
                        ExchObj.Load(FileNames[i].FullName);
                        File.WriteAllText(LocalDirectory.FullName + "\\" + FileNames[i].Name, ExchObj.GetXML());
                    }
                    else if (iFileType == 1)
                    {
                        File.WriteAllText(LocalDirectory.FullName + "\\" + FileNames[i].Name, ExchObj.LoadFile(FileNames[i].FullName));
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            Directories = RemoteDirectory.GetDirectories();

            for (i = 0; i < Directories.Length; i++)
            {
                DirectoryInfo newLocaDirectory = new DirectoryInfo(LocalDirectory.FullName + "\\" + Directories[i].Name);
                if (!newLocaDirectory.Exists) { newLocaDirectory.Create(); }
                if (!copyRemoteFileObjects(Directories[i], newLocaDirectory, ref ExchObj, iFileType))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same mode-1 copy again, through an ExchangeSecondaryBackupServerObject.
        /// </summary>
        static bool copyVirtualCopyRepository(DirectoryInfo RemoteDirectory, DirectoryInfo LocalDirectory, ref ExchangeSecondaryBackupServerObject ExchObj)
        {
            return copyRemoteFileObjects(RemoteDirectory, LocalDirectory, ref  ExchObj, 1);
        }

        /// <summary>
        /// Behaves exactly as the other two copyRemoteFileObjects overloads and differs only in the
        /// type of ExchObj.
        /// </summary>
        static bool copyRemoteFileObjects(DirectoryInfo RemoteDirectory, DirectoryInfo LocalDirectory, ref ExchangeSecondaryBackupServerObject ExchObj, int iFileType)
        {
            FileInfo[] FileNames = RemoteDirectory.GetFiles();
            DirectoryInfo[] Directories;
            int i;

            for (i = 0; i < FileNames.Length; i++)
            {
                try
                {
                    if (iFileType == 0)
                    {
                        ExchObj.Load(FileNames[i].FullName);
                        File.WriteAllText(LocalDirectory.FullName + "\\" + FileNames[i].Name, ExchObj.GetXML());
                    }
                    else if (iFileType == 1)
                    {
                        File.WriteAllText(LocalDirectory.FullName + "\\" + FileNames[i].Name, ExchObj.LoadFile(FileNames[i].FullName));
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            Directories = RemoteDirectory.GetDirectories();

            for (i = 0; i < Directories.Length; i++)
            {
                DirectoryInfo newLocaDirectory = new DirectoryInfo(LocalDirectory.FullName + "\\" + Directories[i].Name);
                if (!newLocaDirectory.Exists) { newLocaDirectory.Create(); }
                if (!copyRemoteFileObjects(Directories[i], newLocaDirectory, ref ExchObj, iFileType))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false for null arguments, a directory that cannot be loaded or is absent, a
        /// copy failure or an exception (which is logged).
        /// </summary>
        static bool GetVirtualCopyRepository(string szServerName, string szStorageGroup, string szTimestamp, ref ExchangeRemoteObject ExchObj)
        {

            string szXMLFileName;
            DirectoryInfo Directory;
            DirectoryInfo LocalDirectory;

            try
            {
                if ((szServerName == null) || (szStorageGroup == null) || (szTimestamp == null))
                {
                    return false;
                }

                // The remote source path is the object's repository root plus server\storage
                // group\timestamp, joined without adding a separator after the root.
                szXMLFileName = ExchObj.GetRemoteRepLoc() + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp;

                // DirectoryExists and GetBaseDirectory are called only after LoadDirectory has
                // returned true. A false return from LoadDirectory shows up only as the false
                // result, with no log entry.
                if (ExchObj.LoadDirectory(szXMLFileName))
                {
                    if (!(ExchObj.DirectoryExists()))
                    {
                        // A missing remote copy is written to both the Windows event log and the
                        // program log.
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_VC_NOT_EXIST_ON_TARGET);
                        Log.Write(1, MessageIds.VCDBA_E_CSHARP_VC_NOT_EXIST_ON_TARGET);
                        return false;
                    }

                    // The local copy goes to the same relative path under szRepLoc, and
                    // DirectoryInfo.Create also builds any missing parent folders.
                    LocalDirectory = new System.IO.DirectoryInfo(szRepLoc + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp);
                    if (!LocalDirectory.Exists) { LocalDirectory.Create(); }

                    Directory = ExchObj.GetBaseDirectory();

                    if (!copyVirtualCopyRepository(Directory, LocalDirectory, ref ExchObj))
                        return false;

                }
                else
                {
                    return false;
                }
            }
            catch (Exception exp)
            {
                // Exceptions from the copy end up here, including directory listing and creation
                // failures that copyRemoteFileObjects lets through.
                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_REMOTE_REP_INFO);
                Log.Write(1, MessageIds.VCDBA_E_CSHARP_REMOTE_REP_INFO);
                Log.WriteLogOnly(1, "ERROR: Exception:" + exp.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pushes a local tree to the remote side depth first; a failed file, here or in a
        /// subdirectory, stops the copy with false.
        /// </summary>
        static bool sendVirtualCopyRepository(ref DirectoryInfo LocalDirectory, ref string szRemoteDirectory, ref ExchangeRemoteObject ExchObj)
        {
            FileInfo[] FileNames;
            DirectoryInfo[] Directories;

            try
            {
                // Files go first. Each is read whole as text from disk and handed to PutFile with
                // a remote path built from szRemoteDirectory and the file name.
                FileNames = LocalDirectory.GetFiles();
                for (int i = 0; i < FileNames.Length; i++)
                {
                    try
                    {

                        ExchObj.PutFile(File.ReadAllText(FileNames[i].FullName), szRemoteDirectory + "\\" + FileNames[i].Name);
                    }
                    catch (Exception exp)
                    {
                        Log.Write(1, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Exception occurred." });
                        Log.WriteLogOnly(1, "ERROR: Exception:" + exp.ToString());
                        // A single failed file ends the whole push, and files already sent stay on
                        // the remote side.
                        return false;
                    }


                }


                Directories = LocalDirectory.GetDirectories();

                for (int i = 0; i < Directories.Length; i++)
                {
                    // szLocalDirectory is built from szRemoteDirectory, so it names the remote
                    // folder for this subdirectory and becomes szRemoteDirectory in the recursive
                    // call.
                    string szLocalDirectory = szRemoteDirectory + "\\" + Directories[i].Name;
                    // LoadTempDirectory points the object at that remote folder, and
                    // GetTempDirectory is then used to create it if missing, so each remote
                    // subfolder exists before its files are sent. The top-level szRemoteDirectory
                    // is not created by this method and has to exist already.
                    ExchObj.LoadTempDirectory(szLocalDirectory);

                    if (!ExchObj.GetTempDirectory().Exists)
                    {
                        ExchObj.GetTempDirectory().Create();
                    }

                    // Directories[i] is passed by ref as an array element; the recursive call
                    // never reassigns it.
                    if (!sendVirtualCopyRepository(ref Directories[i], ref  szLocalDirectory, ref ExchObj))
                        return false;

                }
            }
            catch (Exception exp)
            {
                Log.Write(1, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Exception occurred." });
                Log.WriteLogOnly(1, "ERROR: Exception:" + exp.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same steps as the ExchangeRemoteObject overload: reject null arguments, resolve and
        /// check the remote folder, create the local folder under szRepLoc and copy in mode 1. Any
        /// failure returns false.
        /// </summary>
        static bool GetVirtualCopyRepository(string szServerName, string szStorageGroup, string szTimestamp, ref ExchangeBackupServerObject ExchObj)
        {

            string szXMLFileName;
            DirectoryInfo Directory;
            DirectoryInfo LocalDirectory;

            try
            {
                if ((szServerName == null) || (szStorageGroup == null) || (szTimestamp == null))
                {
                    return false;
                }

                szXMLFileName = ExchObj.GetRemoteRepLoc() + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp;

                if (ExchObj.LoadDirectory(szXMLFileName))
                {
                    if (!(ExchObj.DirectoryExists()))
                    {
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_VC_NOT_EXIST_ON_TARGET);
                        Log.Write(1, MessageIds.VCDBA_E_CSHARP_VC_NOT_EXIST_ON_TARGET);
                        return false;
                    }

                    LocalDirectory = new System.IO.DirectoryInfo(szRepLoc + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp);

                    if (!LocalDirectory.Exists) { LocalDirectory.Create(); }

                    Directory = ExchObj.GetBaseDirectory();

                    if (!copyVirtualCopyRepository(Directory, LocalDirectory, ref ExchObj))
                        return false;

                }
                else
                {
                    return false;
                }
            }
            catch (Exception exp)
            {
                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_REMOTE_REP_INFO);
                Log.Write(1, MessageIds.VCDBA_E_CSHARP_REMOTE_REP_INFO);
                Log.WriteLogOnly(1, "ERROR: Exception:" + exp.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Identical flow for an ExchangeSecondaryBackupServerObject, writing the same event log
        /// and program log messages as the other two overloads.
        /// </summary>
        static bool GetVirtualCopyRepository(string szServerName, string szStorageGroup, string szTimestamp, ref ExchangeSecondaryBackupServerObject ExchObj)
        {

            string szXMLFileName;
            DirectoryInfo Directory;
            DirectoryInfo LocalDirectory;

            try
            {
                if ((szServerName == null) || (szStorageGroup == null) || (szTimestamp == null))
                {
                    return false;
                }

                szXMLFileName = ExchObj.GetRemoteRepLoc() + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp;

                if (ExchObj.LoadDirectory(szXMLFileName))
                {
                    if (!(ExchObj.DirectoryExists()))
                    {
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_VC_NOT_EXIST_ON_TARGET);
                        Log.Write(1, MessageIds.VCDBA_E_CSHARP_VC_NOT_EXIST_ON_TARGET);
                        return false;
                    }

                    LocalDirectory = new System.IO.DirectoryInfo(szRepLoc + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp);

                    if (!LocalDirectory.Exists) { LocalDirectory.Create(); }

                    Directory = ExchObj.GetBaseDirectory();

                    if (!copyVirtualCopyRepository(Directory, LocalDirectory, ref ExchObj))
                        return false;

                }
                else
                {
                    return false;
                }
            }
            catch (Exception exp)
            {
                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_REMOTE_REP_INFO);
                Log.Write(1, MessageIds.VCDBA_E_CSHARP_REMOTE_REP_INFO);
                Log.WriteLogOnly(1, "ERROR: Exception:" + exp.ToString());
                return false;
            }

            return true;
        }
    }
}
