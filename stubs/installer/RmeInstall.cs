// Stand-in for the product installer's registry step: on Windows the installer writes these
// values. Usage: RmeInstall.exe <folder> [port]. It points InstallPath, RepPath and HWPRV's
// InstallDir at the folder (paths end in '/', as the code appends names to them), sets the trace
// level and history and the listening port, registers the storage array of stubs/RcUtilWrap's
// InServ.xml under HWPRV\InServConfig, and copies the product's goodies/ under InstallPath. In the
// Exchange tools' installer's place it puts the ESE library stand-in (bin/ese.dll) under
// <folder>Exchange/bin/ and points Exchange\Setup's MsiInstallPath at <folder>Exchange.
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;

class RmeInstall
{
	static int Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.WriteLine("Usage: RmeInstall.exe <folder> [port]");
			return 1;
		}
		string szFolder = Path.GetFullPath(args[0]).TrimEnd('/') + "/";
		string szPort = args.Length > 1 ? args[1] : "9933";
		string szBin = AppDomain.CurrentDomain.BaseDirectory;
		const string cszRM = @"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange";
		const string cszHWPRV = @"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\HWPRV";

		Directory.CreateDirectory(szFolder + "HWPRV");
		Registry.SetValue(cszRM, "InstallPath", szFolder);
		Registry.SetValue(cszRM, "RepPath", szFolder);
		Registry.SetValue(cszRM, "TraceLevel", "5");
		Registry.SetValue(cszRM, "TraceHistory", "5");
		Registry.SetValue(cszRM + @"\Port", "PortNo", szPort);
		Registry.SetValue(cszHWPRV, "InstallDir", szFolder + "HWPRV/");

		XmlDocument xmlInServ = new XmlDocument();
		xmlInServ.Load(Path.Combine(szBin, "InServ.xml"));
		string szSerial = xmlInServ.DocumentElement.GetAttribute("Serial");
		Registry.SetValue(cszHWPRV + @"\InServConfig\" + szSerial, "InServID", szSerial);

		Directory.CreateDirectory(szFolder + "Exchange/bin");
		File.Copy(Path.Combine(szBin, "ese.dll"), szFolder + "Exchange/bin/ese.dll", true);
		Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Exchange\Setup", "MsiInstallPath", szFolder + "Exchange");

		string szGoodies = Path.Combine(szBin, "goodies");
		if (Directory.Exists(szGoodies))
		{
			Directory.CreateDirectory(szFolder + "goodies");
			foreach (string szFile in Directory.GetFiles(szGoodies))
			{
				string szTarget = szFolder + "goodies/" + Path.GetFileName(szFile);
				File.Copy(szFile, szTarget, true);
			}
		}
		Console.WriteLine("Installed for " + szFolder + " (port " + szPort + ")");
		return 0;
	}
}
