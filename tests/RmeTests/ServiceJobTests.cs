/*
 * Calls the service's remote objects, and two server classes in-process, on repository and policy
 * XML written with XmlSerializer for the server JOBSRV. Copies go to
 * Repository/JOBSRV/group/timestamp/group.xml and policies to config/JOBSRV/group/Policy.xml. The
 * constructor removes only the JOBSRV repository, so each Policy call overwrites any earlier
 * policy file. Logs reads the service's log files so that a fact can check what was logged.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using vcdbaPSlib;
using Xunit;

namespace RmeTests
{
	/// <summary>The jobs RmExch asks of a server's remote objects, on repository data in the layout the code reads.</summary>
	[Collection("RME")]
	public class ServiceJobTests
	{
		/// <summary>
		/// Used only for data these facts write themselves.
		/// </summary>
		const string SRV = "JOBSRV";

		public ServiceJobTests()
		{
			if (Directory.Exists(Rme.Install + "Repository/" + SRV))
				Directory.Delete(Rme.Install + "Repository/" + SRV, true);
		}

		/// <summary>
		/// Creates the parent folders first; StreamWriter replaces any existing file.
		/// </summary>
		static void Save(object o, string szFile)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(szFile));
			using (StreamWriter w = new StreamWriter(szFile))
				new XmlSerializer(o.GetType()).Serialize(w, o);
		}

		/// <summary>
		/// Only the serial and the status are set; every other field keeps its default.
		/// </summary>
		static void Copy(string szGroup, string szTimestamp, int nSerial, string szStatus)
		{
			CVcdbaVCData vc = new CVcdbaVCData();
			vc.InServSerial = nSerial;
			vc.VCStatus = szStatus;
			Save(vc, Rme.Install + "Repository/" + SRV + "/" + szGroup + "/" + szTimestamp + "/" + szGroup + ".xml");
		}

		static void Policy(string szGroup, int nMaxVC, bool bDeleteOldVC)
		{
			CVcdbaPolicyData p = new CVcdbaPolicyData();
			p.iMaxVC = nMaxVC;
			p.bDeleteOldVC = bDeleteOldVC;
			Save(p, Rme.Install + "config/" + SRV + "/" + szGroup + "/Policy.xml");
		}

		/// <summary>
		/// Joins the text of every log file whose name starts with szBase and an underscore.
		/// </summary>
		static string Logs(string szBase)
		{
			return string.Join("\n", Array.ConvertAll(Directory.GetFiles(Rme.Install + "log", szBase + "_*.log"), File.ReadAllText));
		}

		[Fact]
		public void PolicyCheckCountsCopiesOfTheArrayAgainstThePolicy()
		{
			ExchangeBackupServerObject bs = Rme.Remote<ExchangeBackupServerObject>("ExchangeBackupServerObject");
			// Dec 2024 is the oldest copy though its name sorts last; the copy of serial 999 is not counted.
			Copy("PSG", "120124100000", 1300123, "Mounted");
			Copy("PSG", "010225100000", 1300123, "Available");
			Copy("PSG", "020125100000", 999, "Available");
			Policy("PSG", 3, false);
			// Two copies with serial 1300123 are counted, under a limit of 3.
			Assert.Equal(0, bs.PolicyCheck(SRV, "PSG", 1300123));
			Policy("PSG", 2, false);
			// The same two copies now reach a limit of 2; the result differs only with
			// bDeleteOldVC.
			Assert.Equal(-3, bs.PolicyCheck(SRV, "PSG", 1300123));
			Policy("PSG", 2, true);
			Assert.Equal(2, bs.PolicyCheck(SRV, "PSG", 1300123));
			// A policy without iMaxVC makes PolicyCheck fail with -1.
			File.WriteAllText(Rme.Install + "config/" + SRV + "/PSG/Policy.xml", "<CVcdbaPolicyData><bDeleteOldVC>true</bDeleteOldVC></CVcdbaPolicyData>");
			Assert.Equal(-1, bs.PolicyCheck(SRV, "PSG", 1300123));
		}

		[Fact]
		public void SyncDeleteOldVCsRemovesTheOldestCopiesOfTheSameArray()
		{
			Copy("DSG", "120124100000", 1300123, "Available");
			Copy("DSG", "010225100000", 1300123, "Available");
			Copy("DSG", "020125100000", 1300123, "Available");
			Copy("DSG", "030125100000", 999, "Available");
			Policy("DSG", 1, true);
			// Three copies with serial 1300123 and a limit of 1: the two not kept are deleted, and
			// the copy with serial 999 is untouched.
			Assert.Equal(0, Rme.Remote<ExchangeSecondaryBackupServerObject>("ExchangeSecondaryBackupServerObject").SyncDeleteOldVCs(SRV, "DSG", "020125100000"));
			string[] left = Array.ConvertAll(Directory.GetDirectories(Rme.Install + "Repository/" + SRV + "/DSG"), Path.GetFileName);
			// GetDirectories does not promise an order, so the names are sorted before the
			// comparison.
			Array.Sort(left);
			Assert.Equal(new[] { "020125100000", "030125100000" }, left);

			// Runs in-process against the same config folder; it returns iMaxVC, -1 when no policy
			// exists and 10 for a policy without that element.
			ExchSecondaryBSObj obj = new ExchSecondaryBSObj();
			Assert.Equal(1, obj.GetPolicy(SRV, "DSG"));
			Assert.Equal(-1, obj.GetPolicy(SRV, "NOSG"));
			File.WriteAllText(Rme.Install + "config/" + SRV + "/DSG/Policy.xml", "<CVcdbaPolicyData />");
			Assert.Equal(10, obj.GetPolicy(SRV, "DSG"));
		}

		[Fact]
		public void RemoteCopyHistoryKeepsEachSnapshotsStatus()
		{
			ExchangeNotifyObject notify = Rme.Remote<ExchangeNotifyObject>("ExchangeNotifyObject");
			string szFile = Rme.Install + "Repository/" + SRV + "/HSG/RCHistory.xml";
			Directory.CreateDirectory(Path.GetDirectoryName(szFile));
			// The history starts as an empty root element.
			File.WriteAllText(szFile, "<RMXMLFILE />");
			notify.UpdateRCStatusHistory("12", SRV, "HSG", "010225100000", "rcg", "Started", Rme.Host, "EXCMS1");
			// Null fields update the entry of the same timestamp: its status changes and ProcessID
			// 12 is kept.
			notify.UpdateRCStatusHistory(null, SRV, "HSG", "010225100000", null, "Success", null, null);
			notify.UpdateRCStatusHistory("13", SRV, "HSG", "020125100000", null, "Failed", null, null);
			string szStatus = null;
			Assert.True(notify.QueryRCStatusByTimestamp(SRV, "HSG", "010225100000", ref szStatus));
			Assert.Equal("Success", szStatus);
			Assert.True(notify.QueryRCStatusByTimestamp(SRV, "HSG", "020125100000", ref szStatus));
			Assert.Equal("Failed", szStatus);
			// A timestamp with no entry returns false.
			Assert.False(notify.QueryRCStatusByTimestamp(SRV, "HSG", "030125100000", ref szStatus));
			Assert.Contains("<ProcessID>12</ProcessID>", File.ReadAllText(szFile));
		}

		[Fact]
		public void ReportGathersLogsAndRepositoryIntoOneFile()
		{
			ExchangeNotifyObject notify = Rme.Remote<ExchangeNotifyObject>("ExchangeNotifyObject");
			Copy("RSG", "010225100000", 1300123, "Available");
			string szPath = null, szName = null;
			// Returns the report's full path and its file name through the ref arguments.
			Assert.True(notify.GenerateRMReport(ref szPath, ref szName));
			Assert.Equal(szName, Path.GetFileName(szPath));
			string szReport = System.Text.Encoding.UTF8.GetString(notify.getBinaryFileContent(szPath));
			// The file content is read through the service and its handle is closed before the
			// next call.
			notify.closeBinaryFileHandle();
			Assert.Contains("/RSG/010225100000/RSG.xml", szReport);
			Assert.Contains("Enter GenerateRMReport", szReport);

			string szScript = Rme.Install + "goodies/RMReport.cmd";
			// Without the script GenerateRMReport returns false; the finally block puts the script
			// back for later facts.
			File.Move(szScript, szScript + ".off");
			try
			{
				Assert.False(notify.GenerateRMReport(ref szPath, ref szName));
			}
			finally
			{
				File.Move(szScript + ".off", szScript);
			}
		}

		[Fact]
		public void DrivesAndArrayAccessAnswerFromTheArray()
		{
			ExchangeRemoteObject remote = Rme.Remote<ExchangeRemoteObject>("ExchangeRemoteObject");
			// Returns the array serial when all the drives are base volumes.
			Assert.Equal(1300123, remote.IsDriveBaseVolume(new ArrayList { "E:", "F:" }));
			Assert.Equal(1, remote.matchingInServAccess(1300123));
			Assert.Equal(0, remote.matchingInServAccess(1300124));

			// Deleting the array configuration makes an in-process ExchRemoteObj return -1;
			// rerunning RmeInstall.exe in finally rebuilds it.
			Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ZENTETRA\HWPRV\InServConfig");
			try
			{
				Assert.Equal(-1, new ExchRemoteObj().matchingInServAccess(1300123));
			}
			finally
			{
				Rme.Run("RmeInstall.exe", "\"" + Rme.Install + "\" " + Rme.Port);
			}

			string szGroup = null;
			ArrayList aVvList = new ArrayList();
			// Without a licence every remote copy query returns false and the reason is written to
			// the RMServerWrapper log.
			Assert.False(remote.getRCGroupNameByVvName(ref szGroup, "exch1-sg1-db"));
			Assert.False(remote.getTargetRCVvListByGroupName("rcg", ref aVvList));
			Assert.False(remote.IsRcReadyToSync(new ArrayList { "E:" }, ref szGroup));
			Assert.Contains("Remote copy is not licensed.", Logs("RMServerWrapper"));
		}

		[Fact]
		public void EseVersionIsThatOfTheExchangeTools()
		{
			Assert.Equal("8.1.240.5", Rme.Remote<ExchangeBackupServerObject>("ExchangeBackupServerObject").GetExchangeESEVersion());
		}
	}
}
