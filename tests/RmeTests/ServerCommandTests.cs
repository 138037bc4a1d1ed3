/*
 * Checks RmExch commands whose work RMEService carries out, using both the command line and a
 * remoting proxy of ExchangeRemoteObject. NewCopy has the service create a copy of the first group
 * and parses the copy's 12-digit timestamp from the result text; facts that need an existing copy
 * call it first. Copies are found under Install/Repository/host/group/timestamp, as GroupDir
 * shows. Display also needs the group registered in the properties file, which one fact rewrites
 * through RmExchReg.exe.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using vcdbaPSlib;
using Xunit;
using static RmeTests.Rme;

namespace RmeTests
{
	/// <summary>RmExch's commands that RMEService runs through the worker, run as a user runs them.</summary>
	[Collection("RME")]
	public class ServerCommandTests
	{
		static readonly string SG = "-s " + Host + " -g \"First Storage Group\"";
		static readonly string GroupDir = Rme.Install + "Repository/" + Host + "/First Storage Group/";
		/// <summary>
		/// Rme.Remote registers the tcp client channel only once, so building one proxy per test
		/// instance is cheap.
		/// </summary>
		ExchangeRemoteObject remote = Rme.Remote<ExchangeRemoteObject>("ExchangeRemoteObject");

		/// <summary>A copy made by the worker's create through RMEService; its timestamp.</summary>
		string NewCopy()
		{
			// The result is fetched only after GetResultsCLIProcess returns; the first "copy "
			// followed by 12 digits gives the timestamp, and no match yields an empty string.
			Assert.Equal(0, remote.StartCreate("1 create " + SG));
			remote.GetResultsCLIProcess();
			return Regex.Match(remote.getresult(), @"copy (\d{12})").Groups[1].Value;
		}

		[Fact]
		public void DisplayOnTheHostOrForARegisteredGroup()
		{
			string sOutput, szTime = NewCopy();
			// -h names the host to ask; an unreachable host fails with 255.
			Assert.Equal(0, RmExch("display " + SG + " -h " + Host, out sOutput));
			Assert.Contains(szTime + "  Available", sOutput);
			Assert.Equal(255, RmExch("display " + SG + " -h nosuch", out sOutput));
			Assert.Contains("nosuch does not answer a ping.", sOutput);
			// Replacing the properties with only the second group leaves the first group
			// unregistered, so display fails until it is registered again.
			File.Delete(Rme.Profile + "vcdbaExchange.properties");
			Rme.Run("RmExchReg.exe", "reg -s " + Host + " -g \"Second Storage Group\"");
			Assert.Equal(255, RmExch("display " + SG, out sOutput));
			Assert.Contains("The Exchange server is not registered.", sOutput);
			Rme.Run("RmExchReg.exe", "reg -s " + Host + " -g \"First Storage Group\"");
			Assert.Equal(0, RmExch("display " + SG, out sOutput));
			Assert.Contains(szTime + "  Available", sOutput);
		}

		[Fact]
		public void RemoveTakesTheCopyOutOfTheRepository()
		{
			string sOutput, szTime = NewCopy();
			Assert.Equal(0, RmExch("remove " + SG + " -t " + szTime, out sOutput));
			Assert.False(Directory.Exists(GroupDir + szTime));
			// After the first removal the same timestamp is unknown; the expected status 256 - 55
			// is 201.
			Assert.Equal(256 - 55, RmExch("remove " + SG + " -t " + szTime, out sOutput));
			Assert.Contains("Check the Exchange server " + Host + ", the storage group First Storage Group and the timestamp " + szTime, sOutput);
			// Twelve characters ending in a letter are still refused, with the length message.
			Assert.Equal(255, RmExch("remove " + SG + " -t 12345678901x", out sOutput));
			Assert.Contains("The timestamp must be 12 characters long.", sOutput);
		}

		[Fact]
		public void PolicyAndRepositoryAsTheWorkerSetsThem()
		{
			string sOutput;
			try
			{
				// -i 3 sets the copy limit and -r turns on removal of the oldest copy, as the
				// read-back shows.
				Assert.Equal(0, RmExch("policy -s " + Host + " -g \"Second Storage Group\" -i 3 -r", out sOutput));
				Assert.Equal(0, RmExch("policy -s " + Host + " -g \"Second Storage Group\"", out sOutput));
				Assert.Contains("at most 3 virtual copies, remove the oldest: True", sOutput);
				Assert.Equal(0, RmExch("repository -a " + Rme.Home + "rep2", out sOutput));
				// The repository path is printed with a trailing slash added.
				Assert.Contains("Repository location: " + Rme.Home + "rep2/", sOutput);
			}
			finally
			{
				// Deleting the policy file and pointing the repository back at Install keeps later
				// facts on the original settings.
				File.Delete(Rme.Install + "config/" + Host + "/Second Storage Group/Policy.xml");
				RmExch("repository -a " + Rme.Install, out sOutput);
			}
			Assert.Equal(255, RmExch("policy " + SG + " -i x", out sOutput));
			Assert.Contains("must be a number", sOutput);
		}

		[Fact]
		public void ReportArrivesInTheOutputFolder()
		{
			string sOutput, szDir = Rme.Home + "report";
			if (Directory.Exists(szDir))
				Directory.Delete(szDir, true);
			// The output folder is deleted first, so Single proves that exactly one report file
			// was written.
			Assert.Equal(0, RmExch("report -h " + Host + " -output " + szDir, out sOutput));
			Assert.StartsWith("RM Exchange report of", File.ReadAllText(Directory.GetFiles(szDir).Single()));
			// A relative output path is refused.
			Assert.Equal(255, RmExch("report -h " + Host + " -output reports", out sOutput));
			Assert.Contains("Give a full path", sOutput);
		}

		[Fact]
		public void ChkvolAsksTheArrayAndRefusesAMalformedDrive()
		{
			string sOutput;
			Assert.Equal(0, RmExch("chkvol E: F:", out sOutput));
			Assert.Contains("All drives are base volumes of the storage array.", sOutput);
			Assert.Equal(255, RmExch("chkvol E: C:", out sOutput));
			Assert.Contains("Not all drives are base volumes", sOutput);
			// A drive without its colon is refused before the array is asked.
			Assert.Equal(255, RmExch("chkvol E F:", out sOutput));
			Assert.Contains("Each drive must be a letter and a colon", sOutput);
		}

		[Fact]
		public void ResetAnalyzeNbucleanupPostbackup()
		{
			string sOutput, szTime = NewCopy();
			Assert.Equal(0, RmExch("reset " + SG + " -opt lock", out sOutput));
			Assert.Contains("Telling the production server of the failure.", sOutput);
			// The copy is mounted through the proxy; the second line of its result must start with
			// "Mounted".
			remote.CreateCLIProcess("1 mount " + SG + " -t " + szTime + " -mp " + Rme.Home + "mnt");
			remote.GetResultsCLIProcess();
			Assert.StartsWith("Mounted", remote.getresult().Split('\n')[1]);
			// The status reset writes Available back into the copy's XML after the mount.
			Assert.Equal(0, RmExch("reset " + SG + " -t " + szTime + " -opt status", out sOutput));
			Assert.Contains("<VCStatus>Available</VCStatus>", File.ReadAllText(GroupDir + szTime + "/First Storage Group.xml"));
			Assert.Equal(0, RmExch("analyze " + SG, out sOutput));
			Assert.Contains(szTime + "  Available", sOutput);
			// nbucleanup and postbackup print the vcdba command line they pass on.
			Assert.Equal(0, RmExch("nbucleanup 1 -s " + Host + " -defer", out sOutput));
			Assert.Contains("vcdba nbucleanup 1 -s " + Host + " -defer", sOutput);
			Assert.Equal(0, RmExch("postbackup", out sOutput));
			Assert.Contains("vcdba postbackup", sOutput);
		}
	}
}
