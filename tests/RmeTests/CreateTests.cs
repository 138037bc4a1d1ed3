/*
 * Runs RmExch.exe through Rme.Run the way a user would, and checks both its exit code and its
 * output: Create asserts the exit code, then returns the output for text checks. One test makes a
 * copy and lists it with display. It then sets a policy of one copy: without -r the next create is
 * refused, and with -r the new copy replaces the old one. The other test checks the -nc, -passive,
 * -both and -rc options on the local First Storage Group and on EXCMS1's CCR group. Both tests are
 * in the RME collection, so xUnit runs them one after another with the other tests of that
 * collection.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace RmeTests
{
	/// <summary>RmExch create and its options, run as a user runs them.</summary>
	[Collection("RME")]
	public class CreateTests
	{
		static readonly string SG = "create -s " + Rme.Host + " -g \"First Storage Group\"";
		const string CCR = "create -s EXCMS1 -g \"CCR Storage Group\"";

		static string Create(int nExit, string szArgs)
		{
			string sOutput;
			Assert.Equal(nExit, Rme.Run("RmExch.exe", szArgs, out sOutput));
			return sOutput;
		}

		[Fact]
		public void CreateThenDisplayListsItAFullPolicyRefusesTheNextAndOneThatRemovesTheOldestTakesIt()
		{
			string szGroupDir = Rme.Install + "Repository/" + Rme.Host + "/First Storage Group";
			string szDisplay = "display -s " + Rme.Host + " -g \"First Storage Group\" -h " + Rme.Host;
			// The count of "1 virtual copies" at the end only holds if copies left by earlier runs
			// are gone first.
			if (Directory.Exists(szGroupDir))
				Directory.Delete(szGroupDir, true);
			// A timestamp is twelve digits, so the group captures the copy's name as create
			// printed it.
			string szTime = Regex.Match(Create(0, SG), @"Created virtual copy (\d{12})").Groups[1].Value;
			// Display pads the name to fourteen columns, so a twelve-digit name is followed by two
			// spaces before its status.
			Assert.Contains(szTime + "  Available", Create(0, szDisplay));
			try
			{
				Create(0, "policy -s " + Rme.Host + " -g \"First Storage Group\" -i 1");
				// One copy already exists and the policy allows one, so this create exits 255.
				Assert.Contains("as many virtual copies as its policy allows", Create(255, SG));
				Create(0, "policy -s " + Rme.Host + " -g \"First Storage Group\" -i 1 -r");
				string szNewest = Regex.Match(Create(0, SG), @"Created virtual copy (\d{12})").Groups[1].Value;
				string sOutput = Create(0, szDisplay);
				// With -r the policy removes the oldest copy after the create, so display counts
				// only one copy, and that copy is the newest.
				Assert.Contains("1 virtual copies", sOutput);
				Assert.Contains(szNewest + "  Available", sOutput);
			}
			finally
			{
				// Without this, the one-copy policy would stay on the group and refuse later
				// creates in other tests.
				File.Delete(Rme.Install + "config/" + Rme.Host + "/First Storage Group/Policy.xml");
			}
		}

		[Fact]
		public void NoCheckPassiveBothAndRemoteCopy()
		{
			Assert.Contains("created without verification", Create(0, SG + " -nc"));
			Assert.Contains("is healthy", Create(0, CCR + " -passive"));
			// First Storage Group on this host has no passive copy, so -passive fails there, while
			// it succeeds on EXCMS1's CCR group.
			Assert.Contains("First Storage Group on " + Rme.Host + " is not replicated", Create(255, SG + " -passive"));
			string sOutput = Create(0, CCR + " -both");
			Assert.Matches("(?s)-passive.*was created.*-active.*was created", sOutput);
			// -both needs a replicated group, so on First Storage Group it exits 255.
			Assert.Contains("The create on both sites did not complete.", Create(255, SG + " -both"));
			Assert.Contains("Remote copy is not ready for sync", Create(255, SG + " -rc " + System.Environment.MachineName));
		}
	}
}
