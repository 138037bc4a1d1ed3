using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RmeTests
{
	/// <summary>
	/// What the README's start does, for the tests: the environment of stubs/env.sh (a registry and
	/// a profile of their own under /tmp/rme-tests-PORT, PORT from RME_TEST_PORT, default 9944), the installer stand-in, and programs run from bin/.
	/// </summary>
	public static class Rme
	{
		public static readonly string Root = FindRoot();
		public static readonly string Bin = Root + "bin/";
		public static readonly string Home = "/tmp/rme-tests-" + (Environment.GetEnvironmentVariable("RME_TEST_PORT") ?? "9944") + "/";
		public static readonly string Install = Home + "install/";
		public static readonly string Profile = Home + "user/";
		public static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("RME_TEST_PORT") ?? "9944");

		static Rme()
		{
			Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Home + "registry");
			Environment.SetEnvironmentVariable("USERPROFILE", Profile);
			Environment.SetEnvironmentVariable("TMPDIR", Home + "tmp");
			Environment.SetEnvironmentVariable("PATH", Bin.TrimEnd('/') + ":" + Environment.GetEnvironmentVariable("PATH"));
			Directory.CreateDirectory(Profile);
			Directory.CreateDirectory(Home + "tmp");
			Run("RmeInstall.exe", "\"" + Install + "\" " + Port);
		}

		static string FindRoot()
		{
			DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!File.Exists(Path.Combine(d.FullName, "RMExchange.slnx")))
				d = d.Parent;
			return d.FullName + "/";
		}

		/// <summary>Runs a program of bin/ under mono; returns its exit code, and its output in sOutput.</summary>
		public static int Run(string szExe, string szArgs, out string sOutput)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Bin + szExe + "\" " + szArgs);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			using (Process p = Process.Start(psi))
			{
				string sErr = null;
				Thread tErr = new Thread(() => sErr = p.StandardError.ReadToEnd());
				tErr.Start();
				sOutput = p.StandardOutput.ReadToEnd();
				tErr.Join();
				p.WaitForExit();
				sOutput += sErr;
				return p.ExitCode;
			}
		}

		/// <summary>This machine, as RmExch's -h names it.</summary>
		public static readonly string Host = Environment.MachineName;

		/// <summary>Runs RmExch as a user runs it.</summary>
		public static int RmExch(string szArgs, out string sOutput)
		{
			return Run("RmExch.exe", szArgs, out sOutput);
		}

		public static int Run(string szExe, string szArgs)
		{
			string sOutput;
			return Run(szExe, szArgs, out sOutput);
		}

		/// <summary>A client proxy of one of RMEService's well-known objects on this machine.</summary>
		public static T Remote<T>(string szObject)
		{
			if (ChannelServices.GetChannel("tcp") == null)
				ChannelServices.RegisterChannel(new TcpClientChannel(), false);
			return (T)Activator.GetObject(typeof(T), "tcp://localhost:" + Port + "/" + szObject);
		}
	}

	/// <summary>RMEService started under mono-service as stubs/start.sh starts it, stopped with SIGTERM.
	/// The "RME" collection has it and the directory (DirectoryFixture).</summary>
	public class ServiceFixture : IDisposable
	{
		public Process Service;
		public readonly string LockFile = Rme.Home + "rme.lock";

		public ServiceFixture()
		{
			File.Delete(LockFile);
			ProcessStartInfo psi = new ProcessStartInfo("mono-service",
				"-l:" + LockFile + " -d:" + Rme.Bin + " --debug RMEService.exe");
			psi.UseShellExecute = false;
			Service = Process.Start(psi);
			for (int i = 0; i < 100; i++)
			{
				try
				{
					using (TcpClient c = new TcpClient("127.0.0.1", Rme.Port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			throw new Exception("RMEService did not start listening on port " + Rme.Port);
		}

		public bool Stop()
		{
			if (Service.HasExited)
				return true;
			Process.Start("kill", "-TERM " + Service.Id).WaitForExit();
			return Service.WaitForExit(15000);
		}

		public void Dispose()
		{
			if (!Stop())
				Service.Kill();
		}
	}

	[CollectionDefinition("RME")]
	public class ServiceCollection : ICollectionFixture<ServiceFixture>, ICollectionFixture<DirectoryFixture>
	{
	}
}
