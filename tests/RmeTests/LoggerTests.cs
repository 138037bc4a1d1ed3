/*
 * Drives vcdbaPSlib.Logger as the programs do, and reads back both its log files and its console
 * output. NewLogger prepares the log folder for one base name and returns a Logger after a
 * successful Init. WriteToConsole captures what the Logger echoes to the console. One test sets
 * TraceLevel and TraceHistory in the registry to show how the level filters lines, how the file
 * size starts a new log and how old logs are removed. It then puts back the values the installer
 * writes.
 */
using System;
using System.IO;
using Microsoft.Win32;
using vcdbaPSlib;
using Xunit;

namespace RmeTests
{
	/// <summary>vcdbaPSlib.Logger as the programs use it: Init, then Write by text or by message id.</summary>
	public class LoggerTests
	{
		static readonly string szLogDir = Rme.Install + "log/";

		/// <summary>A Logger of base szBase after its Init, over a log folder that holds old logs base_N.log for each N of aOld.</summary>
		static Logger NewLogger(string szBase, bool bCopyToConsole, int iLogSize, params int[] aOld)
		{
			Directory.CreateDirectory(szLogDir);
			// Clearing every file of this base makes the old logs in aOld the only ones Init
			// finds.
			foreach (string szFile in Directory.GetFiles(szLogDir, szBase + "_*"))
				File.Delete(szFile);
			foreach (int n in aOld)
				File.WriteAllText(szLogDir + szBase + "_" + n + ".log", "old\n");
			Logger Log = new Logger(szBase, null, bCopyToConsole, iLogSize);
			Assert.True(Log.Init());
			return Log;
		}

		static string WriteToConsole(Action action)
		{
			TextWriter twOut = Console.Out;
			StringWriter swConsole = new StringWriter();
			Console.SetOut(swConsole);
			// The finally puts the real console back even when the action's Assert throws.
			try { action(); } finally { Console.SetOut(twOut); }
			return swConsole.ToString();
		}

		[Fact]
		public void MessageIdWithInsertsIsWrittenAsItsText()
		{
			Logger Log = NewLogger("LoggerMsg", true, 0);
			string szConsole = WriteToConsole(() => Assert.True(Log.Write(1, 0x43010CB5, new string[] { " display -s X" })));
			Assert.Equal("Command: display -s X" + Environment.NewLine, szConsole);
			// On the console the logger writes the plain text; in the file the line ends with " :
			// " and the text, after its prefix.
			Assert.EndsWith(" : Command: display -s X\n", File.ReadAllText(szLogDir + "LoggerMsg_1.log"));
		}

		[Fact]
		public void IdNotInTheTableIsLoggedAsItsNumber()
		{
			Logger Log = NewLogger("LoggerNoMsg", false, 0);
			// 0x12345678 is 305419896 in decimal, and that is the text written to the log.
			Assert.True(Log.Write(1, 0x12345678u));
			Assert.EndsWith(" : 305419896\n", File.ReadAllText(szLogDir + "LoggerNoMsg_1.log"));
		}

		[Fact]
		public void LevelAndHistoryFromTheRegistryRuleTheLogFiles()
		{
			const string cszRM = @"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange";
			Registry.SetValue(cszRM, "TraceLevel", "2");
			Registry.SetValue(cszRM, "TraceHistory", "2");
			try
			{
				// The old logs are _1, _2, _3 and _5, and the size limit is 100.
				Logger Log = NewLogger("LoggerRules", false, 100, 1, 2, 3, 5);
				Assert.True(Log.Write(3, "above the trace level"));
				Assert.True(Log.Write(2, "at the trace level"));
				// The oldest log is still there just after the first writes.
				Assert.True(File.Exists(szLogDir + "LoggerRules_1.log"));
				// A 100-character line reaches the size limit, so the next write goes to a log
				// with the next number, _6.
				Assert.True(Log.Write(2, new string('x', 100)));
				Assert.True(Log.Write(2, "moved on"));
				Assert.Contains(" : moved on\n", File.ReadAllText(szLogDir + "LoggerRules_6.log"));
				// WriteLogOnly moves on to a new log by size in the same way, here to _7.
				Assert.True(Log.WriteLogOnly(2, new string('y', 100)));
				Assert.True(Log.WriteLogOnly(2, "log only"));
				Assert.EndsWith(" - 0 : log only\n", File.ReadAllText(szLogDir + "LoggerRules_7.log"));
				// The writes at level 2 went to _5, the highest old number, and the line at level
				// 3 was left out.
				string szLog = File.ReadAllText(szLogDir + "LoggerRules_5.log");
				Assert.Contains(" : at the trace level\n", szLog);
				Assert.DoesNotContain("above the trace level", szLog);
				// By the end, the oldest logs _1 and _3 are removed.
				Assert.False(File.Exists(szLogDir + "LoggerRules_1.log"));
				Assert.False(File.Exists(szLogDir + "LoggerRules_3.log"));
			}
			finally
			{
				// 5 and 5 are the values RmeInstall writes, so later tests log as usual.
				Registry.SetValue(cszRM, "TraceLevel", "5");
				Registry.SetValue(cszRM, "TraceHistory", "5");
			}
		}
	}
}
