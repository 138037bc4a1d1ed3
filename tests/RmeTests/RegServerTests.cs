/*
 * Drives RmExchReg.exe as a child process through Rme.Run and checks its exit codes, its printed
 * text and the properties file it writes under the profile directory. xUnit builds a new instance
 * for each fact, so the constructor runs before every test and removes that file and the
 * repository folders of this host and EXCMS1; each fact therefore starts with nothing registered.
 * Facts first build state with reg calls whose results they often ignore, then assert on later
 * commands. Expected file lines use upper-cased server and group names, with spaces
 * backslash-escaped in the key but not in the value.
 */
using System;
using System.IO;
using Xunit;

namespace RmeTests
{
	/// <summary>RmExchReg's jobs, run as a user runs it, against the "RME" collection's directory.</summary>
	[Collection("RME")]
	public class RegServerTests
	{
		/// <summary>
		/// Every fact compares this file line by line, so leftovers from another fact would break
		/// the expected arrays.
		/// </summary>
		static readonly string Props = Rme.Profile + "vcdbaExchange.properties";
		/// <summary>
		/// Holds one folder per server, which rescan fills with ServerInfo.xml.
		/// </summary>
		static readonly string Repository = Rme.Install + "Repository/";
		/// <summary>This machine's name as RmExchReg writes it into the properties and its table.</summary>
		static readonly string HostUpper = Rme.Host.ToUpper();

		/// <summary>
		/// File.Delete is silent when the file is absent, but Directory.Delete throws, hence the
		/// Exists checks.
		/// </summary>
		public RegServerTests()
		{
			File.Delete(Props);
			if (Directory.Exists(Repository + Rme.Host))
				Directory.Delete(Repository + Rme.Host, true);
			if (Directory.Exists(Repository + "EXCMS1"))
				Directory.Delete(Repository + "EXCMS1", true);
		}

		/// <summary>
		/// Output is stdout with stderr appended after it, as Rme.Run builds it.
		/// </summary>
		static int Reg(string szArgs, out string sOutput)
		{
			return Rme.Run("RmExchReg.exe", szArgs, out sOutput);
		}

		static int Reg(string szArgs)
		{
			string sOutput;
			return Reg(szArgs, out sOutput);
		}

		[Fact]
		public void RegAddsOneSeveralOrAllGroupsAndRefusesAGroupBesideAll()
		{
			string sOutput;
			// One quoted group name becomes one upper-cased entry.
			Assert.Equal(0, Reg("reg -s " + Rme.Host + " -g \"First Storage Group\""));
			// A colon separates groups, so "Second Storage Group:SG3" yields two entries, SECOND
			// STORAGE GROUP and SG3.
			Assert.Equal(0, Reg("reg -s " + Rme.Host + " -g \"Second Storage Group:SG3\""));
			// "*" is stored as the single key EXCMS1._._ rather than as a list of groups.
			Assert.Equal(0, Reg("reg -s EXCMS1 -g *"));
			// The lower-case name still matches the EXCMS1 entry, and a named group is refused
			// with status 1 while that server holds all groups; the file keeps its four lines.
			Assert.Equal(1, Reg("reg -s excms1 -g \"CCR Storage Group\"", out sOutput));
			Assert.Contains("set to include all storage groups", sOutput);
			Assert.Equal(new[] {
				"register.servers.name." + HostUpper + "._.FIRST\\ STORAGE\\ GROUP=" + HostUpper + "._.FIRST STORAGE GROUP",
				"register.servers.name." + HostUpper + "._.SECOND\\ STORAGE\\ GROUP=" + HostUpper + "._.SECOND STORAGE GROUP",
				"register.servers.name." + HostUpper + "._.SG3=" + HostUpper + "._.SG3",
				"register.servers.name.EXCMS1._._=EXCMS1._._" }, File.ReadAllLines(Props));
		}

		[Fact]
		public void DisplayPrintsTheTableOfAllOrOneServer()
		{
			string sOutput;
			Reg("reg -s " + Rme.Host + " -g \"First Storage Group\"");
			Reg("reg -s EXCMS1 -g *");
			Assert.Equal(0, Reg("display", out sOutput));
			// A "*" entry prints as "<All Storage Groups>"; the table ends with a rule of '=' and
			// the entry count, 2 here.
			Assert.Matches(HostUpper + @" +FIRST STORAGE GROUP\s+EXCMS1 +<All Storage Groups>\s+=+\s+Total registered entries: 2", sOutput);
			Assert.Equal(0, Reg("display -s excms1", out sOutput));
			// With -s the name is printed as typed, in lower case, and only that server is
			// counted.
			Assert.Matches(@"excms1 +<All Storage Groups>\s+=+\s+Total registered entries: 1", sOutput);
			// Only the message is checked here, not the exit code.
			Reg("display -s localhost2", out sOutput);
			Assert.Contains("The specified server is not registered.", sOutput);
		}

		[Fact]
		public void UnregRemovesAGroupTheServerOrItsXml()
		{
			string sOutput;
			// The "*" entry is expanded on the next unreg: removing one group leaves the other
			// group of this host listed by name.
			Reg("reg -s " + Rme.Host + " -g *");
			// The group is matched regardless of case.
			Assert.Equal(0, Reg("unreg -s " + Rme.Host + " -g \"first storage group\""));
			Assert.Equal(new[] { "register.servers.name." + HostUpper + "._.SECOND\\ STORAGE\\ GROUP=" + HostUpper + "._.SECOND STORAGE GROUP" }, File.ReadAllLines(Props));
			Assert.Equal(0, Reg("unreg -s " + Rme.Host + " -g \"Second Storage Group\""));
			// Removing the last group leaves an empty file rather than deleting it, since
			// ReadAllLines still succeeds.
			Assert.Empty(File.ReadAllLines(Props));
			Assert.Equal(1, Reg("unreg -s " + Rme.Host + " -g \"Second Storage Group\"", out sOutput));
			Assert.Contains("Selected storage group is not a registered entry.", sOutput);

			Reg("reg -s EXCMS1 -g *");
			Reg("rescan");
			// -xml deletes only ServerInfo.xml; the registration line stays.
			Assert.Equal(0, Reg("unreg -s EXCMS1 -xml"));
			Assert.False(File.Exists(Repository + "EXCMS1/ServerInfo.xml"));
			Assert.Single(File.ReadAllLines(Props));
			// Rescan recreates the XML so that the plain unreg below can be shown to remove both.
			Reg("rescan");
			Assert.Equal(0, Reg("unreg -s EXCMS1"));
			Assert.False(File.Exists(Repository + "EXCMS1/ServerInfo.xml"));
			Assert.Empty(File.ReadAllLines(Props));
		}

		[Fact]
		public void UnregRemovesOnlyThatGroupOfThatServer()
		{
			// Names that share a prefix (SG1 and SG10, host and X plus host) check that matching
			// is exact.
			Reg("reg -s " + Rme.Host + " -g SG1:SG10");
			Reg("reg -s X" + Rme.Host + " -g SG1");
			Assert.Equal(0, Reg("unreg -s " + Rme.Host + " -g SG1"));
			Assert.Equal(new[] {
				"register.servers.name." + HostUpper + "._.SG10=" + HostUpper + "._.SG10",
				"register.servers.name.X" + HostUpper + "._.SG1=X" + HostUpper + "._.SG1" }, File.ReadAllLines(Props));
		}

		[Fact]
		public void UnregOfOneOfAllGroupsLeavesTheFileWhenTheDirectoryIsDown()
		{
			string sOutput;
			Reg("reg -s " + Rme.Host + " -g *");
			// Port 1 makes the directory lookup fail, so "*" cannot be expanded into groups.
			Environment.SetEnvironmentVariable("RME_LDAP_PORT", "1");
			try
			{
				Assert.Equal(1, Reg("unreg -s " + Rme.Host + " -g \"First Storage Group\"", out sOutput));
			}
			finally
			{
				// Run's child processes inherit this process's environment, so the variable is
				// restored in finally, or later facts would also fail their lookups.
				Environment.SetEnvironmentVariable("RME_LDAP_PORT", DirectoryFixture.Port);
			}
			Assert.Contains("Failed to query storage group information.", sOutput);
			// The failed unreg leaves the "*" entry untouched.
			Assert.Equal(new[] { "register.servers.name." + HostUpper + "._._=" + HostUpper + "._._" }, File.ReadAllLines(Props));
		}

		[Fact]
		public void RescanWritesServerInfoOfRegisteredServers()
		{
			string sOutput;
			Reg("reg -s " + Rme.Host + " -g \"First Storage Group\"");
			// NOSUCH is registered without any check, and the rescan below still returns 0.
			Reg("reg -s NOSUCH -g *");
			Assert.Equal(0, Reg("rescan"));
			string sXml = File.ReadAllText(Repository + Rme.Host + "/ServerInfo.xml");
			Assert.Contains("<SERVER name=\"" + Rme.Host + "\">", sXml);
			// Rescan writes every group of the server, including Second Storage Group, although
			// only the first group is registered.
			Assert.Matches(@"value=""Second Storage Group"">\s+<LogFilePath>H:\\Exchsrvr\\Second Storage Group</LogFilePath>\s+<SystemFilePath>H:\\Exchsrvr\\Second Storage Group</SystemFilePath>", sXml);
			Assert.Matches(@"<ENTITY type=""MailBoxStore"" value=""Mailbox Database"">\s+<DBPath>E:\\Exchsrvr\\First Storage Group\\Mailbox Database.edb</DBPath>\s+<Offline>FALSE</Offline>", sXml);
			Assert.Matches(@"<ENTITY type=""PublicStore"" value=""Public Folder Database"">\s+<DBPath>E:\\Exchsrvr\\First Storage Group\\Public Folder Database.edb</DBPath>", sXml);
			// Rescan without -s covers registered servers only, and EXCMS1 is not registered in
			// this fact.
			Assert.False(Directory.Exists(Repository + "EXCMS1"));

			// With -s the server is scanned even though it is not registered.
			Assert.Equal(0, Reg("rescan -s EXCMS1"));
			Assert.Contains("<DBPath>I:\\Exchsrvr\\CCR Storage Group\\CCR Mailbox Database.edb</DBPath>", File.ReadAllText(Repository + "EXCMS1/ServerInfo.xml"));
			Assert.Equal(1, Reg("rescan -s NOSUCH", out sOutput));
			Assert.Contains("Unable to find Exchange Server <NOSUCH>", sOutput);
		}

		[Fact]
		public void RescanVerbPrintsRegisteredOrAllServers()
		{
			string sOutput;
			Reg("reg -s " + Rme.Host + " -g *");
			Reg("reg -s NOSUCH -g *");
			Assert.Equal(0, Reg("rescan -verb", out sOutput));
			Assert.Contains("Exchange server name: " + Rme.Host, sOutput);
			Assert.Contains("  Storage Group Name: Second Storage Group\n  Log File Path: H:\\Exchsrvr\\Second Storage Group", sOutput);
			Assert.Contains("    Public Store Name: Public Folder Database", sOutput);
			// The failure for NOSUCH is printed, yet the exit code stays 0.
			Assert.Contains("Failed to query property of NOSUCH", sOutput);
			Assert.DoesNotContain("EXCMS1", sOutput);
			// -all adds servers that are not registered, such as EXCMS1.
			Assert.Equal(0, Reg("rescan -verb -all", out sOutput));
			Assert.Contains("Exchange server name: EXCMS1", sOutput);
			Assert.Contains("Exchange server name: " + Rme.Host, sOutput);
		}

		/// <summary>
		/// Each row pairs arguments with the usage line expected after "USAGE:", a newline and six
		/// spaces; "rescan -all" without -verb counts as wrong.
		/// </summary>
		[Theory]
		[InlineData("", "RmExchReg <Command>")]
		[InlineData("register", "RmExchReg <Command>")]
		[InlineData("display -s", "RmExchReg display [<-s ExchangeServer>]")]
		[InlineData("reg -s localhost -g", "RmExchReg reg <-s ExchangeServer>")]
		[InlineData("unreg -g SG1", "RmExchReg unreg <-s ExchangeServer>")]
		[InlineData("rescan -all", "RmExchReg rescan [-s ExchangeServer]")]
		public void WrongArgumentsPrintTheUsage(string szArgs, string szUsage)
		{
			string sOutput;
			Assert.Equal(1, Reg(szArgs, out sOutput));
			Assert.Contains("USAGE:\n      " + szUsage, sOutput);
		}
	}
}
