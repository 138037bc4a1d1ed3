/*
 * Keeps the server and storage-group registrations stored in vcdbaExchange.properties under
 * %USERPROFILE%. ReadProperties loads the file once into an in-memory map from upper-cased server
 * name to its list of group names, and IsIncludeAll, IsExist, GetPropertyNames and PrintProperties
 * answer only from that map. AddProperties and DeleteProperties instead rewrite the file on disk
 * through a .tmp copy and leave the map as it is. A group name of '_' marks a server registered
 * for all of its groups.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace regServer
{
    /// <summary>
    /// Only Main creates it, once per run, and calls ReadProperties before any query.
    /// </summary>
    class PropertiesContent
    {
        /// <summary>
        /// Keys are always upper-cased and the groups are upper-cased as they are read, so every
        /// lookup upper-cases its filter first. The map stays empty when the file is missing or
        /// cannot be read.
        /// </summary>
        private Dictionary<string, ArrayList> m_PropertyList = new Dictionary<string, ArrayList>();

        /// <summary>
        /// True only when the server holds the '_' entry that a 'reg -g *' writes. An unknown
        /// server returns false.
        /// </summary>
        public bool IsIncludeAll(String sExchFilter)
        {
            if (m_PropertyList.ContainsKey(sExchFilter.ToUpper()))
            {
                ArrayList sgList = m_PropertyList[sExchFilter.ToUpper()];
                for (int i = 0; i < sgList.Count; i++)
                {
                    if (((String)sgList[i]).CompareTo("_") == 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches without regard to case. Stored groups are already upper case, but both sides are
        /// upper-cased anyway, so the order of calls doesn't matter here.
        /// </summary>
        public bool IsExist(String sExchFilter, String sSGFilter)
        {
            if (m_PropertyList.ContainsKey(sExchFilter.ToUpper()))
            {
                ArrayList sgList = m_PropertyList[sExchFilter.ToUpper()];
                for (int i = 0; i < sgList.Count; i++)
                {
                    if (((String)sgList[i]).ToUpper().CompareTo(sSGFilter.ToUpper()) == 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends the upper-cased server names to the caller's list without clearing it, in the
        /// dictionary's enumeration order. An empty map adds nothing.
        /// </summary>
        public void GetPropertyNames(ref ArrayList arryPropertyNames)
        {
            if (m_PropertyList.Count > 0)
            {
                IEnumerator<KeyValuePair<string, ArrayList>> iter = m_PropertyList.GetEnumerator();
                while (iter.MoveNext())
                {
                    arryPropertyNames.Add(iter.Current.Key);
                }
            }
        }

        /// <summary>
        /// Prints one row per stored group under a header and a footer with the row count. The
        /// value "*" selects every server; any other value selects that one server, looked up
        /// without regard to case.
        /// </summary>
        public void PrintProperties(String szExchFilter)
        {
            int iNumOfEntries = 0;

            System.Console.WriteLine("\n-----------------------------------------------------------------------------------");
            System.Console.WriteLine("\nRecovery Manager for Exchange Server Registration Table");
            System.Console.WriteLine("\n===================================================================================");
            System.Console.WriteLine(String.Format("  {0,-30}  {1}",
                                    "Exchange Server Name",
                                    "Storage Group Name"));
            System.Console.WriteLine("===================================================================================");
            

            // The "*" filter is matched exactly, so a server actually named "*" could not be shown
            // on its own.
            if (szExchFilter.CompareTo("*") == 0)
            {
                for (Dictionary<string, ArrayList>.Enumerator iter = m_PropertyList.GetEnumerator(); iter.MoveNext();)
                {
                    KeyValuePair<string, ArrayList> kv = iter.Current;
                    ArrayList sgList = kv.Value;
                    for (int sgIndex=0;sgIndex < sgList.Count;sgIndex++)
                    {
                        // The '_' marker is shown as "<All Storage Groups>" and still counts as
                        // one entry.
                        if (((String)sgList[sgIndex]).CompareTo("_") == 0)
                        {
                            System.Console.WriteLine(String.Format("  {0,-30}  {1}",
                                                        kv.Key,
                                                        "<All Storage Groups>"));
                        }
                        else
                        {
                            System.Console.WriteLine(String.Format("  {0,-30}  {1}", 
                                                        kv.Key, 
                                                        sgList[sgIndex]));
                        }
                        iNumOfEntries++;
                    }
                }
            }
            else
            {
                // An unregistered server prints a notice instead of rows and a total of 0.
                if (m_PropertyList.ContainsKey(szExchFilter.ToUpper()))
                {
                    ArrayList sgList = m_PropertyList[szExchFilter.ToUpper()];
                    for (int i = 0; i < sgList.Count; i++)
                    {
                        if (((String)sgList[i]).CompareTo("_") == 0)
                        {
                            // Rows show the server name as the caller typed it, not the
                            // upper-cased key.
                            System.Console.WriteLine(String.Format("  {0,-30}  {1}",
                                                        szExchFilter,
                                                        "<All Storage Groups>"));
                        }
                        else
                        {
                            System.Console.WriteLine(String.Format("  {0,-30}  {1}",
                                                        szExchFilter,
                                                        sgList[i]));
                        }
                        iNumOfEntries++;
                    }
                }
                else
                {
                    System.Console.WriteLine("The specified server is not registered."); 
                }
            }
            System.Console.WriteLine("===================================================================================");
            System.Console.WriteLine("Total registered entries: {0}", iNumOfEntries.ToString());
        }

        /// <summary>
        /// Loads every active registration line into the map. Any exception, including a missing
        /// file, is swallowed, which leaves the map empty or only partly filled.
        /// </summary>
        public void ReadProperties()
        {
            try
            {
                // The path depends on the USERPROFILE of the running user, so each user account
                // has its own registration file.
                String PropertyFilePath = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\vcdbaExchange.properties";
                StreamReader reader = File.OpenText(PropertyFilePath);

                String sLine = null;
                while ((sLine = reader.ReadLine()) != null)
                {
                    // Empty lines, comment lines starting with '#', and lines without the
                    // register.servers.name. prefix are skipped.
                    if ((sLine.Length > 0) && (sLine[0] != '#') && (sLine.Contains("register.servers.name.")))
                    {
                        // Get the information from properties
                        int iFirstEqual = sLine.LastIndexOf("=");
                        // The marker is searched in the value, which has the form SERVER._.GROUP.
                        // The key also contains "._.", but that lies before the '=' and so cannot
                        // be the last match unless the value lacks one.
                        int iEndMark = sLine.LastIndexOf("._.");
                        // Lines whose value has no "._." fail this test and are ignored.
                        if ((iFirstEqual > 0) && (iEndMark > iFirstEqual))
                        {
                            // Example: "...=SRV1._.SG2" takes the text between '=' and the marker,
                            // giving "SRV1", and the text after the 3-character marker, giving
                            // "SG2". For "=SRV1._._" the last marker sits before the final '_', so
                            // the group becomes "_".
                            String sExchServerName = sLine.Substring(iFirstEqual + 1, iEndMark - 1 - iFirstEqual);
                            String sStorageGroupName = sLine.Substring(iEndMark + 3);

                            if (m_PropertyList.ContainsKey(sExchServerName.ToUpper()))
                            {
                                ArrayList sgList = m_PropertyList[sExchServerName.ToUpper()];
                                // Duplicate lines in the file would add the same group twice;
                                // AddProperties keeps the file free of them.
                                sgList.Add(sStorageGroupName.ToUpper());
                            }
                            else
                            {
                                ArrayList sgList = new ArrayList();
                                sgList.Add(sStorageGroupName.ToUpper());
                                m_PropertyList.Add(sExchServerName.ToUpper(), sgList);
                            }
                        }
                    }
                }
                // Reached only on success; when an exception occurs the reader is left for the
                // runtime to release.
                reader.Close();
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Rewrites the file through a .tmp copy, dropping every line whose value after the last
        /// '=' is "SERVER._.GROUP", upper-cased. An empty group name drops every value that starts
        /// with "SERVER._.", i.e. all of that server's entries. Every error is swallowed.
        /// </summary>
        public void DeleteProperties(String szExchName, String szSGName)
        {
            try
            {
                String PropertyFilePath = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\vcdbaExchange.properties";
                String PropertyTmpFilePath = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\vcdbaExchange.properties.tmp";
                // Clears any temporary file left by an earlier run before this rewrite.
                if (File.Exists(PropertyTmpFilePath))
                {
                    File.Delete(PropertyTmpFilePath);
                }

                //copy old to tmp file skip entry to be deleted
                StreamReader reader = new StreamReader(PropertyFilePath);
                StreamWriter writer = new StreamWriter(PropertyTmpFilePath);

                String sLine = null;
                // Example: ("srv1", "sg2") gives "SRV1._.SG2", an exact match. ("srv1", "") gives
                // the prefix "SRV1._.", which matches every group of the server, including '_'.
                String sRemoveFilter = szExchName.ToUpper() + "._." + szSGName.ToUpper();
                while ((sLine = reader.ReadLine()) != null)
                {
                    // The value after the last '=' is SERVER._.GROUP, as ReadProperties reads it.
                    String sEntry = sLine.Substring(sLine.LastIndexOf("=") + 1).ToUpper();
                    // A line without '=' makes LastIndexOf return -1, so the whole line is
                    // compared. Lines that don't match, comment lines among them, are copied
                    // unchanged.
                    if (szSGName.Length > 0 ? sEntry.CompareTo(sRemoveFilter) != 0 : !sEntry.StartsWith(sRemoveFilter))
                    {
                        writer.WriteLine(sLine);
                    }
                }
                writer.Close();
                reader.Close();

                // Rename tmp file to old one
                File.Replace(PropertyTmpFilePath, PropertyFilePath, null);
                // File.Replace has already moved the temporary file into place, and File.Delete
                // does not throw when a file is missing.
                File.Delete(PropertyTmpFilePath);
                
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds one SERVER._.GROUP line, first removing any line that already contains it so the
        /// entry is never duplicated. It returns false when reading or writing the file failed.
        /// </summary>
        public bool AddProperties(String szExchangeServer, String szStorageGroup)
        {
            try
            {
                String PropertyFilePath = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\vcdbaExchange.properties";
                String PropertyTmpFilePath = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\vcdbaExchange.properties.tmp";
                
                // Spaces in the key part are escaped with a backslash so the key has no bare
                // spaces. The value after '=' keeps the name as given.
                String sSGName = szStorageGroup;
                sSGName = sSGName.Replace(" ", "\\ ");

                // Example: ("srv1", "First SG") gives "register.servers.name.SRV1._.FIRST\
                // SG=SRV1._.FIRST SG". ReadProperties later parses only the part after '=', giving
                // server SRV1 and group FIRST SG.
                String entry = "register.servers.name." 
                                + szExchangeServer.ToUpper() + "._." + sSGName.ToUpper() + "="
                                + szExchangeServer.ToUpper() + "._." + szStorageGroup.ToUpper();
                if (File.Exists(PropertyTmpFilePath))
                {
                    File.Delete(PropertyTmpFilePath);
                }

                // If cannot find the file, then create a new one
                if (! File.Exists(PropertyFilePath))
                {
                    // When the file is missing, it is created holding just this entry and no
                    // temporary copy is needed.
                    StreamWriter writer = new StreamWriter(PropertyFilePath);
                    writer.WriteLine(entry);
                    writer.Close();
                }
                else
                {
                    // Otherwise, copy the existing entries and add the new one
                    StreamReader reader = new StreamReader(PropertyFilePath);
                    StreamWriter writer = new StreamWriter(PropertyTmpFilePath);

                    String sLine = null;
                    while ((sLine = reader.ReadLine()) != null)
                    {
                        // The comparison ignores case. Since the old copy is dropped and the entry
                        // is added again at the end, registering a group again moves its line to
                        // the bottom.
                        if (sLine.ToUpper().Contains(entry.ToUpper()))
                        {
                            continue;
                        }
                        writer.WriteLine(sLine);
                    }
                    writer.WriteLine(entry);
                    writer.Close();
                    reader.Close();

                    // Rename tmp file to old one
                    File.Replace(PropertyTmpFilePath, PropertyFilePath, null);
                    File.Delete(PropertyTmpFilePath);
                }
            }
            catch (Exception)
            {
                // Any I/O failure returns false, and Main turns that into exit code 1. A temporary
                // file or a partly written file may be left behind.
                return false;
            }
            return true;
        }

    }
    
}
