/*
 * Tests that call a running service's remoted objects over TCP through Rme.Remote, move files and
 * folders through its repository, and drive the service process with Unix signals. ServiceTests is
 * in the "RME" xUnit collection, so its tests do not run in parallel with other tests of that
 * collection. ServiceStopTests stays outside it, and each of its tests starts its own service
 * through ServiceFixture.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using vcdbaPSlib;
using Xunit;

namespace RmeTests
{
	[Collection("RME")]
	public class ServiceTests
	{
		[Fact]
		public void EachWellKnownObjectAnswersOverTcp()
		{
			Assert.True(Rme.Remote<ExchangeBackupServerObject>("ExchangeBackupServerObject").TestConnection());
			Assert.True(Rme.Remote<ExchangeRemoteObject>("ExchangeRemoteObject").TestConnection());
			Assert.True(Rme.Remote<ExchangeRCObject>("ExchangeRCObject").TestConnection());
			Assert.True(Rme.Remote<ExchangeSecondaryBackupServerObject>("ExchangeSecondaryBackupServerObject").TestConnection());
			Assert.NotNull(Rme.Remote<ExchangeNotifyObject>("ExchangeNotifyObject").GetHashCode().ToString());
			// The reported repository path keeps a trailing backslash, and the next test relies on
			// it when it appends folder names.
			Assert.Equal(Rme.Install + "Repository\\", Rme.Remote<ExchangeRemoteObject>("ExchangeRemoteObject").GetRemoteRepLoc());
			Assert.True(Directory.Exists(Rme.Install + "Repository"));
		}

		[Fact]
		public void FilesAndFoldersMoveThroughARemoteObject()
		{
			ExchangeRemoteObject remote = Rme.Remote<ExchangeRemoteObject>("ExchangeRemoteObject");
			// The twelve-digit folder name is checked again later through GetBaseDirectory,
			// GetRemoteDirectories and CleanRepository.
			string szDir = remote.GetRemoteRepLoc() + "FILESRV\\SG1\\010203040506";
			Assert.True(remote.CreateDirectory(szDir));
			// LoadDirectory makes the object hold this folder, so the argumentless DirectoryExists
			// and GetBaseDirectory calls that follow refer to it.
			Assert.True(remote.LoadDirectory(szDir));
			Assert.True(remote.DirectoryExists());
			Assert.Equal("010203040506", remote.GetBaseDirectory().Name);

			Assert.True(remote.PutFile("plain text", szDir + "\\a.txt"));
			Assert.Equal("plain text", remote.LoadFile(szDir + "\\a.txt"));
			// A missing file yields null rather than an exception.
			Assert.Null(remote.LoadFile(szDir + "\\missing.txt"));

			Assert.True(remote.PutXML("<CVcdbaVCData><VCStatus>Available</VCStatus></CVcdbaVCData>", szDir + "\\SG1.xml"));
			// Load keeps the parsed file in the object for GetXML, and returns false on a missing
			// file.
			Assert.True(remote.Load(szDir + "\\SG1.xml"));
			Assert.Contains("<VCStatus>Available</VCStatus>", remote.GetXML());
			Assert.False(remote.Load(szDir + "\\none.xml"));

			System.IO.DirectoryInfo[] dirs = null;
			ExchangeSecondaryBackupServerObject secondary = Rme.Remote<ExchangeSecondaryBackupServerObject>("ExchangeSecondaryBackupServerObject");
			// Returns 0 and fills dirs; the folder made above is the group's only subfolder, so it
			// is dirs[0].
			Assert.Equal(0, secondary.GetRemoteDirectories("FILESRV", "SG1", ref dirs));
			Assert.Equal("010203040506", dirs[0].Name);
			System.IO.DirectoryInfo[] none = null;
			// A group folder that does not exist gives -9.
			Assert.Equal(-9, secondary.GetRemoteDirectories("FILESRV", "NOSG", ref none));

			remote.RemoveFile(szDir + "\\a.txt");
			// RemoveFile returns nothing, so the null read is what proves the deletion.
			Assert.Null(remote.LoadFile(szDir + "\\a.txt"));

			// A group name climbing with ".." and a null folder name are both refused, and the
			// next check shows the folder survived both.
			Assert.False(remote.CleanRepository("FILESRV", "..\\..\\..", "x"));
			Assert.False(remote.CleanRepository("FILESRV", "SG1", null));
			Assert.True(Directory.Exists(Rme.Install + "Repository/FILESRV/SG1/010203040506"));
			Assert.True(remote.CleanRepository("FILESRV", "SG1", "010203040506"));
			Assert.False(Directory.Exists(Rme.Install + "Repository/FILESRV/SG1/010203040506"));

			// Removes the server folder so that later tests in the collection find no FILESRV.
			remote.RemoveDirectory(remote.GetRemoteRepLoc() + "FILESRV");
			Assert.False(Directory.Exists(Rme.Install + "Repository/FILESRV"));
		}

		[Fact]
		public void NewXMLSyncHasNothingToClear()
		{
			Assert.True(new XMLSync().ClearXML());
		}
	}

	/// <summary>
	/// Not in the "RME" collection; each test builds its own ServiceFixture.
	/// </summary>
	public class ServiceStopTests
	{
		[Fact]
		public void SigtermRunsOnStopAndEndsTheProcess()
		{
			ServiceFixture service = new ServiceFixture();
			Assert.True(service.Stop());
			// Joins every RMService_*.log in the install's log folder, since this run's messages
			// may be in any of them.
			string szLog = string.Join("\n", Array.ConvertAll(Directory.GetFiles(Rme.Install + "log", "RMService_*.log"), File.ReadAllText));
			Assert.Contains("signaling stop...", szLog);
			Assert.Contains("Stop event signaled", szLog);
			// Once the process has ended, nothing listens on the port, so the connection is
			// refused.
			Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", Rme.Port));
		}

		[Fact]
		public void SigusrOnePausesAndSigusrTwoContinuesServing()
		{
			// Waits up to 15 seconds for the port to take connections (true) or refuse them (false).
			Func<bool, bool> waitListening = bWanted =>
			{
				// 150 tries at 100 ms gives 15 seconds; the sleep sits in the increment, so the
				// first try happens at once.
				for (int i = 0; i < 150; i++, Thread.Sleep(100))
				{
					// A successful connection is closed immediately; while waiting for refusal it
					// just loops again.
					try { new TcpClient("127.0.0.1", Rme.Port).Close(); if (bWanted) return true; }
					catch (SocketException) { if (!bWanted) return true; }
				}
				return false;
			};
			// using disposes the fixture even when an assertion fails.
			using (ServiceFixture service = new ServiceFixture())
			{
				// WaitForExit waits for the kill command, not for the service.
				Process.Start("kill", "-USR1 " + service.Service.Id).WaitForExit();
				Assert.True(waitListening(false));
				Thread.Sleep(7000);	// OnPause holds mono-service 5 seconds, and a signal sent meanwhile is not seen
				Process.Start("kill", "-USR2 " + service.Service.Id).WaitForExit();
				// USR2 must bring the listener back, and the remote object must answer again.
				Assert.True(waitListening(true));
				Assert.True(Rme.Remote<ExchangeRemoteObject>("ExchangeRemoteObject").TestConnection());
			}
		}
	}
}
