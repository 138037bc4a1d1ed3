/*
 * Reads Exchange configuration from Active Directory and either prints it or records it in
 * per-server ServerInfo.xml files. It also answers narrower questions about one server's storage
 * groups. Each query method binds to RootDSE to find the configuration naming context, searches it
 * for Exchange server objects by cn, then calls searchContainer beneath each server's
 * distinguished name to reach storage groups and, beneath those, mailbox and public stores. In
 * non-verbose mode QueryExchangeInfo deletes a server's file, then calls GenerateXMLContnet once
 * per storage group and once per store, and each call loads, updates and saves that same file.
 * SetRepositoryPath must be called first, because the repository prefix is shared state read when
 * those file paths are built.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.DirectoryServices;
using System.Xml;
using System.Xml.Serialization;

namespace regServer
{
	// ExchangeInfo
	internal class ExchangeInfo
	{
		// Fields
		private XmlTextWriter xmlWriter = null;
		private XmlTextReader xmlReader = null;
		private ArrayList  aDrvList = new ArrayList();
		/// <summary>
		/// Prefix placed directly before the server cn to form each server's folder, with no
		/// separator added, so it needs a trailing backslash; left empty, the folders are relative
		/// to the current directory.
		/// </summary>
		private String sRepositoryPath = "";

		//-------------------------------------------
		//	-----	Fuctions for the XML writer ( for discovery )
		//-------------------------------------------

		// Functions XmlCreating
		private XmlElement CreateInfoNode(XmlDocument XMLFile, string sNodeName, string sNodeValue)
		{
			XmlElement oNodeNew;
			XmlText oTextNode;

			// Builds an element holding one text child; the element is not attached, so the caller
			// must append it where it belongs.
			oTextNode = XMLFile.CreateTextNode ( sNodeValue );
			oNodeNew = XMLFile.CreateElement(sNodeName);
			oNodeNew.AppendChild(oTextNode);
			return oNodeNew;
		}

		/// <summary>
		/// Stores the prefix that QueryExchangeInfo uses when it deletes and rebuilds each server's
		/// ServerInfo.xml; call it before that method.
		/// </summary>
		public void SetRepositoryPath( String sRepPath)
		{
			sRepositoryPath = sRepPath;
		}

		/// <summary>
		/// Builds the FILEHEADER block from the given version, the machine name, the user name and
		/// the current date as a long date string. It runs only when a file is created, so
		/// GeneratedOn and UpdatedOn are both set to the creation date.
		/// </summary>
		private XmlElement CreateOutputFileHeader(XmlDocument pDoc, string sVersion)
		{
			XmlElement ndParent = pDoc.CreateElement("FILEHEADER");
			ndParent.AppendChild(CreateInfoNode(pDoc, "Version", sVersion));
			ndParent.AppendChild(CreateInfoNode(pDoc, "GeneratedOnHost", Environment.MachineName));
			ndParent.AppendChild(CreateInfoNode(pDoc, "GeneratedByUser", Environment.UserName));
			ndParent.AppendChild(CreateInfoNode(pDoc, "GeneratedOn", DateTime.Now.ToLongDateString()));
			ndParent.AppendChild(CreateInfoNode(pDoc, "UpdatedOn", DateTime.Now.ToLongDateString()));
			return ndParent;
		}

		public void GenerateXMLContnet(String sXMLFolderPath, String sExchServer, String sStorageGroup, String sLogPath, String sSysPath, String sStoreType,
									   String sDBStoreName, String sDBPath, String sSLVPath, String sStoreStatus)
		{
			bool		bExistingFile = true;
			string		sXMLFilePath = "";

			XmlDocument xmlDoc = new XmlDocument();
			XmlElement ndRoot = null ;
	        XmlElement ndNew, ndParent;
			XmlElement ndStorageGroup = null;

			// Make sure the target folder is there
			if (!Directory.Exists(sXMLFolderPath))
			{
				// A failure to create the folder is ignored here; the Save at the end then throws,
				// leaving the exception to the caller.
				try {
					Directory.CreateDirectory(sXMLFolderPath);
				} catch (Exception) {}
			}

			// See if the XML file exists.
			sXMLFilePath = sXMLFolderPath + "\\ServerInfo.xml";
			if (File.Exists(sXMLFilePath))
			{
				// A file that cannot be parsed throws from Load, which sits outside the try below,
				// so that exception reaches the caller.
				xmlDoc.Load(@sXMLFilePath);
				try {
					// The storage-group container is the anchor for every later lookup; if the
					// query throws, the loaded content is discarded and a new skeleton is built
					// below.
					ndStorageGroup = (XmlElement) xmlDoc.SelectSingleNode("//RMXMLFILE/ROOT/SERVER/ENTITY[@type='StorageGroups']");
				} catch (Exception) { bExistingFile = false; xmlDoc.RemoveAll(); }
			} else {
				bExistingFile = false;
			}

			// Builds the skeleton RMXMLFILE > FILEHEADER, ROOT > SERVER >
			// ENTITY[type=StorageGroups] and keeps a reference to that last node as the starting
			// point for the lookups that follow.
			if (bExistingFile == false)
			{
                XmlProcessingInstruction xmlDecl = xmlDoc.CreateProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"); 
		        // With a null reference node InsertBefore appends, and since the document is empty
		        // at this point the declaration becomes its first node.
		        xmlDoc.InsertBefore(xmlDecl, null);
		
                ndRoot = xmlDoc.CreateElement("RMXMLFILE");
                ndRoot.SetAttribute("name", "ServerInfo.xml");
                xmlDoc.AppendChild(ndRoot);
                // The header is added before ROOT, so it precedes the server data in the saved
                // file; the literal is written as the file's Version value.
                xmlDoc.DocumentElement.AppendChild(CreateOutputFileHeader(xmlDoc, "2.2.4"));

                ndNew = xmlDoc.CreateElement("ROOT");
                ndNew.SetAttribute("module", "Exchange");
                ndNew.SetAttribute("datatype", "ExchInfo");

				// Server Name
                ndParent = xmlDoc.CreateElement("SERVER");
                // The server name is recorded only when the file is created; a loaded file keeps
                // whatever SERVER name it already holds.
                ndParent.SetAttribute("name", sExchServer);
                ndNew.AppendChild(ndParent);

				// Storage Groups
				XmlElement ndTempSG;
                ndTempSG = xmlDoc.CreateElement("ENTITY");
                ndTempSG.SetAttribute("type", "StorageGroups");
                // AppendChild returns the node it added, so ndStorageGroup points at the live
                // StorageGroups element inside the document.
                ndStorageGroup = (XmlElement) ndParent.AppendChild(ndTempSG);
                xmlDoc.DocumentElement.AppendChild(ndNew);
			}
			
			XmlElement ndTempSG2;
			// Looks for an existing child with this group name; XPathLiteral quotes the name so
			// that an apostrophe in it cannot break the expression.
			ndTempSG2 = (XmlElement) ndStorageGroup.SelectSingleNode("ENTITY[@value=" + XPathLiteral(sStorageGroup) + "]");
			
			if ( ndTempSG2 != null)
			{
				// From here on, ndStorageGroup serves as a cursor that moves down the tree: group,
				// then store container, then store.
				ndStorageGroup = ndTempSG2;
			}
			else
			{
				ndTempSG2 = xmlDoc.CreateElement("ENTITY");
                ndTempSG2.SetAttribute("type", "StorageGroup");
				ndTempSG2.SetAttribute("value", sStorageGroup);
				ndStorageGroup = (XmlElement) ndStorageGroup.AppendChild(ndTempSG2 );
			}

			// --- Path stuff --- START 
			XmlNode nDel;
			// Each value is written only when non-null. The old child of the same name is removed
			// first so there is at most one, and the new one is appended last, which can change
			// child order. Store-level calls pass null here, so the group's paths survive them.
			if (sLogPath != null)
			{
				nDel = ndStorageGroup.SelectSingleNode("LogFilePath");
				if (nDel != null) { ndStorageGroup.RemoveChild( nDel);	}
				ndStorageGroup.AppendChild(CreateInfoNode(xmlDoc, "LogFilePath", sLogPath));
			}
			if (sSysPath != null)
			{
				nDel = ndStorageGroup.SelectSingleNode("SystemFilePath");
				if (nDel != null) { ndStorageGroup.RemoveChild( nDel);	}
				ndStorageGroup.AppendChild(CreateInfoNode(xmlDoc, "SystemFilePath", sSysPath));
			}
			// --- Path stuff --- END 


			XmlElement ndCheck;
			// The type match ignores case by upper-casing the input. Any other type, such as the
			// StorageGroup passed for group-level updates, matches neither branch and leaves the
			// cursor on the group node.
			if (sStoreType.ToUpper().CompareTo("MAILBOXSTORES") == 0)
			{
                ndCheck = (XmlElement)ndStorageGroup.SelectSingleNode("ENTITY[@type='MailBoxStores']");
                if (ndCheck != null)
                {
                    ndStorageGroup = ndCheck;
                }
                else
                {
                    ndCheck = xmlDoc.CreateElement("ENTITY");
                    ndCheck.SetAttribute("type", "MailBoxStores");
                    ndStorageGroup = (XmlElement) ndStorageGroup.AppendChild(ndCheck);
                }

                // Finds or creates the MailBoxStore entry named by sDBStoreName under the
                // MailBoxStores container.
                ndCheck = (XmlElement)ndStorageGroup.SelectSingleNode("ENTITY[@value=" + XPathLiteral(sDBStoreName) + "]");
                if (ndCheck != null)
                {
                    ndStorageGroup = ndCheck;
                }
                else
                {
                    ndCheck = xmlDoc.CreateElement("ENTITY");
                    ndCheck.SetAttribute("type", "MailBoxStore");
                    ndCheck.SetAttribute("value", sDBStoreName);
                    ndStorageGroup = (XmlElement) ndStorageGroup.AppendChild(ndCheck);
                }
			}
			else if (sStoreType.ToUpper().CompareTo("PUBLICSTORES") == 0)
			{
                // Same find-or-create steps as the mailbox branch, under a PublicStores container
                // with PublicStore entries.
                ndCheck = (XmlElement)ndStorageGroup.SelectSingleNode("ENTITY[@type='PublicStores']");
                if (ndCheck != null)
                {
                    ndStorageGroup = ndCheck;
                }
                else
                {
                    ndCheck = xmlDoc.CreateElement("ENTITY");
                    ndCheck.SetAttribute("type", "PublicStores");
                    ndStorageGroup = (XmlElement)ndStorageGroup.AppendChild(ndCheck);
                }

                ndCheck = (XmlElement)ndStorageGroup.SelectSingleNode("ENTITY[@value=" + XPathLiteral(sDBStoreName) + "]");
                if (ndCheck != null)
                {
                    ndStorageGroup = ndCheck;
                }
                else
                {
                    ndCheck = xmlDoc.CreateElement("ENTITY");
                    ndCheck.SetAttribute("type", "PublicStore");
                    ndCheck.SetAttribute("value", sDBStoreName);
                    ndStorageGroup = (XmlElement) ndStorageGroup.AppendChild(ndCheck);
                }
			}

			// These fields land on whichever node the cursor reached; callers pass null for them
			// on group-level updates, so nothing is written in that case.
			if (sDBPath != null)
			{
				nDel = ndStorageGroup.SelectSingleNode("DBPath");
				if (nDel != null) { ndStorageGroup.RemoveChild( nDel);	}
				ndStorageGroup.AppendChild(CreateInfoNode(xmlDoc, "DBPath", sDBPath));
			}

			if (sSLVPath != null)
			{
				nDel = ndStorageGroup.SelectSingleNode("SLVPath");
				if (nDel != null) { ndStorageGroup.RemoveChild( nDel);	}
				ndStorageGroup.AppendChild(CreateInfoNode(xmlDoc, "SLVPath", sSLVPath));
			}

			// The Offline node holds the status string exactly as given and is replaced on every
			// call where that string is non-null.
			if (sStoreStatus != null)
			{
				nDel = ndStorageGroup.SelectSingleNode("Offline");
				if (nDel != null) { ndStorageGroup.RemoveChild( nDel);	}
				ndStorageGroup.AppendChild(CreateInfoNode(xmlDoc, "Offline", sStoreStatus));
			}

			// Every call rewrites the whole file, so each per-store call from QueryExchangeInfo
			// loads and saves it in turn.
			xmlDoc.Save(@sXMLFilePath);
		}

		//-------------------------------------------
		//	-----	Escape a value before it goes into an LDAP filter
		//-------------------------------------------
		private static string EscapeLdapFilterValue(string sValue)
		{
			// Escapes characters that carry meaning in an LDAP search filter as a backslash plus
			// two hex digits, one character at a time, so the input cannot add filter terms. For
			// example, EX*1 becomes EX\2a1 and matches that literal name instead of any name
			// starting with EX. Null is passed through unchanged.
			if (sValue == null) return null;
			StringBuilder sb = new StringBuilder();
			foreach (char ch in sValue)
			{
				switch (ch)
				{
					case '\\': sb.Append("\\5c"); break;
					case '*': sb.Append("\\2a"); break;
					case '(': sb.Append("\\28"); break;
					case ')': sb.Append("\\29"); break;
					case '\0': sb.Append("\\00"); break;
					default: sb.Append(ch); break;
				}
			}
			return sb.ToString();
		}

		//-------------------------------------------
		//	-----	Quote a name for an XPath, with concat() where it holds an apostrophe
		//-------------------------------------------
		private static string XPathLiteral(string sValue)
		{
			// XPath 1.0 string literals have no escape, so a value without apostrophes is simply
			// wrapped in them. Otherwise each apostrophe is split out into a double-quoted piece
			// joined by concat(): Site'A becomes concat('Site',"'",'A').
			if (sValue == null || sValue.IndexOf('\'') < 0) return "'" + sValue + "'";
			return "concat('" + sValue.Replace("'", "',\"'\",'") + "')";
		}

		//-------------------------------------------
		//	-----	Search Ldap directory for containers that fit the filter
		//-------------------------------------------
        public SearchResultCollection searchContainer(string sContainerDN, string fltr)
        {
            // Binds to the given DN and searches its whole subtree with the filter. Callers read
            // distinguishedName from the loaded properties but fetch other attributes through
            // GetDirectoryEntry, which binds to the full object. Any exception is swallowed and
            // null is returned; callers then fail on Count or foreach inside their own try blocks
            // and report false.
            try
            {
                //Bind to the AD using the non-connect-specific DirectoryEntry path
                DirectoryEntry ADSearchRoot = new DirectoryEntry("LDAP://" + sContainerDN);

                //Build an ADSI searcher
                DirectorySearcher searcher = new DirectorySearcher(ADSearchRoot);
                searcher.Filter = fltr;
                searcher.SearchScope = SearchScope.Subtree;
                searcher.PropertiesToLoad.Add("cn");
                searcher.PropertiesToLoad.Add("distinguishedName");
                searcher.PropertiesToLoad.Add("homeMDBBL");
                return searcher.FindAll();

            }
            catch (Exception)
            {
            }
            return null;
        }

		//-------------------------------------------
		//	-----	Fuctionss for the registration & rescaning
		//-------------------------------------------
		public bool QueryStorageGroupList(String sExchangeServer, ref ArrayList arrySGList)
		{
			// Appends the cn of every storage group under each server whose cn matches. The list
			// is not cleared, so earlier entries stay. Returns false when no server matches, when
			// a matching server has no storage group, or on any exception, and by then the list
			// may already hold some names.
			bool fReturn = true;
			DirectoryEntry ADRoot = null;
			DirectoryEntry ADChild = null;
			
			try {
				// RootDSE supplies the configuration naming context, which becomes the search root
				// for the server query below.
				ADRoot = new DirectoryEntry("LDAP://RootDSE");
				String configPath = ADRoot.Properties["configurationNamingContext"].Value.ToString();
				ADChild = new DirectoryEntry("LDAP://" + configPath);

				DirectorySearcher ADSearcher = new DirectorySearcher( ADChild);

				// Both objectCategory and objectClass must match, and the cn must equal the
				// escaped server name.
				ADSearcher.Filter = "(&(objectCategory=msExchExchangeServer)(objectClass=msExchExchangeServer)(cn=" + EscapeLdapFilterValue(sExchangeServer) + "))";

				SearchResultCollection res = ADSearcher.FindAll();
				if (res.Count == 0) fReturn = false;

				foreach(SearchResult r in res)
				{
					SearchResultCollection searchResult = searchContainer(r.Properties["distinguishedName"][0].ToString(), 
						"(&(objectCategory=msExchStorageGroup))");

					if (searchResult.Count == 0)  fReturn = false;

					for (int j = 0; j < searchResult.Count; j++)
					{
						arrySGList.Add( searchResult[j].GetDirectoryEntry().Properties["cn"].Value.ToString() );
					}
				}
			} catch (Exception) {
				fReturn = false;
			}
			
			// Closing both entries after the try, not inside it, releases them on success and on
			// failure; either may still be null if binding failed early.
			if (ADChild != null) ADChild.Close();
			if (ADRoot != null) ADRoot.Close();
			return fReturn;
		}

		//-------------------------------------------
		//	-----	Fuctionss for the registration & rescaning
		//-------------------------------------------
		public bool QueryExchangeInfo(String sExchangeServer, Boolean bIsVerb)
		{
			// Walks every server, or only the named one, down through storage groups to mailbox
			// and public stores. With bIsVerb it prints each level to the console; otherwise it
			// writes each level into that server's ServerInfo.xml. Returns false when no server
			// matches or any step throws; a server without storage groups is skipped without
			// changing the result.
			bool fReturn = true;
			DirectoryEntry ADRoot = null;
			DirectoryEntry ADChild = null;
			
			try {
				ADRoot = new DirectoryEntry("LDAP://RootDSE");
				String configPath = ADRoot.Properties["configurationNamingContext"].Value.ToString();
				ADChild = new DirectoryEntry("LDAP://" + configPath);

				DirectorySearcher ADSearcher = new DirectorySearcher( ADChild);

				// A null name drops the cn term, so the search returns every Exchange server.
				if (sExchangeServer == null)
				{
					ADSearcher.Filter = "(&(objectCategory=msExchExchangeServer)(objectClass=msExchExchangeServer))";
				}
				else
				{
					ADSearcher.Filter = "(&(objectCategory=msExchExchangeServer)(objectClass=msExchExchangeServer)(cn=" + EscapeLdapFilterValue(sExchangeServer) + "))";
				}

				SearchResultCollection res = ADSearcher.FindAll();
				if (res.Count == 0)
				{
					if (sExchangeServer == null)
						Console.WriteLine("Unable to find any Exchange Server.");
					else
						Console.WriteLine("Unable to find Exchange Server <" + sExchangeServer + ">");
					fReturn = false;
				}
				else
				{
					foreach(SearchResult r in res)
					{
						// Exchange Server Name
                        if (bIsVerb)
                        {
                            System.Console.WriteLine("===================================================");
                            System.Console.WriteLine("Exchange server name: " + r.GetDirectoryEntry().Properties["cn"].Value.ToString());
                            System.Console.WriteLine("===================================================");
                        }
                        else if (File.Exists(sRepositoryPath + r.GetDirectoryEntry().Properties["cn"].Value.ToString() + "\\ServerInfo.xml"))
                        {
                            try {
                                File.Delete(sRepositoryPath + r.GetDirectoryEntry().Properties["cn"].Value.ToString() + "\\ServerInfo.xml");
							} catch (Exception) {}
						}

						// Storage Group
						SearchResultCollection searchResult = searchContainer(r.Properties["distinguishedName"][0].ToString(), 
							"(&(objectCategory=msExchStorageGroup))");
						if (searchResult.Count == 0)
						{
							if (bIsVerb)
							{
								Console.WriteLine("Unable to find any storage group in Active Directory.");
							}
						}
						else
						{
							for (int j = 0; j < searchResult.Count; j++)
							{
								// Storage Group
								if (bIsVerb)
								{
									Console.WriteLine("  Storage Group Name: " + searchResult[j].GetDirectoryEntry().Properties["cn"].Value.ToString());
								}
								else
								{
									// Records the group's log and system paths; the StorageGroup
									// type matches neither store branch of GenerateXMLContnet, so
									// only group-level nodes change.
									GenerateXMLContnet( sRepositoryPath + r.GetDirectoryEntry().Properties["cn"].Value.ToString(), 
										r.GetDirectoryEntry().Properties["cn"].Value.ToString(), 
										searchResult[j].GetDirectoryEntry().Properties["cn"].Value.ToString(),
										searchResult[j].GetDirectoryEntry().Properties["msExchESEParamLogFilePath"].Value.ToString(),
										searchResult[j].GetDirectoryEntry().Properties["msExchESEParamSystemPath"].Value.ToString(),
										"StorageGroup", null, null, null, null);
								}

								// Storage Group Path
								if (bIsVerb)
								{
									Console.WriteLine("  Log File Path: " + searchResult[j].GetDirectoryEntry().Properties["msExchESEParamLogFilePath"].Value.ToString());
									Console.WriteLine("  System File Path: " + searchResult[j].GetDirectoryEntry().Properties["msExchESEParamSystemPath"].Value.ToString());
								}

								// Get all the databases
								SearchResultCollection mailboxStores = 
									searchContainer(searchResult[j].Properties["distinguishedName"][0].ToString(), "(&(objectCategory=msExchPrivateMDB))");
								foreach(SearchResult r1 in mailboxStores)
								{
									string	sOffline;
									string	sDBStoreName, sDBPath, sSLVPath;

									// Defaults to "true" when the directory has no
									// msExchEDBOffline value; otherwise the attribute's own text
									// is used.
									sOffline = "true";
									// Casting the null Value of a missing attribute gives null,
									// which the verbose branch skips printing and
									// GenerateXMLContnet skips writing.
									sDBStoreName = (string)r1.GetDirectoryEntry().Properties["cn"].Value;
									sDBPath = (string)r1.GetDirectoryEntry().Properties["msExchEDBFile"].Value;
									sSLVPath = (string)r1.GetDirectoryEntry().Properties["msExchSLVFile"].Value;
									
									Object oOffline = r1.GetDirectoryEntry().Properties["msExchEDBOffline"].Value;
									if ( oOffline != null) { sOffline = oOffline.ToString(); }
									
									// Store Name
									if (bIsVerb)
									{
										if (sDBStoreName != null)
										{
											Console.WriteLine("    MailBox Store Name: " + sDBStoreName);
										}
										if (sDBPath != null)
										{
											Console.WriteLine("      Databse Path: " + sDBPath);
										}
										if (sSLVPath != null)
										{
											Console.WriteLine("      Streaming Database Path: " + sSLVPath);
										}
										if (sOffline != null)
										{
											Console.WriteLine("      Database Offline: " + sOffline);
										}
									}
									else
									{
										// Null log and system paths leave the group's entries
										// intact while the MailBoxStores branch adds or updates
										// this store.
										GenerateXMLContnet( sRepositoryPath + r.GetDirectoryEntry().Properties["cn"].Value.ToString(), 
											r.GetDirectoryEntry().Properties["cn"].Value.ToString(), 
											searchResult[j].GetDirectoryEntry().Properties["cn"].Value.ToString(),
											null, null,
											"MailBoxStores", sDBStoreName, sDBPath, sSLVPath, sOffline);
									}
								}

								// Public Stores
								SearchResultCollection publicStores = 
									searchContainer(searchResult[j].Properties["distinguishedName"][0].ToString(), 
									"(&(objectCategory=msExchPublicMDB))");
								foreach(SearchResult r2 in publicStores)
								{
									string	sOffline;
									string	sDBStoreName, sDBPath, sSLVPath;

									sOffline = "true";
									sDBStoreName = (string)r2.GetDirectoryEntry().Properties["cn"].Value;
									sDBPath = (string)r2.GetDirectoryEntry().Properties["msExchEDBFile"].Value;
									sSLVPath = (string)r2.GetDirectoryEntry().Properties["msExchSLVFile"].Value;
									
									Object oOffline = r2.GetDirectoryEntry().Properties["msExchEDBOffline"].Value;
									if ( oOffline != null) { sOffline = oOffline.ToString(); }
									
									// Store Name
									if (bIsVerb)
									{
										if (sDBStoreName != null)
										{
											Console.WriteLine("    Public Store Name: " + sDBStoreName);
										}
										if (sDBPath != null)
										{
											Console.WriteLine("      Databse Path: " + sDBPath);
										}
										if (sSLVPath != null)
										{
											Console.WriteLine("      Streaming Database Path: " + sSLVPath);
										}
										if (sOffline != null)
										{
											Console.WriteLine("      Database Offline: " + sOffline);
										}
										
									}
									else
									{
										// Same as the mailbox store call, but routed to the
										// PublicStores branch.
										GenerateXMLContnet( sRepositoryPath + r.GetDirectoryEntry().Properties["cn"].Value.ToString(), 
											r.GetDirectoryEntry().Properties["cn"].Value.ToString(), 
											searchResult[j].GetDirectoryEntry().Properties["cn"].Value.ToString(),
											null, null,
											"PublicStores", sDBStoreName, sDBPath, sSLVPath, sOffline);
									}
								}
							} // for (int j = 0; j < searchResult.Count; j++)
						} // if (searchResult.Count == 0)
					}
				}
			} catch (Exception) {
				// Any exception ends the walk; output already printed and files already saved stay
				// as they are.
				fReturn = false;
			}
			
			if (ADChild != null) ADChild.Close();
			if (ADRoot != null) ADRoot.Close();
			return fReturn;
		}

		/// <summary>
		/// Confirms that a server with this cn exists and has a storage group with the given cn
		/// beneath it. It prints a message and returns false when either is missing or when the
		/// directory cannot be reached.
		/// </summary>
		public bool CheckExchangeStorageGroupName(String sExchSrvName, String sStorageName)
		{
			bool fReturn = true;
			DirectoryEntry ADRoot = null;
			DirectoryEntry ADChild = null;
			
			try {
				ADRoot = new DirectoryEntry("LDAP://RootDSE");
				string configPath = ADRoot.Properties["configurationNamingContext"].Value.ToString();
				ADChild = new DirectoryEntry("LDAP://" + configPath);

				DirectorySearcher ADSearcher = new DirectorySearcher( ADChild);
				// (&(objectCategory=msExchExchangeServer)(objectClass=msExchExchangeServer)
				ADSearcher.Filter = "(&(objectCategory=msExchExchangeServer)(objectClass=msExchExchangeServer)(cn=" + EscapeLdapFilterValue(sExchSrvName) + "))";

				// FindOne takes only the first matching server, and that server's
				// distinguishedName scopes the group search.
				SearchResult aResult = ADSearcher.FindOne(); 
				if (aResult == null)
				{
					Console.WriteLine("Unable to verify <" + sExchSrvName + "> as an existing Exchange server.");
					fReturn = false;
				}
				else
				{
					SearchResultCollection searchResult = searchContainer(aResult.Properties["distinguishedName"][0].ToString(), 
						"(&(objectCategory=msExchStorageGroup)(cn=" + EscapeLdapFilterValue(sStorageName) + "))");
					if (searchResult.Count == 0)
					{
						Console.WriteLine("Unable to find the specified storage group <" + sStorageName + "> in Active Directory.");
						fReturn = false;
					}
				}
			} catch (Exception ex) {
				Console.WriteLine("Unable to get access to LDAP. Exception: " + ex.ToString());
				fReturn = false;
			}

			if (ADChild != null) ADChild.Close();
			if (ADRoot != null) ADRoot.Close();
			return fReturn;
		}

		/// <summary>
		/// Adds to aDrvList the drive root, such as E:\, of the log path, the system path and every
		/// mailbox and public store database and streaming file of the named storage group, adding
		/// each root at most once.
		/// </summary>
		public bool GetDriveListByExchangeStorageGroupName(String sExchSrvName, String sStorageName, ref ArrayList aDrvList)
		{
			bool fReturn = true;
			DirectoryEntry ADRoot = null;
			DirectoryEntry ADChild = null;
			
			try {
				ADRoot = new DirectoryEntry("LDAP://RootDSE");
				String sTempPath = "";
				String configPath = ADRoot.Properties["configurationNamingContext"].Value.ToString();
				ADChild = new DirectoryEntry("LDAP://" + configPath);

				DirectorySearcher ADSearcher = new DirectorySearcher( ADChild);

				ADSearcher.Filter = "(&(objectCategory=msExchExchangeServer)(objectClass=msExchExchangeServer)(cn=" + EscapeLdapFilterValue(sExchSrvName) + "))";

				SearchResult aResult = ADSearcher.FindOne(); 
				if (aResult == null)
				{
					Console.WriteLine("Unable to verify <" + sExchSrvName + "> as an existing Exchange server.");
					fReturn = false;
				}
				else
				{
					// Only the first matching group, searchResult[0], is used below.
					SearchResultCollection searchResult = searchContainer(aResult.Properties["distinguishedName"][0].ToString(), 
						"(&(objectCategory=msExchStorageGroup)(cn=" + EscapeLdapFilterValue(sStorageName) + "))");
					if (searchResult.Count == 0)
					{
						Console.WriteLine("Unable to find the specified storage group <" + sStorageName + "> in Active Directory.");
						fReturn = false;
					}
					else
					{
						// Log File Path
						sTempPath =
							(string) searchResult[0].GetDirectoryEntry().Properties["msExchESEParamLogFilePath"].Value;
				        // The drive root is the path's first character plus :\, upper-cased before
				        // use; for example, e:\Logs\SG1 gives E:\. A null or empty path throws
				        // here, and the catch turns that into false with the list partly filled.
				        sTempPath = sTempPath[0] + ":\\";
						// BinarySearch returns a negative number when the root is absent, so each
						// root is added only once. This first search relies on the list already
						// being sorted when it is passed in, while later searches sort it first.
						if (aDrvList.BinarySearch(sTempPath.ToUpper()) < 0)
						{
							aDrvList.Add(sTempPath.ToUpper());
						}
				        // Keeps the list sorted so the next BinarySearch gives a valid answer; the
				        // same sort-then-search order repeats below.
				        aDrvList.Sort();

						// System File Path
						sTempPath =
							(string) searchResult[0].GetDirectoryEntry().Properties["msExchESEParamSystemPath"].Value;
				        sTempPath = sTempPath[0] + ":\\";
				        aDrvList.Sort();
						if (aDrvList.BinarySearch(sTempPath.ToUpper()) < 0)
						{
							aDrvList.Add(sTempPath.ToUpper());
						}

						// Get all the databases
						SearchResultCollection mailboxStores = 
							searchContainer(searchResult[0].Properties["distinguishedName"][0].ToString(), 
							"(&(objectCategory=msExchPrivateMDB))");
						// Each store contributes the roots of both its database file and its
						// streaming file.
						foreach(SearchResult r1 in mailboxStores)
						{
							sTempPath =
								(string) r1.GetDirectoryEntry().Properties["msExchEDBFile"].Value;
					        sTempPath = sTempPath[0] + ":\\";
					        aDrvList.Sort();
							if (aDrvList.BinarySearch(sTempPath.ToUpper()) < 0)
							{
								aDrvList.Add(sTempPath.ToUpper());
							}

							sTempPath =
								(string) r1.GetDirectoryEntry().Properties["msExchSLVFile"].Value;
					        sTempPath = sTempPath[0] + ":\\";
					        aDrvList.Sort();
							if (aDrvList.BinarySearch(sTempPath.ToUpper()) < 0)
							{
								aDrvList.Add(sTempPath.ToUpper());
							}
						}

						// Public Stores
						SearchResultCollection publicStores = 
							searchContainer(searchResult[0].Properties["distinguishedName"][0].ToString(), 
							"(&(objectCategory=msExchPublicMDB))");
						// Public stores add their roots in the same way as mailbox stores.
						foreach(SearchResult r2 in publicStores)
						{
							sTempPath =
								(string) r2.GetDirectoryEntry().Properties["msExchEDBFile"].Value;
					        sTempPath = sTempPath[0] + ":\\";
					        aDrvList.Sort();
							if (aDrvList.BinarySearch(sTempPath.ToUpper()) < 0)
							{
								aDrvList.Add(sTempPath.ToUpper());
							}

							sTempPath =
								(string) r2.GetDirectoryEntry().Properties["msExchSLVFile"].Value;
					        sTempPath = sTempPath[0] + ":\\";
					        aDrvList.Sort();
							if (aDrvList.BinarySearch(sTempPath.ToUpper()) < 0)
							{
								aDrvList.Add(sTempPath.ToUpper());
							}
						}
					}
				}

			} catch (Exception) {
				// Any failure returns false; roots added before it stay in the list.
				fReturn = false;
			}
			
			if (ADChild != null) ADChild.Close();
			if (ADRoot != null) ADRoot.Close();
			return fReturn;
		}

	}
}
