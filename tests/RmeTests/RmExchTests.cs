/*
 * Runs RmExch.exe through Rme.RmExch and checks exit codes, printed text and files under the
 * install repository. "using static" brings Host and RmExch into scope. Usage errors and refused
 * values exit with 255, while failures for an unknown server exit with 1 in some commands and 255
 * in others, as the asserts show. Settings tests set a value, read it back, then probe the limits
 * of its range; a changed port is restored in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using static RmeTests.Rme;

namespace RmeTests
{
	/// <summary>RmExch's local jobs, run as a user runs it, against the "RME" collection's RMEService and directory.</summary>
	[Collection("RME")]
	public class RmExchTests
	{
		[Fact]
		public void UsageTextsAndExitCodesAndNonRootRefused()
		{
			string sOutput;
			// An empty command line prints the general usage with the version line and exits with
			// 255.
			Assert.Equal(255, RmExch("", out sOutput));
			Assert.Contains("Command is one of the following:", sOutput);
			Assert.Contains("RmExch version 2.2.4.0", sOutput);
			Assert.Equal(255, RmExch("nosuch", out sOutput));
			Assert.Contains("Command is one of the following:", sOutput);
			// "?" after a command prints that command's own usage.
			Assert.Equal(255, RmExch("portconfig ?", out sOutput));
			Assert.Contains("RMExch portconfig <-h WindowsServer> [-p portnumber]", sOutput);
			// config without -bktmout or -rcintvl is incomplete and gets its usage.
			Assert.Equal(255, RmExch("config -h " + Host, out sOutput));
			Assert.Contains("RMExch config <-h WindowsHost> <-bktmout [-min Minutes]>", sOutput);

			// A copy of bin/ that nobody can read wherever the checkout lies.
			string szBin = Rme.Home + "nobody/";
			// The copy is overwritten on each run, since File.Copy is called with overwrite true.
			Directory.CreateDirectory(szBin);
			foreach (string szFile in Directory.GetFiles(Rme.Bin))
				File.Copy(szFile, szBin + Path.GetFileName(szFile), true);
			// The process is started directly rather than through Rme.Run so that runuser can
			// switch to the nobody account; that works only while the tests run as root.
			ProcessStartInfo psi = new ProcessStartInfo("runuser", "-u nobody -- mono " + szBin + "RmExch.exe exchver -s " + Host);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			using (Process p = Process.Start(psi))
			{
				// Standard output is read to its end before WaitForExit, so a full pipe cannot
				// stall the child; stderr is not redirected.
				Assert.Contains("Administrator or Power user access is needed", p.StandardOutput.ReadToEnd());
				p.WaitForExit();
				Assert.Equal(1, p.ExitCode);
			}
		}

		[Fact]
		public void StorageGroupIsCheckedAgainstTheDirectory()
		{
			string sOutput;
			// -s and -g are checked against the directory before anything is displayed.
			Assert.Equal(0, RmExch("peer display -s " + Host + " -g \"First Storage Group\"", out sOutput));
			Assert.Equal(0, RmExch("peer display -s EXCMS1 -g \"CCR Storage Group\"", out sOutput));
			// The group exists on this host but not on EXCMS1, so the check is per server.
			Assert.Equal(1, RmExch("peer display -s EXCMS1 -g \"First Storage Group\"", out sOutput));
			Assert.Contains("Unable to find the specified storage group <First Storage Group> in Active Directory.", sOutput);
			// An unknown server fails before its group is checked, with status 1.
			Assert.Equal(1, RmExch("peer display -s nosuch -g \"First Storage Group\"", out sOutput));
			Assert.Contains("Unable to verify <nosuch> as an existing Exchange server.", sOutput);
		}

		[Fact]
		public void PortAndCreateTimeoutShownSetAndRangeChecked()
		{
			string sOutput;
			try
			{
				// The new port is written and then read back by omitting -p.
				Assert.Equal(0, RmExch("portconfig -h " + Host + " -p 9950", out sOutput));
				Assert.Equal(0, RmExch("portconfig -h " + Host, out sOutput));
				Assert.Contains("The port on " + Host + " is 9950.", sOutput);
			}
			finally
			{
				// Restoring Rme.Port in finally keeps later facts on the original value even when
				// an assert above fails.
				RmExch("portconfig -h " + Host + " -p " + Rme.Port, out sOutput);
			}
			// 1023 is refused with 255, while 9950 above is accepted.
			Assert.Equal(255, RmExch("portconfig -h " + Host + " -p 1023", out sOutput));
			Assert.Equal(255, RmExch("portconfig -h " + Host + " -p x", out sOutput));
			Assert.Contains("must be a number", sOutput);
			// 1440 is accepted and 1441 below is refused.
			Assert.Equal(0, RmExch("createtimeoutconfig -h " + Host + " -p 1440", out sOutput));
			Assert.Equal(0, RmExch("createtimeoutconfig -h " + Host, out sOutput));
			Assert.Contains("The create timeout on " + Host + " is 1440 minutes.", sOutput);
			Assert.Equal(255, RmExch("createtimeoutconfig -h " + Host + " -p 1441", out sOutput));
			// A host whose registry cannot be opened is refused with 255.
			Assert.Equal(255, RmExch("portconfig -h nosuch", out sOutput));
			Assert.Contains("Unable to open the registry of nosuch.", sOutput);
		}

		[Fact]
		public void BackupTimeoutAndRemoteCopyIntervalShownSetAndRangeChecked()
		{
			string sOutput;
			Assert.Equal(0, RmExch("config -h " + Host + " -bktmout -min 15", out sOutput));
			Assert.Equal(0, RmExch("config -h " + Host + " -bktmout", out sOutput));
			Assert.Contains("The backup timeout on " + Host + " is 15 minutes.", sOutput);
			// 4 is refused because the minimum is 5; 15 above is accepted.
			Assert.Equal(255, RmExch("config -h " + Host + " -bktmout -min 4", out sOutput));
			Assert.Contains("at least 5 minutes", sOutput);
			Assert.Equal(0, RmExch("config -h " + Host + " -rcintvl -min 3", out sOutput));
			Assert.Equal(0, RmExch("config -h " + Host + " -rcintvl", out sOutput));
			Assert.Contains("The remote copy monitoring interval on " + Host + " is 3 minutes.", sOutput);
			// 16 is refused because the maximum is 15; 3 above is accepted.
			Assert.Equal(255, RmExch("config -h " + Host + " -rcintvl -min 16", out sOutput));
			Assert.Contains("at most 15 minutes", sOutput);
		}

		[Fact]
		public void PeerSetShownAndClearedInServerConfig()
		{
			string sOutput;
			// -bs stores the peer in ServerConfig.xml, which both display commands below read.
			Assert.Equal(0, RmExch("peer -bs beta", out sOutput));
			Assert.Contains("<Peer>beta</Peer>", File.ReadAllText(Rme.Install + "Repository/ServerConfig.xml"));
			Assert.Equal(0, RmExch("peer display", out sOutput));
			Assert.Contains("Peer Backup Server: beta", sOutput);
			Assert.Equal(0, RmExch("display backupservers", out sOutput));
			Assert.Contains("Peer Backup Server: beta", sOutput);
			Assert.Equal(0, RmExch("peer clear", out sOutput));
			// clear deletes the whole file, after which the display reports undefined settings.
			Assert.False(File.Exists(Rme.Install + "Repository/ServerConfig.xml"));
			Assert.Equal(0, RmExch("display backupservers", out sOutput));
			Assert.Contains("Your server settings are currently undefined.", sOutput);
		}

		[Fact]
		public void ExchangeVersionFromTheDirectory()
		{
			string sOutput;
			Assert.Equal(0, RmExch("exchver -s EXCMS1", out sOutput));
			Assert.Contains("Version 8.1 (Build 30240.6)", sOutput);
			// Here an unknown server exits with 255, whereas peer display above exits with 1.
			Assert.Equal(255, RmExch("exchver -s nosuch", out sOutput));
			Assert.Contains("Unable to verify <nosuch> as an existing Exchange server.", sOutput);
		}

		[Fact]
		public void RemoteCopyHistoryUpdatedAndQueried()
		{
			string sOutput;
			// The group folder exists but its history is removed, so the query finds no history.
			Directory.CreateDirectory(Rme.Install + "Repository/" + Host + "/RC Group");
			File.Delete(Rme.Install + "Repository/" + Host + "/RC Group/RCHistory.xml");
			// A missing history is reported, yet the query still exits with 0.
			Assert.Equal(0, RmExch("rcstatus -s " + Host + " -g \"RC Group\" -query", out sOutput));
			Assert.Contains("Unable to read the remote copy history of " + Host + ", storage group RC Group.", sOutput);
			// The update writes a history entry for timestamp 010225100000 with status Success,
			// which the next query prints.
			Assert.Equal(0, RmExch("rcstatus -s " + Host + " -g \"RC Group\" -update -t 010225100000 -ts " + Host + " -status Success", out sOutput));
			Assert.Equal(0, RmExch("rcstatus -s " + Host + " -g \"RC Group\" -query", out sOutput));
			Assert.Contains("010225100000  Status: Success", sOutput);
		}
	}
}
