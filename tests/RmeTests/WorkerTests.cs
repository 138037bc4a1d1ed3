/*
 * Tests that start CLI workers through ExchangeRemoteObject and read their results, read server
 * registrations written by RmExchReg.exe, and check backup listing, mount-folder cleanup and file
 * sorting. Each worker test starts a process and then calls GetResultsCLIProcess before reading
 * getexit and getresult. The create test leaves the repository as it found it by cleaning the
 * snapshot folder it made.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using vcdbaPSlib;
using VcdbaUtils;
using Xunit;

namespace RmeTests
{
	[Collection("RME")]
	public class WorkerTests
	{
		/// <summary>
		/// xUnit builds a new class instance for each test, so every test gets a fresh proxy.
		/// </summary>
		ExchangeRemoteObject remote = Rme.Remote<ExchangeRemoteObject>("ExchangeRemoteObject");

		[Fact]
		public void CreateCLIProcessRunsOneWorkerAtATime()
		{
			Assert.Equal(0, remote.CreateCLIProcess("1 policy -s \"" + Rme.Host + "\" -g \"SG W\" -i 1"));
			// A second start while the first worker runs gives -70.
			Assert.Equal(-70, remote.CreateCLIProcess("1 display"));
			remote.GetResultsCLIProcess();
			Assert.Equal(0, remote.getexit());
			Assert.Contains("at most 1 virtual copies", remote.getresult());
			Assert.True(remote.GetVcdbaProcessID() > 0 && remote.getexittime() > DateTime.Now.AddMinutes(-1));
			// An unknown command still starts (0); the failure only shows as exit code 1.
			Assert.Equal(0, remote.CreateCLIProcess("1 bogus"));
			remote.GetResultsCLIProcess();
			Assert.Equal(1, remote.getexit());
		}

		[Fact]
		public void StartCreateReturnsOnTheWorkersReadySignal()
		{
			Assert.Equal(0, remote.StartCreate("1 create -s \"" + Rme.Host + "\" -g \"SG W\""));
			Assert.EndsWith("Waiting for process signal.....\n", remote.GetOnelineCLIProcessOutput());
			// FinishCreate(true) lets the waiting worker go on.
			Assert.True(remote.FinishCreate(true));
			remote.GetResultsCLIProcess();
			Assert.Equal(0, remote.getexit());
			Assert.True(remote.Load(remote.GetRemoteHWPRVLoc() + "snapshotinfo.xml"));
			// The first twelve-digit run in snapshotinfo.xml names the snapshot folder read next.
			string szTime = System.Text.RegularExpressions.Regex.Match(remote.GetXML(), @"\d{12}").Value;
			Assert.True(remote.Load(Rme.Install + "Repository/" + Rme.Host + "/SG W/" + szTime + "/SG W.xml"));
			Assert.Contains("<InServSerial>1300123</InServSerial>", remote.GetXML());
			remote.CreateCLIProcess("1 policy -s \"" + Rme.Host + "\" -g \"SG W\" -i 1");
			remote.GetResultsCLIProcess();
			// After the policy run with -i 1, PolicyCheck gives -3 for the serial that the
			// snapshot XML holds.
			Assert.Equal(-3, Rme.Remote<ExchangeBackupServerObject>("ExchangeBackupServerObject").PolicyCheck(Rme.Host, "SG W", 1300123));
			Assert.True(remote.CleanRepository(Rme.Host, "SG W", szTime));

			// A create without -s gives -2; the output is read on a task with a 10-second limit so
			// that a blocking read cannot hang the test.
			Assert.Equal(-2, remote.StartCreate("1 create -g \"SG W\""));
			System.Threading.Tasks.Task<string> tOut = System.Threading.Tasks.Task.Run(() => remote.GetOnelineCLIProcessOutput());
			Assert.True(tOut.Wait(10000));
			Assert.EndsWith("create needs -s and -g.\n", tOut.Result);
			remote.GetResultsCLIProcess();
			Assert.Equal(1, remote.getexit());
		}

		[Fact]
		public void RegistrationsReadAsServerColonGroup()
		{
			File.Delete(Rme.Profile + "vcdbaExchange.properties");
			// With the properties file deleted, no registrations can be read and the call returns
			// false.
			Assert.False(new VcdbaUtilsWrapper().GetServerRegistrationInfo(new ArrayList()));
			Rme.Run("RmExchReg.exe", "reg -s " + Rme.Host + " -g \"First Storage Group\"");
			Rme.Run("RmExchReg.exe", "reg -s EXCMS1 -g *");
			ArrayList arrReg = new ArrayList();
			Assert.True(new VcdbaUtilsWrapper().GetServerRegistrationInfo(arrReg));
			// Entries come back uppercased as SERVER:GROUP, and the group "*" appears as "_".
			Assert.Equal(new object[] { Rme.Host.ToUpper() + ":FIRST STORAGE GROUP", "EXCMS1:_" }, arrReg.ToArray());
		}

		[Fact]
		public void BackupListMountFoldersAndSort()
		{
			string szDir = Rme.Home + "dirs/";
			File.WriteAllText(Rme.Home + "b.xml", "<Servers><Server><N>" + Rme.Host + "</N><StorageGroup><N>SG W</N><Snapshot><T>010203040506</T><Backup><T>010203040607</T><P/><S/><M>master1</M></Backup></Snapshot></StorageGroup></Server></Servers>");
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			// listBackup writes to the console, so output is captured and the console restored
			// before matching.
			Console.SetOut(output);
			new BackupRepository(Rme.Home + "b.xml").listBackup();
			Console.SetOut(console);
			Assert.Matches("\n010203040506 +010203040607 +" + Rme.Host + " +SG W +master1", output.ToString());

			Directory.CreateDirectory(szDir + "mnt/a");
			Directory.CreateDirectory(szDir + "mnt/b");
			// mnt/a has a sibling, so only it goes; mnt/b is then the only child and mnt goes with
			// it, while dirs/ must remain for the files written below.
			new CVcdbaDirectory(szDir + "mnt/a").DeleteFamilyIfOnlyChild();
			Assert.Equal(new[] { szDir + "mnt/b" }, Directory.GetDirectories(szDir + "mnt"));
			new CVcdbaDirectory(szDir + "mnt/b").DeleteFamilyIfOnlyChild();
			Assert.False(Directory.Exists(szDir + "mnt"));

			ArrayList files = new ArrayList();
			for (int i = 0; i < 3; i++)
			{
				File.WriteAllText(szDir + i, "");
				// File i was last accessed i days ago (0 now, 2 two days ago), so the expected
				// order "210" is oldest access first.
				File.SetLastAccessTime(szDir + i, DateTime.Now.AddDays(-i));
				files.Add(new FileInfo(szDir + i));
			}
			new CVcdbaDirectory(szDir).Sort(files);
			Assert.Equal("210", string.Concat(files.Cast<FileInfo>().Select(f => f.Name)));
		}
	}
}
