using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using vcdbaPSlib;
using System.DirectoryServices;
using Microsoft.Win32;

namespace RMexch
{
    internal partial class RMexch
    {

        // Added 02/01/2010
        //

        // Added 07/20/2010


        /// <summary>
        /// Copies every file in LocalDirectory to szRemoteDirectory, then recurses into each
        /// subfolder, creating the matching remote folder first. The file text is read whole into
        /// memory and handed to PutFile, so this suits small metadata files only.
        /// </summary>
        private static Boolean sendVirtualCopyRepository(ref DirectoryInfo LocalDirectory, ref String szRemoteDirectory, ref ExchangeBackupServerObject ExchObj)
        {
            try
            {
                FileInfo[] files = LocalDirectory.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    try
                    {
                        // The remote name is the remote folder plus the local file name, so the
                        // remote tree mirrors the local one. The first file that fails ends the
                        // whole copy with false.
                        ExchObj.PutFile(File.ReadAllText(files[i].FullName), szRemoteDirectory + "\\" + files[i].Name);
                    }
                    catch (Exception e)
                    {
                        Log.Write(1, Logger.Messages.EXCH_EXCEPTION_OCCURRED, "Exception occurred.");
                        Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
                        return false;
                    }
                }
                DirectoryInfo[] directories = LocalDirectory.GetDirectories();
                for (int i = 0; i < directories.Length; i++)
                {
                    String szNextRemoteDir = szRemoteDirectory + "\\" + directories[i].Name;
                    // The remote subfolder must exist before the recursive call puts files into
                    // it.
                    ExchObj.LoadTempDirectory(szNextRemoteDir);
                    if (!ExchObj.GetTempDirectory().Exists)
                    {
                        ExchObj.GetTempDirectory().Create();
                    }
                    // A subfolder that fails to copy fails the whole copy.
                    if (!sendVirtualCopyRepository(ref directories[i], ref szNextRemoteDir, ref ExchObj))
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(1, Logger.Messages.EXCH_EXCEPTION_OCCURRED, "Exception occurred.");
                Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
                return false;
            } return true;
        }
        /// <summary>
        /// Same walk as the overload above, for the secondary backup server object.
        /// </summary>
        private static Boolean sendVirtualCopyRepository(ref DirectoryInfo LocalDirectory, ref String szRemoteDirectory, ref ExchangeSecondaryBackupServerObject ExchObj)
        {
            try
            {
                FileInfo[] files = LocalDirectory.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    try
                    {
                        ExchObj.PutFile(File.ReadAllText(files[i].FullName), szRemoteDirectory + "\\" + files[i].Name);
                    }
                    catch (Exception e)
                    {
                        Log.Write(1, Logger.Messages.EXCH_EXCEPTION_OCCURRED, "Exception occurred.");
                        Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
                        return false;
                    }
                }
                DirectoryInfo[] directories = LocalDirectory.GetDirectories();
                for (int i = 0; i < directories.Length; i++)
                {
                    String szNextRemoteDir = szRemoteDirectory + "\\" + directories[i].Name;
                    ExchObj.LoadTempDirectory(szNextRemoteDir);
                    if (!ExchObj.GetTempDirectory().Exists)
                    {
                        ExchObj.GetTempDirectory().Create();
                    }
                    // A subfolder that fails to copy fails the whole copy.
                    if (!sendVirtualCopyRepository(ref directories[i], ref szNextRemoteDir, ref ExchObj))
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(1, Logger.Messages.EXCH_EXCEPTION_OCCURRED, "Exception occurred.");
                Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
                return false;
            } return true;
        }

        /// <summary>
        /// Same walk for the recovery-server object.
        /// </summary>
        private static Boolean sendRCVirtualCopyRepository(ref DirectoryInfo LocalDirectory, ref String szRemoteDirectory, ref ExchangeRCObject ExchObj)
        {
            try
            {
                FileInfo[] files = LocalDirectory.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    try
                    {
                        ExchObj.PutFile(File.ReadAllText(files[i].FullName), szRemoteDirectory + "\\" + files[i].Name);
                    }
                    catch (Exception e)
                    {
                        Log.Write(1, Logger.Messages.EXCH_EXCEPTION_OCCURRED, "Exception occurred.");
                        Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
                        return false;
                    }
                }
                DirectoryInfo[] directories = LocalDirectory.GetDirectories();
                for (int i = 0; i < directories.Length; i++)
                {
                    String szNextRemoteDir = szRemoteDirectory + "\\" + directories[i].Name;
                    ExchObj.LoadTempDirectory(szNextRemoteDir);
                    if (!ExchObj.GetTempDirectory().Exists)
                    {
                        ExchObj.GetTempDirectory().Create();
                    }
                    if (!sendRCVirtualCopyRepository(ref directories[i], ref szNextRemoteDir, ref ExchObj))
                    {
                        return false;
                    }
                }
            }
            catch(Exception e)
            {
                Log.Write(1, Logger.Messages.EXCH_EXCEPTION_OCCURRED, "Exception occurred.");
                Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the local snapshot metadata folder for one server, storage group and timestamp to
        /// the recovery server under a "ZENTETRA_RC" subfolder of its remote repository. It returns
        /// false when an argument is null, the local folder is missing, or the copy fails.
        /// </summary>
        private static Boolean PutRCVirtualCopyRepository(String szServerName, String szStorageGroup, String szTimestamp, ref ExchangeRCObject ExchObj)
        {
            Boolean bCopied = false;
            try
            {
                // A null value means a periodic scan with nothing saved locally, so nothing is
                // copied.
                if (szServerName == null || szStorageGroup == null || szTimestamp == null)
                {
                    // It's a periodic scan mode remote array create command. No need to try to save anything
                    return false;
                }
                // szRepLoc must end in a backslash. For example, "C:\App\Repository\" + "SRV" +
                // "\" + "SG1" + "\" + "TS" gives "C:\App\Repository\SRV\SG1\TS".
                String szLocalDirectory = RMexch.szRepLoc + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp;
                DirectoryInfo LocalDirectory = new DirectoryInfo(szLocalDirectory);
                if (!LocalDirectory.Exists)
                {
                    WriteToEventLog(System.Diagnostics.EventLogEntryType.Error, Logger.Messages.EXCH_CANNOT_FIND_LOCAL_EXO);
                    Log.Write(1, Logger.Messages.EXCH_CANNOT_FIND_LOCAL_EXO);
                    return false;
                }
                // The remote path keeps the same server\group\timestamp layout under the
                // "ZENTETRA_RC" prefix, so GetRemoteRepLoc must end in a separator.
                ExchObj.LoadDirectory(ExchObj.GetRemoteRepLoc() + "ZENTETRA_RC\\" + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp);
                if (!ExchObj.GetBaseDirectory().Exists)
                {
                    ExchObj.GetBaseDirectory().Create();
                }
                String szBase = ExchObj.GetBaseDirectory().FullName;
                bCopied = sendRCVirtualCopyRepository(ref LocalDirectory, ref szBase, ref ExchObj);
            }
            catch (Exception)
            {
                // Do Nothing
            }
            return bCopied;
        }

        /// <summary>
        /// Same as PutRCVirtualCopyRepository but for the remote object, with no "ZENTETRA_RC"
        /// prefix in the remote path. It returns false for null arguments, a missing local folder or
        /// a failed copy.
        /// </summary>
        private static Boolean PutVirtualCopyRepository(String szServerName, String szStorageGroup, String szTimestamp, ref ExchangeRemoteObject ExchObj)
        {
            Boolean bCopied = false;
            try
            {
                if (szServerName == null || szStorageGroup == null || szTimestamp == null)
                {
                    // It's a periodic scan mode remote array create command. No need to try to save anything
                    return false;
                }
                String szLocalDirectory = RMexch.szRepLoc + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp;

                DirectoryInfo LocalDirectory = new DirectoryInfo(szLocalDirectory);
                if (!LocalDirectory.Exists)
                {
                    WriteToEventLog(System.Diagnostics.EventLogEntryType.Error, Logger.Messages.EXCH_CANNOT_FIND_LOCAL_EXO);
                    Log.Write(1, Logger.Messages.EXCH_CANNOT_FIND_LOCAL_EXO);
                    return false;
                }
                ExchObj.LoadDirectory(ExchObj.GetRemoteRepLoc() + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp);
                if (!ExchObj.GetBaseDirectory().Exists)
                {
                    ExchObj.GetBaseDirectory().Create();
                }
                String szBase = ExchObj.GetBaseDirectory().FullName;
                bCopied = sendVirtualCopyRepository(ref LocalDirectory, ref szBase, ref ExchObj);
            }
            catch (Exception)
            {
                // Do Nothing
            }
            return bCopied;
        }
        /// <summary>
        /// Backup-server variant. The Start and End debug lines bracket the call; End is skipped on
        /// the two early false returns.
        /// </summary>
        private static Boolean PutVirtualCopyRepository(String szServerName, String szStorageGroup, String szTimestamp, ref ExchangeBackupServerObject ExchObj)
        {

            Log.WriteLogOnly(4, "PutVirtualCopyRepository Start");

            Boolean bCopied = false;
            try
            {
                if (szServerName == null || szStorageGroup == null || szTimestamp == null)
                {
                    // It's a periodic scan mode remote array create command. No need to try to save anything
                    return false;
                }
                String szLocalDirectory = RMexch.szRepLoc + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp;

                DirectoryInfo LocalDirectory = new DirectoryInfo(szLocalDirectory);
                if (!LocalDirectory.Exists)
                {
                    WriteToEventLog(System.Diagnostics.EventLogEntryType.Error, Logger.Messages.EXCH_CANNOT_FIND_LOCAL_EXO);
                    Log.Write(1, Logger.Messages.EXCH_CANNOT_FIND_LOCAL_EXO);
                    return false;
                }
                ExchObj.LoadDirectory(ExchObj.GetRemoteRepLoc() + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp);
                if (!ExchObj.GetBaseDirectory().Exists)
                {
                    ExchObj.GetBaseDirectory().Create();
                }
                String szBase = ExchObj.GetBaseDirectory().FullName;
                bCopied = sendVirtualCopyRepository(ref LocalDirectory, ref szBase, ref ExchObj);
            }
            catch (Exception)
            {
                // Do Nothing
            }

            Log.WriteLogOnly(4, "PutVirtualCopyRepository End");
            return bCopied;
        }
        /// <summary>
        /// Secondary backup-server variant with the same return rules as the overloads above.
        /// </summary>
        private static Boolean PutVirtualCopyRepository(String szServerName, String szStorageGroup, String szTimestamp, ref ExchangeSecondaryBackupServerObject ExchObj)
        {

            Log.WriteLogOnly(4, "PutVirtualCopyRepository Start");

            Boolean bCopied = false;
            try
            {
                if (szServerName == null || szStorageGroup == null || szTimestamp == null)
                {
                    // It's a periodic scan mode remote array create command. No need to try to save anything
                    return false;
                }
                String szLocalDirectory = RMexch.szRepLoc + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp;

                DirectoryInfo LocalDirectory = new DirectoryInfo(szLocalDirectory);
                if (!LocalDirectory.Exists)
                {
                    WriteToEventLog(System.Diagnostics.EventLogEntryType.Error, Logger.Messages.EXCH_CANNOT_FIND_LOCAL_EXO);
                    Log.Write(1, Logger.Messages.EXCH_CANNOT_FIND_LOCAL_EXO);
                    return false;
                }
                ExchObj.LoadDirectory(ExchObj.GetRemoteRepLoc() + szServerName + "\\" + szStorageGroup + "\\" + szTimestamp);
                if (!ExchObj.GetBaseDirectory().Exists)
                {
                    ExchObj.GetBaseDirectory().Create();
                }
                String szBase = ExchObj.GetBaseDirectory().FullName;
                bCopied = sendVirtualCopyRepository(ref LocalDirectory, ref szBase, ref ExchObj);
            }
            catch (Exception)
            {
                // Do Nothing
            }

            Log.WriteLogOnly(4, "PutVirtualCopyRepository End");
            return bCopied;
        }

        private static String getRepositoryLocation()
        {
            // If the RepPath value is absent, rep is null and concatenation treats it as empty, so
            // the result is just "Repository\". RepPath must end in a backslash for the two parts
            // to join into a path.
            String rep = (String)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\ZENTETRA\\RM_Exchange", "RepPath", null);
            return (rep + "Repository\\");
        }

        private static String getHWPRVLocation()
        {
            return (String)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\ZENTETRA\\HWPRV", "InstallDir", null);
        }

        /// <summary>
        /// The port comes from the registry as a string. When it is absent, 9933 is used and the
        /// log marks it as the default.
        /// </summary>
        private static String getPortnumber()
        {
            String port = (String)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\ZENTETRA\\RM_Exchange\\Port", "PortNo", null);
            if (port == null)
            {
                port = "9933";
                Log.Write(1, Logger.Messages.EXCH_DEFAULT_PORT_USED, port + " (default)");
            }
            else
            {
                Log.Write(1, Logger.Messages.EXCH_DEFAULT_PORT_USED, port);
            }
            return port;
        }

        //
        // Added 02/01/2010
        //
        public static void CreateCLIProcess(String args, String executable_name)
        {
            if (vcdba != null)
            {
                vcdba.Dispose();    // the previous helper's handles and pipes
            }
            vcdba = new Process();
            vcdba.StartInfo.UseShellExecute = false;
            if (executable_name == null)
            {
                // A null executable name falls back to "vcdba.exe", found through the normal
                // search path.
                vcdba.StartInfo.FileName = "vcdba.exe";
            }
            else
            {
                vcdba.StartInfo.FileName = executable_name;
            }
            vcdba.StartInfo.Arguments = args;
            vcdba.StartInfo.CreateNoWindow = true;
            vcdba.StartInfo.RedirectStandardOutput = true;
            vcdba.StartInfo.RedirectStandardError = true;
            vcdba.Start();
            starttime   = vcdba.StartTime;
            startinfo   = vcdba.StartInfo;
            StreamReader startingText = vcdba.StandardError;
            // The error stream is read to its end in the background and discarded, so the helper
            // never blocks on it while GetResultsCLIProcess reads the output stream to its end.
            startingText.ReadToEndAsync();
        }
        //
        // Added 02/01/2010
        //
        public static String GetResultsCLIProcess()
        {
            // Get the results
            String res = vcdba.StandardOutput.ReadToEnd();
            vcdba.WaitForExit();
            exitcode = vcdba.ExitCode;
            exittime = vcdba.ExitTime;
            processtime = vcdba.TotalProcessorTime;
            return res;
        }
        /// <summary>
        /// Despite the name, this returns an MD5 hash, not encrypted text. Each hash byte is
        /// appended as an unpadded decimal number, so the bytes 0x0A and 0xFF give "10255". The
        /// result's length varies, and different hashes can produce the same string.
        /// </summary>
        private static String AppendMD5Encryption(String szKey)
        {
            
            // Only MD5CryptoServiceProvider can work in Windows Server 2008
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] bHash;
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            bHash = md5.ComputeHash(encoding.GetBytes(szKey));
            String szHash = "";
            for(int i =0; i < bHash.Length; i++)
            {
                szHash += (bHash[i].ToString());
            }
            return szHash;
        }

        //
        // Error checking code.  These static functions are intended to
        // verify that all required cmdline options are provided before any
        // processing is performed on the command.
        //
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// backup command.  Mutually exclusive options should be flagged.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckBackupParameters(String[] args)
        {
            // Because these values are top-level keys, they are required.
            //
            int numArgs = 11;
            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")) || !(hasCommandLineArgNonDashParam(args, "-m")) || !(hasCommandLineArgNonDashParam(args, "-d")) || !(hasCommandLineArgNonDashParam(args, "-p")))
            {
                PrintBackupUsage();
                return false;
            }

            // Handle mutually exclusive paramters
            if ((hasCommandLineArg(args, "-active") && hasCommandLineArg(args, "-passive")) || (hasCommandLineArg(args, "-active") && hasCommandLineArg(args, "-lcr")) || (hasCommandLineArg(args, "-passive") && hasCommandLineArg(args, "-lcr")))
            {
                PrintBackupUsage();
                return false;
            }

            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            // -t is counted only when it has a non-dash value. A bare -t leaves the count short,
            // so the length check rejects it.
            if (hasCommandLineArgNonDashParam(args, "-t"))
            {
                numArgs += 2;
            }
            if (hasCommandLineArg(args, "-remove"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArg(args, "-defer"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArgNonDashParam(args, "-mp"))
            {
                numArgs += 2;
            }
            if (hasCommandLineArg(args, "-passive"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArg(args, "-active"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArg(args, "-lcr"))
            {
                numArgs += 1;
            }
            if (args.Length != numArgs)
            {
                PrintBackupUsage();
                return false;
            }

            String master_server = getCommandLineArg(args, "-m");
            String pol_name = getCommandLineArg(args, "-p");
            String sched_name = getCommandLineArg(args, "-d");

            // The policy and schedule are checked against the server given by -m only after the
            // shape of the command line has passed.
            if (IsNBUPolicyValid(master_server, pol_name, sched_name) == false)
                return false;

            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// backup command.  Mutually exclusive options should be flagged.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckCreateParameters(String[] args)
        {
            // Because -s, -g is required.
            //
            int numArgs = 5;
            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")))
            {
                PrintCreateUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArg(args, "-active") && hasCommandLineArg(args, "-passive") || (hasCommandLineArg(args, "-active") && hasCommandLineArg(args, "-lcr")) || (hasCommandLineArg(args, "-passive") && hasCommandLineArg(args, "-lcr")))
            {
                PrintCreateUsage();
                return false;
            }

            // With -rc, -defer may not be combined with -nc or -truncate. -rc needs a value (2
            // entries), and -defer is counted only here, so -defer without -rc fails the length
            // check.
            if (hasCommandLineArg(args, "-rc"))
            {
                if (hasCommandLineArg(args, "-defer"))
                {
                    if (!hasCommandLineArg(args, "-nc") && !hasCommandLineArg(args, "-truncate"))
                    {
                        // Pass
                    }
                    else
                    {
                        PrintCreateUsage();
                        return false;
                    }
                }
                if (!(hasCommandLineArgNonDashParam(args, "-rc")))
                {
                    PrintCreateUsage();
                    return false;
                }
                numArgs += 2;
                if (hasCommandLineArg(args, "-defer"))
                {
                    numArgs += 1;
                }
            }
            // -truncate is counted only under -nc, so -truncate alone fails the length check.
            if (hasCommandLineArg(args, "-nc"))
            {
                numArgs += 1;
                if (hasCommandLineArg(args, "-truncate"))
                {
                    numArgs += 1;
                }
            }
            if (hasCommandLineArg(args, "-lcr"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArg(args, "-active"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArg(args, "-passive"))
            {
                numArgs += 1;
            }
            // -testhost is counted as a pair without checking that a value follows it.
            if (hasCommandLineArg(args, "-testhost"))
            {
                numArgs += 2;
            }
            if (args.Length != numArgs)
            {
                PrintCreateUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// mount command. 
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckMountParameters(String[] args)
        {
            // Because -s -g -h -t is required.
            //

            Int32 numArgs = 9;

            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")) || 
                (!(hasCommandLineArgNonDashParam(args, "-h")) && !(hasCommandLineArgNonDashParam(args, "-expose")))
                || !(hasCommandLineArgNonDashParam(args, "-t")))
            {
                PrintMountUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArgNonDashParam(args, "-mp"))
            {
                Boolean validMountPointPath = true;

                // Surrounding quotes are trimmed before the check. The path must begin with a
                // drive letter and colon, as in "E:\", and at least 3 characters are needed.
                String sShortPath = getCommandLineArg(args, "-mp");
                String szTrimChars = "\"";
                sShortPath = sShortPath.Trim(szTrimChars.ToCharArray());

                if (sShortPath.Length < 3) // min path length is "x:\"
                {
                    validMountPointPath = false;
                }
                else if ((sShortPath[1]) != ':')
                {
                    validMountPointPath = false;
                }

                // Parameters entered are not valid. Print disk restore usage information
                if (!validMountPointPath)
                {
                    PrintMountUsage();
                    return false;
                }

                numArgs += 2;
            }

            if (args.Length != numArgs)
            {
                PrintMountUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Validate command. 
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckValidateParameters(String[] args)
        {
            // Because -s -g -t is required.
            //

            Int32 numArgs = 7;

            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")) || !(hasCommandLineArgNonDashParam(args, "-t")))
            {
                PrintValidateUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (args.Length != numArgs)
            {
                PrintValidateUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// rcstatus command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckRCStatusParameters(String[] args)
        {
            // 5 = the command word + the -s and -g pairs. -query takes precedence, so with both
            // -query and -update only one is counted, and the length check then rejects the
            // command.
            Int32 numArgs = 5;

            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")))
            {
                PrintRCStatusUsage();
                return false;
            }
            //
            // Values which must come in a bunch:
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArg(args, "-query"))
            {
                numArgs += 1;
            }
            else if (hasCommandLineArg(args, "-update"))
            {
                numArgs += 1;
                if (hasCommandLineArgNonDashParam(args, "-status"))
                {
                    // -status, -t and -ts count only as a complete set of three pairs (6 entries).
                    // A partial set fails the length check.
                    if (hasCommandLineArgNonDashParam(args, "-t") && hasCommandLineArgNonDashParam(args, "-ts"))
                    {
                        numArgs += 6;
                    }
                }
                // -defer is counted only with -update.
                if (hasCommandLineArg(args, "-defer"))
                {
                    numArgs += 1;
                }
            }

            if (args.Length != numArgs)
            {
                PrintRCStatusUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// unmount command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckUnmountParameters(String[] args)
        {
            // Because -s -g -t is required.

            int numArgs = 7;

            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")) || !(hasCommandLineArgNonDashParam(args, "-t")))
            {
                PrintUnmountUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-h"))
            {
                numArgs += 2;
            }

            // Added name change support for stand-alone unmount when using test host.
            // It only required for test host enter since the name will be selected 
            // automatically when using it in policy mode.

            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (args.Length != numArgs)
            {
                PrintUnmountUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// media-based restore
        /// Mutually exclusive options (conditionally required) should be flagged.
        /// Exit if unspecified, nonexistant, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckMediaRestoreParameters(String[] args)
        {
            // Because -s -g -m -t -p is required.
            //
            int numArgs = 11;

            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")) || !(hasCommandLineArgNonDashParam(args, "-m")) || !(hasCommandLineArgNonDashParam(args, "-t")) || !(hasCommandLineArgNonDashParam(args, "-p")))
            {
                PrintRestoreUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArgNonDashParam(args, "-a"))
            {
                numArgs += 2;
            }
            if (hasCommandLineArgNonDashParam(args, "-src"))
            {
                numArgs += 2;
            }

            //
            // Verify whether the NBU master server points to a valid IP or Hostname
            //
            String master_server = getCommandLineArg(args, "-m");

            // The -m host must answer a ping before the policy lookup. This network check runs
            // before the length check, so a malformed command that names an unreachable host
            // reports the connection error instead of the usage text.
            if (isPingable(master_server) == false) 
            {
                Log.Write(1, Logger.Messages.EXCH_CANT_CONNECT_NBU_SERVER);
                return false;
            }

            //
            // Verify if policy-client pair exist on the NBU Master server
            //
            String pol_name = getCommandLineArg(args, "-p");
            // A null schedule asks only whether the policy and client pair exists.
            if (IsNBUPolicyValid(master_server, pol_name, null) == false)
                return false;

            if (args.Length != numArgs)
            {
                PrintRestoreUsage();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Directrestore command. 
        /// Mutually exclusive options (conditionally required) should be flagged.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckDirectRestoreParameters(String[] args)
        {
            // Because -s -g is required.
            //
            int numArgs = 8;

            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")) || !(hasCommandLineArgNonDashParam(args, "-t")) ||
                (hasCommandLineArg(args, "-filecopy") && hasCommandLineArg(args, "-promote")) ||
                (!(hasCommandLineArg(args, "-filecopy")) && !(hasCommandLineArg(args, "-promote"))))
            {
                PrintDirectRestoreUsage();
                return false;
            }
            else
            {
                //
                // All the other values are optional.
                //
                if (hasCommandLineArg(args, "-skiprevert"))
                {
                    numArgs += 1;
                }
            }
            if (args.Length != numArgs)
            {
                PrintDirectRestoreUsage();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Create policy command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckPolicyParameters(String[] args)
        {
            // Because -s, -g is required.
            //
            int numArgs = 5;
            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")))
            {
                PrintPolicyUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArgNonDashParam(args, "-i"))
            {
                numArgs += 2;
                // The -i value must parse as a decimal number. Its size is not checked here; the
                // message only quotes max_policy_vc_cnt.
                String countArg = getCommandLineArg(args, "-i");
                try {
                    decimal newCount = System.Convert.ToDecimal(countArg);
                } catch (Exception) {
                    Log.Write(1, Logger.Messages.EXCH_MAX_POLICY_VC_CNT, max_policy_vc_cnt.ToString());
                    return false;
                }
                // -r is counted only alongside -i, so -r alone fails the length check.
                if (hasCommandLineArg(args, "-r"))
                {
                    numArgs += 1;
                }
            }
            if (args.Length != numArgs)
            {
                PrintPolicyUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Portconfig command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckPortconfigParameters(String[] args)
        {
            // Because -h is required.
            //
            int numArgs = 3;
            if (!hasCommandLineArgNonDashParam(args, "-h"))
            {
                PrintPortconfigUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArgNonDashParam(args, "-p"))
            {
                numArgs += 2;
            }
            if (args.Length != numArgs)
            {
                PrintPortconfigUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Create timeout command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckCreateTimeoutconfigParameters(String[] args)
        {
            // Because -h is required.
            //
            int numArgs = 3;
            if (!hasCommandLineArgNonDashParam(args, "-h"))
            {
                PrintCreateTimeoutconfigUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArgNonDashParam(args, "-p"))
            {
                numArgs += 2;
            }
            if (args.Length != numArgs)
            {
                PrintCreateTimeoutconfigUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Repository command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckRepositoryParameters(String[] args)
        {
            // No parameters are required.
            //
            int numArgs = 1;
            //
            // All the other values are optional.
            //
            if (hasCommandLineArgNonDashParam(args, "-a"))
            {
                numArgs += 2;
            }
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (args.Length != numArgs)
            {
                PrintRepositoryUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Listbackup command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static int CheckListbackupParameters(String[] args)
        {
            int numArgs = 1; // no parameter is required.
            String exch_svr = "";
            //
            // All the other values are optional.
            //
            // Check for the presence of optional argument: '-g' , if found fail.
            if (hasCommandLineArgNonDashParam(args, "-g"))
            {
                return 1;
            }

            if (hasCommandLineArgNonDashParam(args, "-s"))
            {
                // check if there is a valid value for key: '-s'.
                exch_svr = getCommandLineArg(args, "-s");
                if (hasCommandLineArgNonDashParam(args, "-bs")) // optional
                {
                    numArgs += 1;
                }
                // check if REPOSITORY file exists
                try
                {
                    // The file looked for is <repository>\<server>\EXCHBackupRepository.xml, built
                    // from the registry location.
                    String path = getRepositoryLocation() + exch_svr + "\\EXCHBackupRepository.xml";
                    Log.WriteLogOnly(2, "Looking for the repository here: " + path);
                    if (!File.Exists(path))
                    {
                        throw new ArgumentException();
                    }
                }
                catch (Exception)
                {
                    return 2; // returns an error, if REPOSITORY does not exist
                }
            }
            else
            {
                return 1;
            }

            return 0;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Deletebackup command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckDeletebackupParameters(String[] args)
        {
            // Because -s -g -t is required.
            //
            Int32 numArgs = 7;
            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")) || !(hasCommandLineArgNonDashParam(args, "-t")))
            {
                PrintDeleteUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (args.Length != numArgs)
            {
                PrintDeleteUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Analyze command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckAnalyzeParameters(String[] args)
        {
            // Because -s -g is required.
            //
            int numArgs = 5;
            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")))
            {
                PrintAnalyzeUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (args.Length != numArgs)
            {
                PrintAnalyzeUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Reset command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckResetParameters(String[] args)
        {
            // Because -s -g -opt and [-status -t] or -lock is required.
            //
            int numArgs = 7;
            if (!(hasCommandLineArgNonDashParam(args, "-s")) || !(hasCommandLineArgNonDashParam(args, "-g")) || !(hasCommandLineArgNonDashParam(args, "-opt")))
            {
                PrintResetUsage();
                return false;
            }
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            String opt = getCommandLineArg(args, "-opt");
            if (string.Compare(opt, "status", /*ignoreCase*/ true) == 0)
            {
                if (!hasCommandLineArgNonDashParam(args, "-t"))
                {
                    PrintResetUsage();
                    return false;
                }
                numArgs += 2;
            }
            else if (string.Compare(opt, "lock", /*ignoreCase*/ true) == 0)
            {
                // Pass. Option is lock
            }
            else
            {
                PrintResetUsage();
                return false;
            }

            // Check if the number of the arguments are the same as the ones that we are expecting
            // Cannot use both -status and -lock in the same command
            if (args.Length != numArgs)
            {
                PrintResetUsage();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Check whether all the needed arguments are available for
        /// Report command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckReportParameters(String[] args)
        {
            // Because -h -output is required.
            //
            Int32 numArgs = 5;
            if (!(hasCommandLineArgNonDashParam(args, "-h")) || !(hasCommandLineArgNonDashParam(args, "-output")))
            {
                PrintReportUsage();
                return false;
            }
            //
            // All the other values are optional.
            //
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (args.Length != numArgs)
            {
                PrintReportUsage();
                return false;
            }

            String szOutputPath = getCommandLineArg(args, "-output");

            //Scan to see if destination file path is fully qualified. 
            //Drive must be included.

            Boolean invalidChar = false;

            // The output path must be fully qualified with a drive, such as "D:\r.txt", or, where
            // there are no drives (Mono), rooted, such as "/r". Quotes are not trimmed here, unlike
            // the -mp check in the mount command.
            if (szOutputPath.Length < 3) // min path length is "x:\"
            {
                invalidChar = true;
            }
            else if ((szOutputPath[1]) != ':' && !Path.IsPathRooted(szOutputPath))
            {
                invalidChar = true;
            }

            if (invalidChar)
            {
                Log.Write(1, Logger.Messages.EXCH_INVALID_PATH_FORMAT);
                PrintReportUsage();
                return false;
            }
          

            return true;
        }

        /// <summary>
        /// Check whether all the needed arguments are available for
        /// ExchangeVersion command.
        /// </summary>
        private static Boolean CheckExchangeVersionParameters(String[] args)
        {
            // 3 = the command word + the -s pair.
            int numArgs = 3;
            if (!(hasCommandLineArgNonDashParam(args, "-s")))
            {
                PrintExchangeVersionUsage();
                return false;
            }
 
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (args.Length != numArgs)
            {
                PrintExchangeVersionUsage();
                return false;
            }
     
            return true;
        }

        /// <summary>
        /// Check whether all the needed arguments are available for
        /// config command.
        /// Exit if unspecified, nonexistent, or incorrectly cased options
        /// or arguments are included on the command line.
        /// </summary>
        /// <param name="args">Passed cmdline args</param>
        /// <returns>Whether the command line is valid</returns>
        private static Boolean CheckConfigParameters(String[] args)
        {
            // Because -h -bktmout or -rcintvl is required.
            //
            int numArgs = 3;
            if (!hasCommandLineArgNonDashParam(args, "-h"))
            {
                PrintConfigUsage();
                return false;
            }
            if (hasCommandLineArg(args, "-nonotify"))
            {
                numArgs += 1;
            }
            if (hasCommandLineArg(args, "-bktmout"))
            {
                if (hasCommandLineArgNonDashParam(args, "-min"))
                {
                    numArgs += 3;
                    String ktmout = getCommandLineArg(args, "-min");
                    try
                    {
                        // The backup timeout in minutes must be a whole number from 5 to 15. Text
                        // that does not parse, or an overflowing value, goes to the not-an-integer
                        // message.
                        int k = int.Parse(ktmout);
                        if (k < 5)
                        {
                            Log.Write(1, Logger.Messages.EXCH_BKT_BELOW_MIN);
                            PrintConfigUsage();
                            return false;
                        }
                        if (k > 15)
                        {
                            Log.Write(1, Logger.Messages.EXCH_BKT_ABOVE_MAX);
                            PrintConfigUsage();
                            return false;
                        }
                    }
                    catch
                    {
                        Log.Write(1, Logger.Messages.EXCH_NOT_INT_NUM);
                        PrintConfigUsage();
                        return false;
                    }
                }
                else
                {
                    numArgs += 1;
                }
            }
            else if (hasCommandLineArg(args, "-rcintvl"))
            {
                if (hasCommandLineArgNonDashParam(args, "-min"))
                {
                    numArgs += 3;
                    String ktmout = getCommandLineArg(args, "-min");
                    try
                    {
                        // The interval must be a whole number from 3 to 15. The above-maximum case
                        // returns without printing usage.
                        int k = int.Parse(ktmout);
                        if (k < 3)
                        {
                            Log.Write(1, Logger.Messages.EXCH_INTERVAL_BELOW_MIN);
                            PrintConfigUsage();
                            return false;
                        }
                        if (k > 15)
                        {
                            Log.Write(1, Logger.Messages.EXCH_INTERVAL_ABOVE_MAX);
                            return false;
                        }
                    }
                    catch
                    {
                        Log.Write(1, Logger.Messages.EXCH_INTERVAL_NOT_INT_NUM);
                        PrintConfigUsage();
                        return false;
                    }
                }
                else
                {
                    numArgs += 1;
                }
            }
            else
            {
                PrintConfigUsage();
                return false;
            }

            // Check if the number of the arguments are the same as the ones that we are expecting
            if (args.Length != numArgs)
            {
                PrintConfigUsage();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method 'searchContainer': given the string for variable 'p' (parameter), and (filter) fltr; the method
        /// queries LDAP (Active Directory Services) for 'p'.
        /// </summary>
        /// <param name="p">String against LDAP is queried</param>
        /// <param name="fltr">Filter parameter for LDAP</param>
        /// <returns>SearchResultCollection value containing result, or null if the search fails.</returns>
        public static SearchResultCollection searchContainer(String p, String fltr)
        {
            try
            {
                DirectoryEntry ldapConnection = new DirectoryEntry("LDAP://" + p);
                DirectorySearcher searcher = new DirectorySearcher(ldapConnection);
                searcher.Filter = fltr;
                searcher.SearchScope = SearchScope.Subtree;
                searcher.PropertiesToLoad.Add("cn");
                searcher.PropertiesToLoad.Add("distinguishedName");
                searcher.PropertiesToLoad.Add("homeMDBBL");
                return searcher.FindAll();
            }
            catch (Exception)
            {
                // swallow the ex in case of null search only for active passive:
                // search for passive uses application protocol to find the value
                // if it fails continue with default behavior
            }
            return null;
        }
    }
}
