/*
 * Runs RmExch's jobs on copies of First Storage Group: mount, expose, unmount, validate, restore,
 * backup, listbackup and deletebackup. It checks their exit codes, their output, and the copy's
 * entry in the repository. NewCopy makes a fresh copy with create and returns its twelve-digit
 * timestamp. Entry reads the copy's XML, so a test can check VCStatus and VCMountHost after each
 * job. One test writes this machine into the registry as a NetBackup master with a script as its
 * policy listing tool, and deletes that key again at the end. The other tests depend on that key
 * being absent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using static RmeTests.Rme;

namespace RmeTests
{
	/// <summary>RmExch's jobs on a virtual copy (mount, validate, restore, backup), run as a user runs them.</summary>
	[Collection("RME")]
	public class MountBackupTests
	{
		static readonly string SG = "-s " + Host + " -g \"First Storage Group\" ";
		/// <summary>
		/// The folder of one copy is this path plus its timestamp; it holds that copy's First
		/// Storage Group.xml.
		/// </summary>
		static readonly string Dir = Rme.Install + "Repository/" + Host + "/First Storage Group/";

		/// <summary>A new copy of First Storage Group made by RmExch create; its timestamp (one a second).</summary>
		static string NewCopy()
		{
			string sOutput;
			// Timestamps go down to the second, so two creates within one second would give the
			// same name and folder.
			Thread.Sleep(1000);
			RmExch("create " + SG, out sOutput);
			return Regex.Match(sOutput, @"Created virtual copy (\d{12})").Groups[1].Value;
		}

		static string Entry(string szTime)
		{
			// The entry is the serialized copy data, with two-space indents and VCMountHost ahead
			// of VCStatus, as the following Contains checks expect.
			return File.ReadAllText(Dir + szTime + "/First Storage Group.xml");
		}

		[Fact]
		public void MountExposeAndUnmountFromTheMountHost()
		{
			string sOutput, szTime = NewCopy(), szCopy = SG + "-t " + szTime;
			Assert.Equal(0, RmExch("mount " + szCopy + " -h " + Host, out sOutput));
			Assert.Contains("<VCMountHost>" + Host + "</VCMountHost>\n  <VCStatus>Mounted</VCStatus>", Entry(szTime));
			Assert.Equal(0, RmExch("unmount " + szCopy, out sOutput));
			Assert.Contains("<VCStatus>Available</VCStatus>", Entry(szTime));
			// The copy is Available already, so a second unmount exits 255.
			Assert.Equal(255, RmExch("unmount " + szCopy, out sOutput));
			Assert.Contains("Virtual copy " + szTime + " is Available.", sOutput);
			// Exposing to another host sets the status Exposed and makes ihost the mount host,
			// with no mount folder here.
			Assert.Equal(0, RmExch("mount " + szCopy + " -expose ihost", out sOutput));
			Assert.Contains("<VCMountHost>ihost</VCMountHost>\n  <VCStatus>Exposed</VCStatus>", Entry(szTime));
			Assert.Equal(0, RmExch("unmount " + szCopy, out sOutput));
			Assert.Contains("<VCStatus>Available</VCStatus>", Entry(szTime));
		}

		[Fact]
		public void ValidateOnlyACopyMountedOnThisBackupServer()
		{
			string sOutput, szTime = NewCopy();
			// Validate needs the copy mounted on this backup server, so it exits 255 until the
			// mount.
			Assert.Equal(255, RmExch("validate " + SG + "-t " + szTime, out sOutput));
			Assert.Contains("Mount the virtual copy on " + Host + " before the validation.", sOutput);
			RmExch("mount " + SG + "-t " + szTime + " -h " + Host, out sOutput);
			Assert.Equal(0, RmExch("validate " + SG + "-t " + szTime, out sOutput));
			Assert.Contains("validate of virtual copy " + szTime + " (Mounted " + Host + ") done.", sOutput);
			// 010101010101 is a timestamp that no copy has, and the message names it.
			Assert.Equal(255, RmExch("validate " + SG + "-t 010101010101", out sOutput));
			Assert.Contains("the timestamp 010101010101.", sOutput);
		}

		[Fact]
		public void RestoreByFileCopyOfAMountedAndPromoteOfAnAvailableCopy()
		{
			string sOutput, szTime = NewCopy();
			// A file-copy restore needs the copy mounted on this host, while -promote needs it
			// Available: each is refused in the other state.
			Assert.Equal(255, RmExch("restore " + SG + "-t " + szTime + " -filecopy", out sOutput));
			Assert.Contains("Mount the virtual copy on " + Host + " before the restore.", sOutput);
			Assert.Equal(0, RmExch("restore " + SG + "-t " + szTime + " -promote", out sOutput));
			Assert.Contains("The restore completed.", sOutput);
			// An unknown timestamp exits 254 for -promote, not 255 as in validate.
			Assert.Equal(254, RmExch("restore " + SG + "-t 010101010101 -promote", out sOutput));
			Assert.Contains("The virtual copy with that timestamp was not found.", sOutput);
			RmExch("mount " + SG + "-t " + szTime + " -h " + Host, out sOutput);
			Assert.Equal(255, RmExch("restore " + SG + "-t " + szTime + " -promote", out sOutput));
			Assert.Equal(0, RmExch("restore " + SG + "-t " + szTime + " -filecopy", out sOutput));
			// A restore without -m is answered by the worker's validate case, which prints the
			// command name, restore.
			Assert.Contains("restore of virtual copy " + szTime + " (Mounted " + Host + ") done.", sOutput);
		}

		[Fact]
		public void BackupOfANewSnapshotDeferredAndOfACopy()
		{
			string sOutput, szBackup = "backup " + SG + "-p pol1 -d full -m ";
			// With this host as master and no NetBackup key in the registry, backup exits 255.
			Assert.Equal(255, RmExch(szBackup + Host, out sOutput));
			Assert.Contains("NetBackup is not installed on this server.", sOutput);
			// The deferred backup makes a new copy, so it needs its own second to get a distinct
			// timestamp.
			Thread.Sleep(1000);
			Assert.Equal(0, RmExch(szBackup + "localhost -defer", out sOutput));
			string szTime = Regex.Match(sOutput, @"created with timestamp (\d{12})").Groups[1].Value;
			// -defer creates the copy first, then passes -defer -kmt and the new copy's -t on to
			// the worker, which prints its command line.
			Assert.Contains("backup -s " + Host + " -g First Storage Group -p pol1 -d full -m localhost -defer -kmt -t " + szTime, sOutput);
			Assert.Contains("backup of " + Host + "\\First Storage Group " + szTime + " done.", sOutput);
			Assert.Equal(0, RmExch(szBackup + "localhost -t " + szTime, out sOutput));
			Assert.Contains("backup of " + Host + "\\First Storage Group " + szTime + " done.", sOutput);
		}

		[Fact]
		public void BackupChecksThePolicyWhateverTheMastersListingToolWrites()
		{
			// This machine as the NetBackup master. Its listing tool writes much to either stream, or
			// closes both just before it exits; a write still blocked after 20 s makes it fail.
			string sOutput, szTool = Rme.Home + "nbu/NetBackup/bin/admincmd/bpplsched.exe";
			// Flushing makes the keys visible to RmExch, which reads them in a separate process.
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\VERITAS\NetBackup\CurrentVersion"))
			using (RegistryKey config = key.CreateSubKey("Config"))
			{
				key.SetValue("Install Type", "NetBackup Master Server");
				key.SetValue("INSTALLDIR", Rme.Home + "nbu/");
				config.SetValue("Server", new string[] { Host });
				key.Flush();
				config.Flush();
			}
			Directory.CreateDirectory(Path.GetDirectoryName(szTool));
			try
			{
				// The first script writes 20000 lines to stdout before the schedule, the second
				// writes them to stderr, and the third closes both streams and still runs one more
				// second.
				foreach (string szBody in new string[] {
					"timeout 20 seq -f 'Schedule: daily%g' 20000 || exit 1; echo 'Schedule: full'",
					"echo start >&2; timeout 20 seq -f 'note %g' 20000 >&2 || exit 1; echo 'Schedule: full'",
					"echo 'Schedule: full'; exec >&- 2>&-; sleep 1" })
				{
					File.WriteAllText(szTool, "#!/bin/sh\n" + szBody + "\n");
					Process.Start("chmod", "+x " + szTool).WaitForExit();
					// Only the policy check is asserted, so the timestamp need not be a real copy.
					RmExch("backup " + SG + "-p pol1 -d full -m " + Host + " -t 010101010101", out sOutput);
					Assert.Contains("NetBackup policy pol1 has schedule full.", sOutput);
				}
			}
			finally
			{
				// Removing the tree brings back the state where this server has no NetBackup,
				// which BackupOfANewSnapshotDeferredAndOfACopy expects.
				Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\VERITAS");
			}
		}

		[Fact]
		public void BackupsListedRestoredFromMediaAndDeleted()
		{
			// The NetBackup master (-m) is another machine than this one, reached here as localhost.
			string sOutput, szTime = NewCopy(), szMedia = "restore " + SG + "-t " + szTime + " -p pol1 -m localhost";
			// Before any backup of the copy exists, a media restore exits 1.
			Assert.Equal(1, RmExch(szMedia, out sOutput));
			// Backup records the copy's timestamp with a backup of its own, carrying policy pol1
			// and master localhost.
			RmExch("backup " + SG + "-t " + szTime + " -p pol1 -d full -m localhost", out sOutput);
			Assert.Equal(0, RmExch("listbackup -s " + Host, out sOutput));
			// In a listbackup line, the copy's timestamp comes first and the backup's own
			// timestamp follows; the group captures the backup's.
			string szBackup = Regex.Match(sOutput, szTime + @" +(\d{12}) +" + Host + " +First Storage Group +localhost").Groups[1].Value;
			Assert.Equal(0, RmExch(szMedia, out sOutput));
			// deletebackup takes the backup's timestamp, not the copy's, so deleting it a second
			// time exits 1.
			Assert.Equal(0, RmExch("deletebackup " + SG + "-t " + szBackup, out sOutput));
			Assert.Equal(1, RmExch("deletebackup " + SG + "-t " + szBackup, out sOutput));
			Assert.Contains("There is no backup " + szBackup, sOutput);
			// With its backup deleted, the copy can no longer be restored from media.
			Assert.Equal(1, RmExch(szMedia, out sOutput));
		}
	}
}
