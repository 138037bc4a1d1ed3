// Stand-in for Exchange's snap-in Microsoft.Exchange.Management.PowerShell.Admin: the six cmdlets
// EMSAssembly runs, answering from Exchange.xml (the organisation's servers, storage groups and
// databases; @HOST@ there is read as this machine's name). The data file is copied once from beside
// this assembly (bin/) to the folder of the registry value InstallPath; mount-database and
// dismount-database change Mounted there. A name that matches nothing is a non-terminating error:
// it goes to the pipeline's error reader.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;

namespace System.Management.Automation.Runspaces
{
	internal static class ExchangeSnapIn
	{
		internal const string szName = "Microsoft.Exchange.Management.PowerShell.Admin";
		private static readonly string[] aCmdlets = { "get-storagegroup", "get-mailboxdatabase", "get-publicfolderdatabase",
			"mount-database", "dismount-database", "get-storagegroupcopystatus" };

		internal static bool Holds(string szCmdlet)
		{
			return Array.IndexOf(aCmdlets, szCmdlet.ToLower()) >= 0;
		}

		private static string DataFile()
		{
			string szBin = Path.GetDirectoryName(typeof(ExchangeSnapIn).Assembly.Location);
			string szInstall = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange", "InstallPath", null);
			if (szInstall == null)
				return Path.Combine(szBin, "Exchange.xml");
			if (!File.Exists(szInstall + "Exchange.xml"))
				File.Copy(Path.Combine(szBin, "Exchange.xml"), szInstall + "Exchange.xml");
			return szInstall + "Exchange.xml";
		}

		// An identity is the name, or names joined by '\' from the left (server\group\database);
		// it matches an element whose own name and those of its parents end with those names.
		private static bool IsNamed(XmlElement xmlItem, string szIdentity)
		{
			string[] aNames = szIdentity.Split('\\');
			XmlNode xmlNode = xmlItem;
			for (int i = aNames.Length - 1; i >= 0; i--, xmlNode = xmlNode.ParentNode)
			{
				if (!(xmlNode is XmlElement) || string.Compare(((XmlElement)xmlNode).GetAttribute("Name"), aNames[i], true) != 0)
					return false;
			}
			return true;
		}

		private static List<XmlElement> Find(List<XmlElement> aItems, string szIdentity, string szWhat, Queue<object> qErrors)
		{
			List<XmlElement> aFound = aItems.FindAll(x => szIdentity == null || IsNamed(x, szIdentity));
			if (aFound.Count == 0 && szIdentity != null)
				qErrors.Enqueue(new ErrorRecord(new Exception("The " + szWhat + " \"" + szIdentity + "\" was not found."), szWhat + " not found"));
			return aFound;
		}

		private static List<XmlElement> Children(IEnumerable<XmlElement> aParents, string szXPath)
		{
			List<XmlElement> aChildren = new List<XmlElement>();
			foreach (XmlElement xmlParent in aParents)
				foreach (XmlElement xmlChild in xmlParent.SelectNodes(szXPath))
					aChildren.Add(xmlChild);
			return aChildren;
		}

		private static PSObject Output(XmlElement xmlItem)
		{
			PSObject obj = new PSObject();
			foreach (XmlAttribute xmlAttr in xmlItem.Attributes)
				obj.Properties.aMembers.Add(new PSPropertyInfo { Name = xmlAttr.Name, Value = xmlAttr.Value });
			return obj;
		}

		internal static Collection<PSObject> Invoke(Command cmd, Queue<object> qErrors)
		{
			string szData = DataFile();
			XmlDocument xmlData = new XmlDocument();
			xmlData.LoadXml(File.ReadAllText(szData).Replace("@HOST@", Environment.MachineName));
			List<XmlElement> aServers = Children(new XmlElement[] { xmlData.DocumentElement }, "Server");
			List<XmlElement> aGroups = Children(aServers, "StorageGroup");
			List<XmlElement> aOut = new List<XmlElement>();

			switch (cmd.CommandText.ToLower())
			{
				case "get-storagegroup":
					aOut = Find(Children(Find(aServers, cmd.Parameter("server"), "server", qErrors), "StorageGroup"), cmd.Parameter("identity"), "storage group", qErrors);
					break;
				case "get-mailboxdatabase":
					aOut = Children(Find(aGroups, cmd.Parameter("StorageGroup"), "storage group", qErrors), "MailboxDatabase");
					break;
				case "get-publicfolderdatabase":
					aOut = Children(Find(aGroups, cmd.Parameter("StorageGroup"), "storage group", qErrors), "PublicFolderDatabase");
					break;
				case "mount-database":
				case "dismount-database":
					List<XmlElement> aDatabases = Find(Children(aGroups, "MailboxDatabase|PublicFolderDatabase"), cmd.Parameter("identity"), "database", qErrors);
					if (aDatabases.Count > 1)
						qErrors.Enqueue(new ErrorRecord(new Exception("The database \"" + cmd.Parameter("identity") + "\" matches more than one database."), "database ambiguous"));
					else if (aDatabases.Count == 1)
					{
						aDatabases[0].SetAttribute("Mounted", cmd.CommandText.ToLower() == "mount-database" ? "True" : "False");
						xmlData.Save(szData);
					}
					break;
				case "get-storagegroupcopystatus":
					foreach (XmlElement xmlGroup in Find(aGroups, cmd.Parameter("identity"), "storage group", qErrors))
					{
						if (xmlGroup["CopyStatus"] != null)
							aOut.Add(xmlGroup["CopyStatus"]);
						else
							qErrors.Enqueue(new ErrorRecord(new Exception("The storage group \"" + xmlGroup.GetAttribute("Name") + "\" is not replicated."), "storage group not replicated"));
					}
					break;
			}
			return new Collection<PSObject>(aOut.ConvertAll(Output));
		}
	}
}
