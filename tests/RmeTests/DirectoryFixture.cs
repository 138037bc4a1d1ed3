using System;
using System.Diagnostics;

namespace RmeTests
{
	/// <summary>
	/// The directory for the tests: stubs/ldap/slapd.sh starts slapd (Active Directory's stand-in,
	/// seeded anew) on 127.0.0.1, port RME_LDAP_PORT (default RME_TEST_PORT - 6052: 3892), data in Rme.Home + "ldap", and
	/// stops it after. It sets RME_LDAP_PORT for the programs that Rme.Run starts: the stand-in of
	/// System.DirectoryServices takes that port over its .config's. It is a fixture of the "RME"
	/// collection (Rme.cs), so every test of [Collection("RME")] has the directory.
	/// </summary>
	public class DirectoryFixture : IDisposable
	{
		public static readonly string Port = Environment.GetEnvironmentVariable("RME_LDAP_PORT") ?? (Rme.Port - 6052).ToString();

		public DirectoryFixture()
		{
			Environment.SetEnvironmentVariable("RME_LDAP_PORT", Port);
			Slapd("start \"" + Rme.Home + "ldap\" " + Port);
		}

		public void Dispose()
		{
			Slapd("stop \"" + Rme.Home + "ldap\"");
		}

		static void Slapd(string szArgs)
		{
			using (Process p = Process.Start(new ProcessStartInfo(Rme.Root + "stubs/ldap/slapd.sh", szArgs) { UseShellExecute = false }))
			{
				p.WaitForExit();
				if (p.ExitCode != 0)
					throw new Exception("stubs/ldap/slapd.sh " + szArgs + " failed");
			}
		}
	}
}
