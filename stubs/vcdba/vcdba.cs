// Stand-in for the worker vcdba.exe that RMEService runs for RmExch's commands; the real one
// commands the storage array and Exchange's backup interfaces. Written from what RmExch sends and
// what RmExch and the remote objects read back: it keeps the repository under RepPath (virtual
// copies as CVcdbaVCData, Policy.xml as CVcdbaPolicyData, the backup records BackupRepository
// lists; a media restore takes a copy from one of those), and create signals RMEService's ready
// event through its remote object, as named events do not reach another process here; after it,
// a policy that removes the oldest copies has RMEService's SyncDeleteOldVCs remove those over its
// limit. Usage: vcdba.exe <hash> <command> [-switch "value"]...
using System;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using RcUtilWrap;
using vcdbaPSlib;

class Vcdba
{
	const string cszRM = @"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange";
	static string[] m_args;

	static string Arg(string szSwitch)
	{
		int i = Array.IndexOf(m_args, szSwitch);
		return (i > 0 && i + 1 < m_args.Length) ? m_args[i + 1] : null;
	}

	static int Fail(string szMessage)
	{
		Console.WriteLine(szMessage);
		return 1;
	}

	static T Load<T>(string szFile)
	{
		if (!File.Exists(szFile))
			return default(T);
		using (StreamReader reader = new StreamReader(szFile))
			return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
	}

	static void Save(object oData, string szFile)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(szFile));
		using (StreamWriter writer = new StreamWriter(szFile))
			new XmlSerializer(oData.GetType()).Serialize(writer, oData);
	}

	static int Main(string[] args)
	{
		m_args = args;
		string szCmd = args.Length > 1 ? args[1].ToLower() : "";
		string szServer = Arg("-s"), szGroup = Arg("-g"), szTime = Arg("-t");
		string szRepPath = (string)Registry.GetValue(cszRM, "RepPath", null);
		string szGroupDir = szRepPath + "Repository/" + szServer + "/" + szGroup + "/";
		string szVCFile = szGroupDir + szTime + "/" + szGroup + ".xml";
		string szBackupFile = szRepPath + "Repository/" + szServer + "/EXCHBackupRepository.xml";
		Console.WriteLine("vcdba " + string.Join(" ", args, 1, Math.Max(args.Length - 1, 0)));

		CVcdbaVCData vc = Load<CVcdbaVCData>(szVCFile);
		if (vc == null && (Array.IndexOf(new string[] { "mount", "unmount", "remove", "backup", "validate" }, szCmd) >= 0 || (szCmd == "restore" && Arg("-m") == null) || (szCmd == "reset" && szTime != null)))
			return Fail("The virtual copy " + szTime + " of " + szServer + "\\" + szGroup + " is not in the repository.");
		if ((szCmd == "remoterun" || (szCmd == "create" && Array.IndexOf(args, "-rc") > 0)) && new RcUtilWrapper(1, "", "").CheckRCLicense() != 0)
			return Fail("Remote copy is not licensed.");

		switch (szCmd)
		{
			case "create":
				if (szServer == null || szGroup == null)
					return Fail("create needs -s and -g.");
				szTime = DateTime.Now.ToString("MMddyyHHmmss");
				string szHWPRV = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\HWPRV", "InstallDir", null);
				File.WriteAllText(szHWPRV + "snapshotinfo.xml", "<Snapshotinfo><SnapshotSet><TimeStamp>" + szTime + "</TimeStamp></SnapshotSet></Snapshotinfo>");
				vc = new CVcdbaVCData();
				vc.Name = szTime;
				vc.OriginHost = szServer;
				// The array this host reaches, as the installer registered it from the array stand-in.
				vc.InServSerial = int.Parse(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZENTETRA\HWPRV\InServConfig").GetSubKeyNames()[0]);
				vc.VCStatus = "Available";
				vc.VCMountHost = "";
				Save(vc, szGroupDir + szTime + "/" + szGroup + ".xml");
				Directory.CreateDirectory(szGroupDir + szTime + "/BCD");
				File.WriteAllText(szGroupDir + szTime + "/BCD/BCD.xml", "<BCD><Server>" + szServer + "</Server><StorageGroup>" + szGroup + "</StorageGroup><TimeStamp>" + szTime + "</TimeStamp></BCD>");
				ChannelServices.RegisterChannel(new TcpClientChannel(), false);
				string szPort = (string)Registry.GetValue(cszRM + @"\Port", "PortNo", "9933");
				if (!((ExchangeRemoteObject)Activator.GetObject(typeof(ExchangeRemoteObject), "tcp://localhost:" + szPort + "/ExchangeRemoteObject")).FinishCreate(true))
				{
					Directory.Delete(szGroupDir + szTime, true);
					return Fail("RMEService did not take the ready signal.");
				}
				Console.WriteLine("Created virtual copy " + szTime + " of " + szServer + "\\" + szGroup + ".");
				Console.WriteLine("Waiting for process signal.....");
				CVcdbaPolicyData createPolicy = Load<CVcdbaPolicyData>(szRepPath + "config/" + szServer + "/" + szGroup + "/Policy.xml");
				if (createPolicy != null && createPolicy.bDeleteOldVC)
					((ExchangeSecondaryBackupServerObject)Activator.GetObject(typeof(ExchangeSecondaryBackupServerObject), "tcp://localhost:" + szPort + "/ExchangeSecondaryBackupServerObject")).SyncDeleteOldVCs(szServer, szGroup, szTime);
				return 0;
			case "verify":
				if (Arg("-bcd") == null || !File.Exists(Arg("-bcd")))
					return Fail("The backup components document " + Arg("-bcd") + " is not there.");
				Console.WriteLine("Verified virtual copy " + szTime + " with " + Arg("-bcd") + ".");
				return 0;
			case "display":
			case "analyze":
				if (szTime != null && vc == null)
					return Fail("The virtual copy " + szTime + " of " + szServer + "\\" + szGroup + " is not in the repository.");
				string[] aszCopies = szTime != null ? new string[] { szGroupDir + szTime } : Directory.Exists(szGroupDir) ? Directory.GetDirectories(szGroupDir) : new string[0];
				Console.WriteLine(aszCopies.Length + " virtual copies of " + szServer + "\\" + szGroup + ":");
				foreach (string szDir in aszCopies)
				{
					vc = Load<CVcdbaVCData>(szDir + "/" + szGroup + ".xml");
					if (vc == null || !File.Exists(szDir + "/BCD/BCD.xml"))
						Console.WriteLine("{0,-14}out of sync: its data or BCD is missing", Path.GetFileName(szDir));
					else
						Console.WriteLine("{0,-14}{1,-12}{2,-10}{3}", vc.Name, vc.VCStatus, vc.InServSerial, vc.VCMountHost);
				}
				return 0;
			case "policy":
				string szPolicyFile = szRepPath + "config/" + szServer + "/" + szGroup + "/Policy.xml";
				CVcdbaPolicyData policy = new CVcdbaPolicyData();
				if (Arg("-i") != null)
				{
					policy.iMaxVC = int.Parse(Arg("-i"));
					policy.bDeleteOldVC = Array.IndexOf(args, "-r") > 0;
					Save(policy, szPolicyFile);
				}
				policy = Load<CVcdbaPolicyData>(szPolicyFile);
				if (policy == null)
					Console.WriteLine("No policy is set for " + szServer + "\\" + szGroup + ".");
				else
					Console.WriteLine("Policy of " + szServer + "\\" + szGroup + ": at most " + policy.iMaxVC + " virtual copies, remove the oldest: " + policy.bDeleteOldVC);
				return 0;
			case "repository":
				if (Arg("-a") != null)
					Registry.SetValue(cszRM, "RepPath", Arg("-a").TrimEnd('/', '\\') + "/");
				Console.WriteLine("Repository location: " + Registry.GetValue(cszRM, "RepPath", null));
				return 0;
			case "mount":
				if (Arg("-expose") != null)
				{
					vc.VCStatus = "Exposed";
					vc.VCMountHost = Arg("-expose");
				}
				else
				{
					vc.VCStatus = "Mounted";
					vc.VCMountHost = Environment.MachineName;
					vc.VV1Mountpath = (Arg("-mp") ?? szRepPath + "Mount") + "/" + szTime;
					Directory.CreateDirectory(vc.VV1Mountpath);
				}
				Save(vc, szVCFile);
				Console.WriteLine(vc.VCStatus + " virtual copy " + szTime + " on " + vc.VCMountHost + " " + vc.VV1Mountpath);
				return 0;
			case "unmount":
			case "reset":
				if (szCmd == "unmount" && string.Compare(vc.VCStatus, "Available", true) == 0)
					return Fail("The virtual copy " + szTime + " is not mounted.");
				if (szCmd == "reset" && szTime == null)
				{
					Console.WriteLine("Reset " + Arg("-opt") + " of " + szServer + "\\" + szGroup + ".");
					return 0;
				}
				if (vc.VV1Mountpath != null && Directory.Exists(vc.VV1Mountpath))
					new CVcdbaDirectory(vc.VV1Mountpath).DeleteFamilyIfOnlyChild();
				vc.VCStatus = "Available";
				vc.VCMountHost = "";
				vc.VV1Mountpath = null;
				Save(vc, szVCFile);
				Console.WriteLine("Virtual copy " + szTime + " is Available.");
				return 0;
			case "remove":
				Directory.Delete(szGroupDir + szTime, true);
				Console.WriteLine("Removed virtual copy " + szTime + " of " + szServer + "\\" + szGroup + ".");
				return 0;
			case "listbackup":
				if (!File.Exists(szBackupFile))
					return Fail("There is no backup list available for " + szServer + ".");
				new BackupRepository(szBackupFile).listBackup();
				return 0;
			case "backup":
			case "deletebackup":
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(File.Exists(szBackupFile) ? File.ReadAllText(szBackupFile) : "<Servers />");
				if (szCmd == "deletebackup")
				{
					XmlNode backup = doc.SelectSingleNode("/Servers/Server[Name='" + szServer + "']/StorageGroup[Name='" + szGroup + "']/Snapshot/Backup[TimeStamp='" + szTime + "']");
					if (backup == null)
						return Fail("There is no backup " + szTime + " of " + szServer + "\\" + szGroup + ".");
					backup.ParentNode.RemoveChild(backup);
				}
				else
				{
					XmlNode snapshot = Child(Child(Child(doc.DocumentElement, "Server", "Name", szServer), "StorageGroup", "Name", szGroup), "Snapshot", "TimeStamp", szTime);
					XmlNode backup = Child(snapshot, "Backup", "TimeStamp", DateTime.Now.ToString("MMddyyHHmmss"));
					foreach (string szTag in new string[] { "Policy:-p", "Schedule:-d", "MasterServer:-m" })
						backup.AppendChild(doc.CreateElement(szTag.Split(':')[0])).InnerText = Arg(szTag.Split(':')[1]);
					if (Array.IndexOf(args, "-remove") > 0)
						Directory.Delete(szGroupDir + szTime, true);
				}
				doc.Save(szBackupFile);
				Console.WriteLine(szCmd + " of " + szServer + "\\" + szGroup + " " + szTime + " done.");
				return 0;
			case "restore":
				// A media restore (-m master -p policy) takes the copy from a backup that backup recorded.
				if (Arg("-m") == null)
					goto case "validate";
				doc = new XmlDocument();
				doc.LoadXml(File.Exists(szBackupFile) ? File.ReadAllText(szBackupFile) : "<Servers />");
				if (doc.SelectSingleNode("/Servers/Server[Name='" + szServer + "']/StorageGroup[Name='" + szGroup + "']/Snapshot[TimeStamp='" + szTime + "']/Backup[Policy='" + Arg("-p") + "']") == null)
					return Fail("There is no backup of virtual copy " + szTime + " of " + szServer + "\\" + szGroup + " by policy " + Arg("-p") + ".");
				Console.WriteLine("Restored virtual copy " + szTime + " from its backup by policy " + Arg("-p") + " of " + Arg("-m") + ".");
				return 0;
			case "validate":
				Console.WriteLine(szCmd + " of virtual copy " + szTime + " (" + vc.VCStatus + " " + vc.VCMountHost + ") done.");
				return 0;
			case "postbackup":
			case "nbucleanup":
			case "remoterun":
				return 0;
		}
		return Fail("Unknown command: " + szCmd);
	}

	// The child element whose first element, szKeyTag, holds szKey; made when there is none.
	static XmlNode Child(XmlNode parent, string szTag, string szKeyTag, string szKey)
	{
		XmlNode node = parent.SelectSingleNode(szTag + "[" + szKeyTag + "='" + szKey + "']");
		if (node == null)
		{
			node = parent.AppendChild(parent.OwnerDocument.CreateElement(szTag));
			node.AppendChild(parent.OwnerDocument.CreateElement(szKeyTag)).InnerText = szKey;
		}
		return node;
	}
}
