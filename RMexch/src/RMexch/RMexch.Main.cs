/*
 * Runs the command-line client. It checks that the caller is an administrator or power user, reads
 * the server (-s), storage group (-g) and timestamp (-t) options, and opens a log named after the
 * server when it can. It also checks the repository and hardware-provider locations before it
 * looks at the command word in args[0]. Some commands, such as peer, portconfig, xml, mutex,
 * exchver, config and nbucleanup, finish in their own branch and return early. The rest pick a
 * target host in szCreateServerName, check that it answers a ping, and reach it through .NET
 * Remoting TCP proxies whose URLs are built from szPortnumber; the command line is rebuilt into
 * argumentString and verifyString for those proxies. State shared with the rest of the partial
 * class includes the static Log, eAppLog, szRepLoc and szHWPRVLoc, and the connected
 * ExchangeRemoteObject is released with UnLock on the normal exit and on many early exits.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Security.Principal;
using System.IO;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using Microsoft.Win32;
using VcdbaUtils;
using System.DirectoryServices;
using vcdbaPSlib;
using MsginclMessages;

namespace RMexch
{
    partial class RMexch
    {

        /// <summary>
        /// Returns the exit code: 0 on success, 1 when the role check fails and on some mount,
        /// unmount and restore failures, and -1 for most other failures. Promote restore can return
        /// -2 for an unknown timestamp or -3 for other lookup errors, and mount/unmount returns -3
        /// when the secondary backup server can't be reached. Negative values from
        /// DetermineBackupServer and CreateSnapshot, and the remote process exit code, are passed
        /// through unchanged.
        /// </summary>
        static int Main(string[] args)
        {
            // Sets the process-wide remoting custom-errors mode to Off, the mode under which
            // remoting exception details are not filtered.
            System.Runtime.Remoting.RemotingConfiguration.CustomErrorsMode = System.Runtime.Remoting.CustomErrorsModes.Off;
            // bRCValid and strRcServerName are set only by create -rc and switch on the
            // remote-copy steps. strCreateOnServer is filled later by IsRcReadyToSync, and
            // bUnnamedLog chooses the log file name below.
            bool bRCValid = false, bUnnamedLog = false;
            string strCreateOnServer = "", strRcServerName = "";
            AppDomain myAppDomain = Thread.GetDomain();
            System.Collections.ArrayList arrServerReg = new System.Collections.ArrayList();
            // bRCStatus and bReport are set by the rcstatus and report commands and select their
            // own branches after the ping check. bSignalGUI starts true, only -nonotify clears it,
            // and it is passed to every Win32.NotifyRMGUI call.
            bool bRCStatus = false;
            bool bReport = false;
            bool bSignalGUI = true;
            string szServerName = null;
            string szStorageGroup = null;

            // eAppLog is left null when the event source isn't registered; otherwise an EventLog
            // bound to EXCH_MSG_SRC is created.
            if ( EventLog.SourceExists( EXCH_MSG_SRC ) == false )
                eAppLog = null;
            else
            {
                eAppLog = new EventLog();
                eAppLog.Source = EXCH_MSG_SRC;
            }
            // The policy must be set before Thread.CurrentPrincipal is first read, so that the
            // cast below yields a WindowsPrincipal for the process's Windows identity rather than
            // the default generic principal.
            myAppDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

            WindowsPrincipal MyPrincipal = (WindowsPrincipal)Thread.CurrentPrincipal;

            // Either role is enough. The log doesn't exist yet, so this failure goes only to the
            // event log and the console, with exit code 1.
            if (!MyPrincipal.IsInRole (WindowsBuiltInRole.Administrator) &&
                !MyPrincipal.IsInRole (WindowsBuiltInRole.PowerUser))
            {
                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_ACCESS_CREDENTIAL);
                Console.WriteLine("Administrator or Power user access is needed to run this application.");
                return 1;
            }

            // -s and -g are taken only when the helper accepts them as flags with a value.
            // Otherwise szServerName or szStorageGroup stays null, and that later decides the log
            // name and the fallbacks to the local machine name.
            if( hasCommandLineArgNonDashParam( args, "-s") == true )
            {
                szServerName = getCommandLineArg( args, "-s");
            }
            if( hasCommandLineArgNonDashParam( args, "-g") == true )
            {
                szStorageGroup = getCommandLineArg( args, "-g");
            }
            VcdbaUtilsWrapper vcdbaUtils = new VcdbaUtilsWrapper();
            // With both names given, listbackup only prints its usage text here and carries on.
            // The storage group is checked against the server for every command except rcstatus
            // and nbucleanup, and a failed check exits with 1.
            if ((szServerName != null) && (szStorageGroup != null))
            {
                if (hasCommandLineArg(args, "listbackup") == true)
                    PrintListBackupUsage();
                if ((hasCommandLineArg(args, "rcstatus") == false) &&
                    (hasCommandLineArg(args, "nbucleanup") == false))
                {
                    if (CheckExchangeStorageGroupName(szServerName, szStorageGroup) == false)
                        return 1;
                }
            }
            else
            {
                // Without both -s and -g, these commands mark bUnnamedLog. That sends the log to the
                // unnamed log file instead of one named after the server.
                if ((hasCommandLineArg(args, "analyze") == true) ||
                    (hasCommandLineArg(args, "display") == true) ||
                    (hasCommandLineArg(args, "rollback") == true) ||
                    (hasCommandLineArg(args, "unmount") == true) ||
                    (hasCommandLineArg(args, "mount") == true) ||
                    (hasCommandLineArg(args, "restore") == true) ||
                    (hasCommandLineArg(args, "backup") == true) ||
                    (hasCommandLineArg(args, "remove") == true) ||
                    (hasCommandLineArg(args, "deletebackup") == true) ||
                    (hasCommandLineArg(args, "policy") == true) ||
                    (hasCommandLineArg(args, "create") == true) ||
                    (hasCommandLineArg(args, "validate") == true) ||
                    (hasCommandLineArg(args, "reset") == true) ||
                    (hasCommandLineArg(args, "rcstatus") == true))
                    bUnnamedLog = true;

                // list backup has to be handled differently from above
                if (hasCommandLineArg(args, "listbackup") == true)
                {
                    // A nonzero result from the listbackup check also sends the log to the unnamed
                    // file. The same check runs again in the listbackup branch, where the value 2
                    // gets its own message.
                    if (CheckListbackupParameters(args) != 0)
                        bUnnamedLog = true;
                }
            }

            // The log file is named after the server only when -s was given and bUnnamedLog was not
            // set. The log size limit is 10485760 bytes, which is 10 MiB.
            if( ( szServerName != null ) && ( bUnnamedLog == false ) )
                Log = new vcdbaPSlib.Logger( "RMExch", szServerName, true, 10485760 );
            else
                Log = new vcdbaPSlib.Logger( "RMExch", null, true, 10485760 );


            // A failed Init is reported only on the console. The run continues, and all later Log
            // calls are still made.
            if( Log.Init() == false ) 
            {
                Console.WriteLine("Could not initialize log... logging disabled.");
            }

            // The client identifies itself as process 0. The remote objects created below are
            // given 1 (ExchangeRemoteObject), 2 (ExchangeBackupServerObject) and 3
            // (ExchangeRCObject).
            Log.setProcessID(0);
            string szVersion = GetVersionString();
            string szBuild = GetBuildNumber();
            // The build is appended only when both parts are known; version 3.1 and build 42 give
            // 3.1.42. A null version logs the unknown-version message even when a build exists.
            if (szBuild != null && szVersion != null)
            {
                szVersion = szVersion + "." + szBuild;
            }
            if (szVersion != null)
                Log.Write(1, MessageIds.RME_I_RM_VERSION, new string[] { szVersion });
            else
                Log.Write(1, MessageIds.RME_I_RM_UNKNWON_VERSION);

            //
            // Log command client invoked
            //
            string szLogCmdOut = "";
            string quote = "\"";
            // Each argument is added with a leading space and with double quotes trimmed from its
            // ends, so the arguments backup, -s and "srv" are logged as " backup -s srv".
            for( int i=0; i < args.Length; i++)
            {
                szLogCmdOut += " " + args[i].Trim(quote.ToCharArray());
            }

            Log.Write(1, MessageIds.RME_I_RM_COMMAND, new string[] { szLogCmdOut } );

            //
            // Check if repository is accessible
            //
            if ((szRepLoc = getRepositoryLocation()) == null)
            {
                WriteToEventLog(EventLogEntryType.Error, MessageIds.RME_E_REPOSITORY_NOT_FOUND_IN_REG);
                Log.Write(1, MessageIds.RME_E_REP_LOCATION_NOTFOUND);
                return -1;
            }

            //
            // Check if product file is accessible
            //
            if ((szHWPRVLoc = getHWPRVLocation()) == null)
            {
                WriteToEventLog(EventLogEntryType.Error, MessageIds.RME_E_HW_PROVIDER_NOTFOUND);
                Log.Write(1, MessageIds.RME_E_HW_PROVIDER_NOTFOUND);
                return -1;
            }

            bool bLocal = false;

            string pszTimestamp;
            pszTimestamp = getCommandLineArg(args, "-t");

            // -t is optional. When present it must be exactly 12 characters and parse as a 64-bit
            // integer: 123456789012 passes, 12345678901a fails in Convert.ToInt64, and 1234 fails
            // the length test. The parsed number is discarded, so pszTimestamp stays a string.
            if (pszTimestamp != null)
            {
                if (pszTimestamp.Length != 12)
                {
                    WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_TIMESTAMP_LENGTH);
                    Log.Write(1, MessageIds.VCDBA_E_CSHARP_TIMESTAMP_LENGTH);
                    return -1;
                }

                try
                {
                    Convert.ToInt64(pszTimestamp);
                }
                catch (Exception excep)
                {
                    Log.Write(1, MessageIds.VCDBA_E_CSHARP_TIMESTAMP_LENGTH);
                    Log.WriteLogOnly(1, excep.ToString());
                    return -1;
                }
            }

            //
            // Determine if we are backing up to NBU
            
            bool bNbuBackup = false;
            // -nc takes precedence: with both -nc and -keeplog, only bNbuBackup is set. bNbuBackup
            // goes to PrepareForCreate and CreateSnapshot, and bNetBackup goes only to
            // PrepareForCreate.
            bool bNetBackup = false;
            if (hasCommandLineArg(args, "-nc"))
            {
                bNbuBackup = true;
            }
            else if (hasCommandLineArg(args, "-keeplog"))
            {
                bNetBackup = true;
            }
            
            bool bTruncateLogs = false;
            
            // only allow log truncation if backup option is -nc
            if (hasCommandLineArg(args, "-truncate"))
            {
                // -truncate is refused unless -nc was also given, so -keeplog alone doesn't allow
                // it. An accepted flag reaches PrepareForCreate as bTruncateLogs.
                if (bNbuBackup == false)
                {
                    Log.Write(1, MessageIds.RME_E_INVALID_TRUNCATE_OPTION);
                    return -1;
                }
                else
                    bTruncateLogs = true;
            }

            bool bDebug = false;

            // bDebug is only forwarded to CreateSnapshot.
            if( hasCommandLineArg( args, "-debug" ) == true )
            {
                bDebug = true;
            }
            
            string szCreateServerName = null;

            // The command word is the first argument in lowercase, so BACKUP and backup select the
            // same branch. With no arguments cmdString stays null, no branch matches, and the
            // usage text is printed.
            string cmdString = null;
            if (args.Length > 0)
                cmdString = args[0].ToLower();

            // peer is handed to ConfigPeer before the argument strings are built, so none of the
            // command handling below applies to it.
            if (String.Equals(cmdString, "peer"))
                return ConfigPeer(args);

            // Both strings start with the result of AppendMD5Encryption on a fixed string,
            // followed by a space. verifyString also carries the word verify in place of the
            // command. argumentString goes to CreateCLIProcess, and verifyString goes to
            // CreateSnapshot.
            string argumentString = AppendMD5Encryption( "ExampleVendorKey" ) + @" ";
            string verifyString = argumentString + @"verify ";
            bool doQuote = false;

            // Rebuilds the command line. For the arguments create -s srv -g "sg 1" -rc tgt, the
            // loop gives argumentString K create -s "srv" -g "sg 1" -rc and verifyString K verify
            // -s "srv" -g "sg 1", where K is the prefix above. A value after a flag is quoted, the
            // command word stays out of verifyString, -rc drops out of verifyString, and its value
            // drops out of both.
            for (int j = 0; j < args.GetLength(0); j++)
            {
                if (String.Equals("-h", args[j]))
                {
                    // -h and its value are left out of both strings. The target host is read
                    // separately into szCreateServerName.
                    j++; // Ignore the argument to -h
                }
                else
                if( String.Equals( "-nonotify", args[ j ] ) )
                {
                    // -nonotify is left out, and the argument that follows it is skipped along
                    // with it.
                    bSignalGUI = false;
                    j++;
                }
                else if (  String.Equals("-ts", args[j]) && (cmdString.CompareTo("rcstatus") == 0))
                {
                    j++; // Ignore the argument to -ts
                }
                else
                {
                    //
                    // At the start of parameters that have an argument, don't quote
                    // Quoting them is done in the next rule.                        
                    // 
                    if (args[j].StartsWith("-"))
                    {
                        doQuote = false;
                    } 

                    //
                    // Quote parameter if super set so it stays intact upon return
                    //
                    if (doQuote == true)
                    {
                        argumentString += "\"";
                    }
                    argumentString += (args[j]);
                    if (doQuote == true)
                    {
                        argumentString += "\"";
                    }
                    argumentString += (" ");

                    // verifyString skips index 0, the command word, because its prefix already
                    // carries verify in that place.
                    if (j > 0)
                    {
                        if (String.Equals("-rc", args[j]) == true)
                        {
                            doQuote = false;
                            // The value after -rc is skipped for both strings. It is used only as
                            // strRcServerName for the remote-copy connection.
                            j++; // Ignore the argument to -rc
                            continue;
                        }

                        //
                        // Quote parameter if super set so it stays intact upon return
                        //
 
                        if (doQuote == true)
                        {
                            verifyString += "\"";
                        }

                        verifyString += (args[j]);
                        if (doQuote == true)
                        {
                            verifyString += "\"";
                        }
                        verifyString += (" ");

                    }
                    //
                    // Setup for quote next parameter if super set
                    //
                    doQuote = false;
                    // doQuote is set for the next token only when this one is a flag, so each flag
                    // value is quoted once and a bare word after it is not.
                    if (args[j].StartsWith("-"))
                    {
                        doQuote = true;
                    }
                }
            }

            string szPortnumber = getPortnumber();

            // portconfig takes the host from -h and an optional -p. A given port must parse and
            // lie in 1024..65535 inclusive: 8080 passes, 80 fails the range test, and abc fails
            // int.Parse.
            if (String.Equals(cmdString, "portconfig"))
            {
                if (CheckPortconfigParameters(args) == false)
                    return -1;
                else
                {
                    szServerName = getCommandLineArg(args, "-h");
                    string pszPortAsString = getCommandLineArg(args, "-p");
                    int nPort;
                    // When -p is missing, nPort is -1 and is passed through to PortConfiguration
                    // as it is.
                    if (pszPortAsString == null)
                    {
                        nPort = -1;
                    }
                    else
                    {
                        try
                        {
                            nPort = int.Parse(pszPortAsString);
                            if ((nPort < 1024) || (nPort > 65535))
                            {
                                Log.Write(1, MessageIds.RME_E_INVALID_PORT_RANGE);
                                return -1;
                            }
                        }
                        catch (Exception)
                        {
                            Log.Write(1, MessageIds.RME_E_INVALID_PORT);
                            return -1;
                        }
                    }
                    return PortConfiguration(szServerName, nPort);
                }
            }
            else if (String.Equals(cmdString, "createtimeoutconfig"))
            {
                // createtimeoutconfig uses the same -h and -p options. A given -p must be an
                // integer from 0 to 1440 inclusive, so 0 and 1440 pass while 1441 or -1 fail. An
                // omitted -p sends -1.
                if (CheckCreateTimeoutconfigParameters(args) == false)
                    return -1;
                else
                {
                    szServerName = getCommandLineArg(args, "-h");
                    string pszTimeoutAsString = getCommandLineArg(args, "-p");
                    int nTimeout;
                    if (pszTimeoutAsString == null)
                    {
                        // When -p is missing, nTimeout is -1 and is passed through to
                        // CreateTimeoutConfig as it is.
                        nTimeout = -1;
                    }
                    else
                    {
                        try
                        {
                            nTimeout = int.Parse(pszTimeoutAsString);
                            if ((nTimeout < 0) || (nTimeout > 1440))
                            {
                                Log.Write(1, MessageIds.RME_E_INVALID_PORT_RANGE);
                                return -1;
                            }
                        }
                        catch (Exception)
                        {
                            Log.Write(1, MessageIds.RME_E_INVALID_PORT);
                            return -1;
                        }
                    }
                    return CreateTimeoutConfig(szServerName, nTimeout);
                }
            }

            else if (String.Equals(cmdString, "backup"))
            {
                // backup without -t first creates a new virtual copy (bLocal true) on a host taken
                // from the cluster node, then -s, then this machine. With -t, bLocal stays false
                // and szCreateServerName stays null until it becomes this machine below. The
                // backup then starts from the existing copy named by the timestamp.
                if (CheckBackupParameters(args) == false)
                    return -1;
                Log.Write(1, MessageIds.RME_S_BACKUP_CHECK_COMPLETE);
                if (pszTimestamp == null)
                {
                    bool bPassiveServer = false;

                    if (hasCommandLineArg(args, "-passive") == true)
                        bPassiveServer = true;
                    szCreateServerName = GetClusterNode(szServerName, szStorageGroup, bPassiveServer);
                    // A null cluster node aborts the run only with -passive; otherwise the
                    // fallbacks below take over.
                    if ((bPassiveServer == true) && (szCreateServerName == null))
                        return -1;
                    if (szCreateServerName == null)
                    {
                        szCreateServerName = szServerName;
                    }
                    if (szCreateServerName == null)
                    {
                        szCreateServerName = System.Environment.MachineName;
                    }
                    bLocal = true;
                }
            }
            else if (String.Equals(cmdString, "create"))
            {
                // create -both hands the whole job to a batch file and returns. It can't be
                // combined with the flags listed here; any of them prints the create usage
                // instead.
                if (hasCommandLineArg(args, "-both"))
                {
                    if( (hasCommandLineArg(args, "-active") == true) ||
                        (hasCommandLineArg(args, "-passive") == true) ||
                        (hasCommandLineArg(args, "-lcr") == true) ||
                        (hasCommandLineArg(args, "-nc") == true) ||
                        (hasCommandLineArg(args, "-truncate") == true) ||
                        (hasCommandLineArg(args, "-rc") == true) ||
                        (hasCommandLineArg(args, "-defer") == true))
                    {
                        PrintCreateUsage();
                        return -1;
                    }
                    // pass on all arguments except the command and the -both flag
                    string cmdArgs = "";
                    // cmdArgs keeps the argument order and drops only tokens equal to -both or
                    // create, with each kept token followed by a space: create -s srv -g sg -both
                    // gives "-s srv -g sg ".
                    int nNumArgs = args.GetLength(0);
                    for (int i = 0; i < nNumArgs; i++)
                    {
                        if ((!String.Equals(args[i], "-both")) && (!String.Equals(args[i], "create")))
                            cmdArgs += args[i] + " ";
                    }
                    Log.Write( 1, MessageIds.RME_I_CALL_CREATE_SITE_SNAP, new string[]{cmdArgs} );
                    try
                    {
                        Process p = new Process();
                        if (p == null)
                        {
                            Log.Write( 1, MessageIds.RME_E_INVOKE_CREATE_SITE_SNAP);
                            return -1;
                        }

                        p.StartInfo.FileName = @"RMExchCreateSiteSnaps.bat";
                        p.StartInfo.Arguments = cmdArgs;
                        // Output redirection requires UseShellExecute to be false. The batch file
                        // is then resolved against the working directory and the search path. Its
                        // standard error is left on this console, as nothing here reads it.
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.RedirectStandardError = false;
                        p.StartInfo.RedirectStandardOutput = true;

                        if (!p.Start())
                        {
                            Log.Write( 1, MessageIds.RME_E_START_CREATE_SITE_SNAP);
                            return -1;
                        }

                        // Standard output is read to its end before WaitForExit, because waiting
                        // first could block both processes once the pipe buffer fills. The child's
                        // output is echoed to this console.
                        Console.Write(p.StandardOutput.ReadToEnd());

                        p.WaitForExit();
                        // Only exit code 0 counts as success. Any other code, or an exception
                        // while starting or reading, returns -1.
                        if (p.ExitCode != 0)
                        {
                            Log.Write(1, MessageIds.RME_E_COMPLETE_CREATE_SITE_SNAP);
                            return -1;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Write(1, MessageIds.RME_E_COMPLETE_CREATE_SITE_SNAP);
                        Log.WriteLogOnly(1, e.ToString());
                        Log.WriteLogOnly(1, e.Data.ToString());
                        return -1;
                    }
                    return 0;
                }
                //
                // if -both is not specified we proceed the rest of the create checks
                //
                if (CheckCreateParameters(args) == false)
                    return -1;
                // -rc names the remote-copy target. bRCValid makes the connected phase check sync
                // readiness, open an ExchangeRCObject on that host, and pass the remote-copy flag
                // to PolicyCheck and CreateSnapshot.
                if( hasCommandLineArg( args, "-rc") == true)
                {
                    strRcServerName = getCommandLineArg( args, "-rc");
                    bRCValid = true;
                }

                bool bPassiveServer = false;

                if( hasCommandLineArg( args, "-passive") == true)
                    bPassiveServer = true;
                // Unlike backup, create doesn't replace a null cluster node with -s. Outside
                // -passive, a null node becomes this machine's name after the dispatch, unless
                // -testhost gives a host.
                szCreateServerName = GetClusterNode(szServerName, szStorageGroup, bPassiveServer);
                Log.WriteLogOnly( 1, "The connectToServerName is " + szCreateServerName );
                if ((bPassiveServer == true) && (szCreateServerName == null))
                {
                    Log.WriteLogOnly( 1, "exitting program... " );
                    return -1;
                }
                        
                // -testhost only changes which host the remote objects are created on. The server
                // and storage group sent to them stay those of -s and -g.
                if (hasCommandLineArg( args, "-testhost") == true)
                {
                    // don't change ip, just to switch connectToServerName

                    szCreateServerName = getCommandLineArg( args, "-testhost" );
                    Log.WriteLogOnly( 5, "Override connect host to " + szCreateServerName );
                }
                bLocal = true;
            }
            else if (String.Equals(cmdString, "mount"))
            {
                if (CheckMountParameters(args) == false)
                    return -1;
                // mount targets the -h host. An -expose value switches the target to this machine,
                // which makes the later mount work local.
                szCreateServerName = getCommandLineArg( args, "-h" );
                if( hasCommandLineArgNonDashParam( args, "-expose" ) == true )
                {
                    szCreateServerName = System.Environment.MachineName;
                }
            }
            else if (String.Equals(cmdString, "unmount"))
            {
                if (CheckUnmountParameters(args) == false)
                    return -1;

                bool bLocalUnmount = false;
                // getVCMountHost finds the host the copy is mounted on, and a null result stops
                // the run. A local mount switches the target to this machine's name, so the later
                // locality check treats it as local.
                szCreateServerName = getVCMountHost( szServerName, szStorageGroup, pszTimestamp, ref bLocalUnmount );
                if( szCreateServerName == null )
                {
                    return -1;
                }
                if( bLocalUnmount == true )
                {
                    szCreateServerName = System.Environment.MachineName;
                }
            }
                
            else if (String.Equals(cmdString, "policy"))
            {
                if (CheckPolicyParameters(args) == false)
                    return -1;
            }
            else if (String.Equals(cmdString, "repository"))
            {
                if (CheckRepositoryParameters(args) == false)
                    return -1;
            }
            else if (String.Equals(cmdString, "listbackup"))
            {
                // -bs names the backup server to query. Without it, szCreateServerName stays null
                // and later becomes this machine.
                if( hasCommandLineArg( args, "-bs") == true )
                {
                    szCreateServerName = getCommandLineArg( args, "-bs");  // used for listbackup to specify the backup server.
                    Log.Write(5, MessageIds.RME_I_LISTBACKUP_FROM, new string[] { szCreateServerName });
                }
                // A nonzero check result is an error only for a local query. Flag 2 prints the
                // no-backup message, any other value prints usage, and both return -1. For a
                // remote -bs host the command goes on and is sent there.
                int TsmServerFlag = CheckListbackupParameters(args);
                if (TsmServerFlag != 0)
                {
                    // bLocalQuery starts true, so the query counts as local unless IsLocalMachine
                    // sets it to false.
                    Boolean bLocalQuery = true;
                    IsLocalMachine(szCreateServerName, ref bLocalQuery);
                    if (bLocalQuery == true)
                    {
                        // in case of local query, a missing TSM-DM server indicates that no backup exists
                        if (TsmServerFlag == 2)
                        {
                            Console.Write("There is no backup list available for the Exchange server entered.");
                        }
                        else
                            PrintListBackupUsage();
                        return -1;
                    }
                }
            }
            else if (String.Equals(cmdString, "deletebackup"))
            {
                if (CheckDeletebackupParameters(args) == false)
                    return -1;

            }
            else if (String.Equals(cmdString, "restore"))
            {
                // Restore has three forms. -filecopy and -promote have the copy's state checked
                // here and run through the dedicated restore branch later. Any other restore is a
                // media restore sent through the generic branch.
                if (hasCommandLineArg(args, "-filecopy"))
                {
                    if (CheckDirectRestoreParameters(args) == false)
                        return -1;

                    //
                    // pick up the cluster node here also, no need
                    // to specify it if you want to restore on the primary node
                    //
                    vcdbaPSlib.Utilities.getClusterNodeOwnerName( szServerName, ref szCreateServerName, ref Log );
                    // The restore host is the cluster owner of -s, then -s itself, then this
                    // machine.
                    if (szCreateServerName == null)
                    {
                        szCreateServerName = szServerName;
                    }
                    if (szCreateServerName == null)
                    {
                        szCreateServerName = System.Environment.MachineName;
                    }

                    // A result of 0 from isVirtualCopyMountedtoServer stops with the
                    // mount-location message, and -1 stops without one. Any other value lets the
                    // file-copy restore go on.
                    int nIsVCMountedOnServer =
                        isVirtualCopyMountedtoServer(szServerName, szStorageGroup, pszTimestamp, szCreateServerName);
                    if (nIsVCMountedOnServer == 0)
                    {
                        Log.Write( 1, MessageIds.RME_I_VC_MOUNT_LOCATION_FOR_RESTORE, new string[] { szCreateServerName } );
                        return -1;
                    }
                    if (nIsVCMountedOnServer == -1)
                        return -1;
                }
                else if (hasCommandLineArg(args, "-promote"))
                {
                    if (CheckDirectRestoreParameters(args) == false)
                        return -1;

                    //
                    // pick up the cluster node here also, no need
                    // to specify it if you want to restore on the primary node
                    //
                    int intReturn = vcdbaPSlib.Utilities.getClusterNodeOwnerName(szServerName, ref szCreateServerName, ref Log);
                    if (szCreateServerName == null)
                    {
                        szCreateServerName = szServerName;
                    }
                    if (szCreateServerName == null)
                    {
                        szCreateServerName = System.Environment.MachineName;
                    }


                    bool IsVCMountAccessible = false;
                    // Promote needs the copy to be available. A result of 0 with
                    // IsVCMountAccessible false stops with -1, -2 means the timestamp is unknown
                    // and is returned as -2, and any other nonzero result returns -3.
                    intReturn = isVirtualCopyAvailable(szServerName, szStorageGroup, pszTimestamp, ref IsVCMountAccessible);
                    if (intReturn == 0)
                    {
                        if (!IsVCMountAccessible)
                        {
                            Log.Write( 1, MessageIds.RME_I_NEED_VC_AVAILABLE_FOR_PROMOTE_RESTORE );
                            return -1;
                        }
                    }
                    else if (intReturn == -2)
                    {
                        Log.Write( 1, MessageIds.RME_E_TIMESTAMP_NOT_FOUND, new string[] { pszTimestamp } );
                        return -2;
                    }
                    else
                    {
                        return -3;
                    }
            
                }
                else
                {
                    if (CheckMediaRestoreParameters(args) == false)
                        return -1;
                    // szCreateServerName is still null at this point, so a media restore targets
                    // this machine.
                    if (szCreateServerName == null)
                    {
                        szCreateServerName = System.Environment.MachineName;
                    }
                }
            }
            else if (String.Equals(cmdString, "remove"))
            {
                if (CheckRemoveParameters(args) == false)
                    return -1;

            }
            else if (String.Equals(cmdString, "xml"))
            {
                // xml only prints the repository location found earlier and needs no connection.
                Console.WriteLine(szRepLoc);
                return 0;
            }
            else if (String.Equals(cmdString, "mutex"))
            {
                // mutex takes the mutex through WaitOnMutex, keeps it until Enter is pressed on
                // the console, and then releases it.
                WaitOnMutex();
                Log.Write(1, MessageIds.RME_I_PRESS_ENTER_TO_EXIT);
                Console.ReadLine();
                ReleaseMutex();
                return 0;
            }
            else if (String.Equals(cmdString, "display"))
            {
                //
                // allow a remotable display command if this is a display
                // backupservers request.
                //
                if (hasCommandLineArg(args, "backupservers"))
                {
                    // This request is answered locally, before the display parameter and
                    // registration checks.
                    return DisplayBackupServerConfig();
                }
                if (CheckDisplayParameters(args) == false)
                    return -1;
                // With -h, the display runs on that host without a registration check. Otherwise
                // the -s server must appear in the server registration list.
                if (hasCommandLineArgNonDashParam(args, "-h"))
                    szCreateServerName = getCommandLineArg(args, "-h");
                else
                {
                    bool bRegisteredServer = false;

                    if (vcdbaUtils.GetServerRegistrationInfo(arrServerReg) == true)
                    {
                        for (int i = 0; i < arrServerReg.Count; i++)
                        {
                            // Each entry has the form server:group and is compared
                            // case-insensitively. The group _ accepts any storage group: SRV1:_
                            // matches every -g for SRV1, while SRV1:SG2 matches only -g SG2 in any
                            // letter case.
                            string pszTmpStr = (string)arrServerReg[i];
                            string[] pszStr = pszTmpStr.Split(new char[] { ':' });
                            if (pszStr.GetValue(0).ToString().ToUpper().CompareTo(szServerName.ToUpper()) == 0)
                            {
                                if (pszStr.GetValue(1).ToString().ToUpper().CompareTo("_") == 0)
                                {
                                    bRegisteredServer = true;
                                    break;
                                }
                                if (pszStr.GetValue(1).ToString().ToUpper().CompareTo(szStorageGroup.ToUpper()) == 0)
                                {
                                    bRegisteredServer = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (bRegisteredServer == false)
                    {
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_EXCHSRV_NOT_REGISTERED);
                        Log.Write(1, MessageIds.VCDBA_E_CSHARP_EXCHSRV_NOT_REGISTERED);
                        return -1;
                    }
                }
            }

            else if (String.Equals(cmdString, "nbucleanup"))
            {

                /* arg[0] is the command. Use the arg[1] value as the backup flag */
                string pszBackupFlag = (args.Length > 1) ? args[1] : null;
                // nbucleanup reads args[1] as a flag and requires -s. When -s is missing it
                // returns -1 without a message.
                string pszBackupServer = "";
                if (hasCommandLineArgNonDashParam(args, "-s"))
                    pszBackupServer = getCommandLineArg(args, "-s");
                else
                    return -1;
                // The cleanup command runs through the ExchangeBackupServerObject on this machine;
                // the -s server is used only for releasing the lock.
                string szTmpServerName = "tcp://" + System.Environment.MachineName + ":" +
                szPortnumber + "/ExchangeBackupServerObject";
                try
                {
                    WellKnownClientTypeEntry serverClient = new
                        WellKnownClientTypeEntry(typeof(vcdbaPSlib.ExchangeBackupServerObject), szTmpServerName);
                    // After registration, the new ExchangeBackupServerObject() below yields a
                    // proxy to this URL rather than a local object.
                    RemotingConfiguration.RegisterWellKnownClientType(serverClient);
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { System.Environment.MachineName });
                    Log.Write(1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { System.Environment.MachineName });
                    Log.WriteLogOnly(1, "Connection exception: " + e.ToString());
                    Win32.NotifyRMGUI(Win32.MYWM_RMBACKUPFAIL, bSignalGUI);
                    return -1;
                }

                // Any flag other than 0 takes the success path and tells the GUI the backup is
                // done; the compare ignores case, and a missing flag also differs from 0. With 0,
                // the GUI is told the backup failed. Under -defer the lock on -s is released in
                // both cases, with false on the success path and true for 0.
                if( String.Compare( pszBackupFlag, "0", true ) != 0 )
                {
                    if (hasCommandLineArg(args, "-defer") == true)
                    {
                        ReleaseLockWithExchRemoteObject(pszBackupServer, szPortnumber, false);
                    }

                    if (Win32.NotifyRMGUI(Win32.MYWM_RMBACKUPDONE, bSignalGUI) != true)
                        Log.Write(1, MessageIds.RME_E_NOTIFY_GUI);

                }
                else
                {
                    if (hasCommandLineArg(args, "-defer") == true)
                    {
                        ReleaseLockWithExchRemoteObject(pszBackupServer, szPortnumber, true);
                    }

                    /* No Deferred Data protection, so change the icon color and delete queue */
                    if (Win32.NotifyRMGUI(Win32.MYWM_RMBACKUPFAIL, bSignalGUI) != true)
                        Log.Write(1, MessageIds.RME_E_NOTIFY_GUI);
                }

                ExchangeBackupServerObject myBackupServer = new ExchangeBackupServerObject();

                /* specific configuration for long time processes*/
                ILease lease = null;
                try
                {
                    // The lease calls are the first ones that go over the channel, so a host that
                    // isn't listening shows up here as an exception. Renew extends the remote
                    // object's lease to at least 10 hours from now, so it outlives long
                    // operations.
                    lease = (ILease)RemotingServices.GetLifetimeService(myBackupServer);
                    lease.Renew(TimeSpan.FromHours(10));
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { System.Environment.MachineName });
                    Log.Write(1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { System.Environment.MachineName });
                    Log.WriteLogOnly(1, ex.ToString());
                    Win32.NotifyRMGUI(Win32.MYWM_RMBACKUPFAIL, bSignalGUI);
                    return -1;

                }
                catch (Exception exception)
                {
                    WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { System.Environment.MachineName });
                    Log.Write(1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { System.Environment.MachineName });
                    Log.WriteLogOnly(1, exception.ToString());
                    Win32.NotifyRMGUI(Win32.MYWM_RMBACKUPFAIL, bSignalGUI);
                    return -1;
                }

                myBackupServer.setProcessID(2);

                // The rebuilt command line runs on the remote side. GetResultsCLIProcess is called
                // before getresult, getexittime and getexit are read, and the remote exit code
                // becomes this process's exit code.
                myBackupServer.CreateCLIProcess(argumentString);
                myBackupServer.GetResultsCLIProcess();

                Log.Write(1, MessageIds.VSS3PAR_INFO_CLI_EXEC, new string[] { myBackupServer.getresult() });

                Log.Write(1, MessageIds.RME_I_EXIT_TIME, new string[] { myBackupServer.getexittime().ToString() });
                return myBackupServer.getexit();
            }
            else if (String.Equals(cmdString, "analyze"))
            {
                if (CheckAnalyzeParameters(args) == false)
                    return -1;
            }
            else if (String.Equals(cmdString, "reset"))
            {
                if (CheckResetParameters(args) == false)
                    return -1;
                // reset -opt lock without -t only releases the lock held on the -s server and
                // returns 0, and -s is required for it. Any other reset goes on to the remote
                // phase.
                string pszOption = getCommandLineArg(args, "-opt");

                if ((hasCommandLineArgNonDashParam(args,"-t") == false) )
                {
                    string pszBackupServer = "";
                    if( ( String.Compare( pszOption, "lock", true ) == 0 ) )
                    {
                        if (hasCommandLineArgNonDashParam(args, "-s"))
                            pszBackupServer = getCommandLineArg(args, "-s");
                        else
                            return -1;
                        ReleaseLockWithExchRemoteObject(pszBackupServer, szPortnumber, false);
                        return 0;
                    }
                }
            }
            else if (String.Equals(cmdString, "validate"))
            {
                if (CheckValidateParameters(args) == false)
                    return -1;
                // validate needs the storage serial of the copy. A negative serial stops the run
                // with a message naming the server, group and timestamp.
                int nInServSerial = GetInServSerial(szServerName, szStorageGroup, pszTimestamp);
                if (nInServSerial < 0)
                {
                    Log.Write( 1, MessageIds.VCDBA_E_CHECK_ES_SG_TS, new string[] { szServerName, szStorageGroup, pszTimestamp} );
                    return -1;
                }

                string szBackupServer = "";
                int nFnRetVal = 0;
                // Negative results from DetermineBackupServer are returned as the exit code.
                nFnRetVal = DetermineBackupServer(nInServSerial, ref szBackupServer);
                if (nFnRetVal < 0)
                {
                    return nFnRetVal;
                }
                else
                {
                    szCreateServerName = szBackupServer;
                    bool IsVCMountAccessible = false;
                    nFnRetVal = isVirtualCopyAvailable(szServerName, szStorageGroup, pszTimestamp, ref IsVCMountAccessible);
                    // Validation goes ahead only when the backup server's name equals this
                    // machine's name exactly, the copy is available but not accessible, and
                    // isVirtualCopyMountedtoServer returns neither 0 nor -1. Otherwise it returns
                    // -1, with the mount-location message except when the mount check itself
                    // returned -1.
                    if ((szBackupServer == System.Environment.MachineName) &&
                        (nFnRetVal == 0) &&
                        (!IsVCMountAccessible))
                    {
                        nFnRetVal = isVirtualCopyMountedtoServer(szServerName, szStorageGroup, pszTimestamp, szBackupServer);
                        if (nFnRetVal == 0)
                        {
                            Log.Write( 1, MessageIds.RME_I_VC_MOUNT_LOCATION_FOR_VALIDATE, new string[] { szBackupServer } );
                            return -1;
                        }
                        if (nFnRetVal == -1)
                            return -1;
                    }
                    else
                    {
                        Log.Write( 1, MessageIds.RME_I_VC_MOUNT_LOCATION_FOR_VALIDATE, new string[] { szBackupServer } );
                        return -1;

                    }
                }
            }
            else if (String.Equals(cmdString, "rcstatus"))
            {
                if (CheckRCStatusParameters(args) == false)
                    return -1;

                // rcstatus targets the -ts host, or this machine when -ts is absent.
                szCreateServerName = getCommandLineArg(args, "-ts");
                bRCStatus = true;
            }
            else if (String.Equals(cmdString, "report"))
            {
                if (CheckReportParameters(args) == false)
                    return -1;
                // report targets the -h host, or this machine when -h is absent. The report file
                // is fetched from that host in the report branch below.
                szCreateServerName = getCommandLineArg(args, "-h");
                bReport = true;
            }
            else if (String.Equals(cmdString, "config"))
            {
                if (CheckConfigParameters(args) == false)
                    return -1;
                szCreateServerName = getCommandLineArg(args, "-h");

                // config works on the -h host with -bktmout (type 1) or -rcintvl (type 2). Without
                // -min, true is passed with empty strings. With -min, its text is passed as the
                // sixth argument and the flag becomes false. A config with neither option returns
                // -1.
                if (hasCommandLineArg(args, "-bktmout") == true)
                {
                    string pszDMTimeout = getCommandLineArg(args, "-min" );

                    if (pszDMTimeout == null)
                    {
                        return MiscConfiguration(szCreateServerName,
                                1, true, "", "", "", "");
                    }
                    else
                    {
                        return MiscConfiguration(szCreateServerName,
                                1, false, "", "", pszDMTimeout, "");
                    }
                }
                else if (hasCommandLineArg(args, "-rcintvl"))
                {
                    string pszRcIntvl = getCommandLineArg(args, "-min");

                    if (pszRcIntvl == null)
                    {
                        return MiscConfiguration(szCreateServerName,
                            2, true, "", "", "", "");
                    }
                    else
                    {
                        return MiscConfiguration(szCreateServerName,
                            2, false, "", "", pszRcIntvl, "");
                    }
                }
                else
                    return -1;
            }
            else if (String.Equals(cmdString, "postbackup"))
            {
                // handled below
            }
            else if (String.Equals(cmdString, "bkxml"))
            {
                // handled below
            }
            else if (String.Equals(cmdString, "chkvol"))
            {
                // handled below
            }
            else if (String.Equals(cmdString, "exchver"))
            {
                if (CheckExchangeVersionParameters(args) == false)
                    return -1;

                // exchver asks for the version of the -s server directly and returns without
                // connecting to a remote object.
                szServerName = getCommandLineArg( args, "-s");
                string szExchVer = "";
                if ( GetExchangeServerVersion(szServerName, ref szExchVer ) == false )
                {
                    // err msgs output in above call
                    return -1;
                }
                else
                {
                    Log.Write(1, MessageIds.RME_I_EXCH_SRV_VERISON, new string[] { szExchVer } );
                    return 0;
                }

            }
            else
            {
                PrintUsage();
                return -1;
            }

            //
            // If no server name for actual work then set to local server
            //
            if (szCreateServerName == null)
            {
                // Any command that reaches this point without a host runs against this machine.
                szCreateServerName = System.Environment.MachineName;
            }

            // The target must answer a ping before any remoting connection is made. This covers
            // hosts given with -ts, -h and -bs as well as the ones resolved above.
            if (isPingable(szCreateServerName) == false)
            {
                Log.Write( 1, MessageIds.VCDBA_E_CSHARP_PING_SERVER_FAILED, new string[] {szCreateServerName} );
                return -1;
            }

            if( bRCStatus == true)
            {
                // -update needs -status and -s. Under -defer, the lock on -s is released with true
                // when the status is Success in any letter case, and with false for anything else,
                // including a missing -status.
                if (hasCommandLineArg(args, "-update") == true)
                {
                    string pszRCStatus = getCommandLineArg(args, "-status");
                    string pszBackupServer = "";
                    
                    if (hasCommandLineArgNonDashParam(args, "-s"))
                        pszBackupServer = getCommandLineArg(args, "-s");
                    else
                        return -1;
                    if (hasCommandLineArg(args, "-defer") == true)
                    {
                        if (String.Compare(pszRCStatus, "Success", true) != 0)
                        {
                            ReleaseLockWithExchRemoteObject(pszBackupServer, szPortnumber, false);
                        }
                        else
                        {
                            ReleaseLockWithExchRemoteObject(pszBackupServer, szPortnumber, true);
                        }
                    }

                    // With -t, the status is recorded by the ExchangeNotifyObject on the target
                    // host. Without -t, QueryRCStatusHistory runs for the server and storage
                    // group, and a nonzero result returns -1.
                    if (hasCommandLineArgNonDashParam(args, "-t"))
                    {
                        string szTmpServerName = "tcp://" + szCreateServerName + ":" +
                            szPortnumber + "/ExchangeNotifyObject";
                        ExchangeNotifyObject myServerNotify;
                        try
                        {
                            WellKnownClientTypeEntry serverClient = new
                                WellKnownClientTypeEntry(typeof(vcdbaPSlib.ExchangeNotifyObject), szTmpServerName);
                            RemotingConfiguration.RegisterWellKnownClientType(serverClient);

                            // new returns a proxy because the type was registered just before. A
                            // failure in registration, lease renewal or the update call reaches
                            // the catches below and returns -1.
                            myServerNotify = new ExchangeNotifyObject();
                            /* specific configuration for long time processes*/
                            ILease lease = (ILease)RemotingServices.GetLifetimeService(myServerNotify);
                            lease.Renew(TimeSpan.FromHours(10));

                            Log.Write( 3, MessageIds.RME_I_NOTIFY_REMOTE_SRV, new string[] { szCreateServerName, szServerName, szStorageGroup, pszTimestamp, pszRCStatus } );
                            myServerNotify.UpdateRCStatusHistory( null, szServerName, szStorageGroup, pszTimestamp, null, pszRCStatus, null, null );
                        }
                        catch (System.Net.Sockets.SocketException)
                        {
                            WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                            Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                            return -1;
                        }
                        catch (Exception exception)
                        {
                            WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                            Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                        
                            Log.WriteLogOnly(1, exception.ToString());
                            return -1;
                        }
                        
                    }
                    else
                    {
                        Log.Write( 3, MessageIds.RME_I_UPDATE_RC_STATUS_FOR, new string[] { szServerName, szStorageGroup } );
                        if (QueryRCStatusHistory(szServerName, szStorageGroup) != 0 )
                            return -1;
                    }
                }
                else if (hasCommandLineArg(args, "-query") == true)
                {
                    // -query shows the history. With neither -update nor -query, the rcstatus
                    // usage is printed and the run returns -1.
                    DisplayRCStatusHistory(szServerName, szStorageGroup);
                }
                else
                {
                    PrintRCStatusUsage();
                    return -1;
                }
                return 0;
            }
            else if (bReport == true)
            {
                string szTmpServerName = "tcp://" + szCreateServerName + ":" +
                    szPortnumber + "/ExchangeNotifyObject";
                try
                {
                    WellKnownClientTypeEntry serverClient = new
                        WellKnownClientTypeEntry(typeof(vcdbaPSlib.ExchangeNotifyObject), szTmpServerName);
                    RemotingConfiguration.RegisterWellKnownClientType(serverClient);
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                    Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                    Log.WriteLogOnly(1, "Connection exception: " + ex.ToString());
                    return -1;
                }

                ExchangeNotifyObject myServerNotify = new ExchangeNotifyObject();

                /* specific configuration for long time processes*/
                ILease lease = null;
                try
                {
                    lease = (ILease)RemotingServices.GetLifetimeService(myServerNotify);
                    lease.Renew(TimeSpan.FromHours(10));
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                    Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                    Log.WriteLogOnly(1, ex.ToString());
                    return -1;

                }
                catch (Exception exception)
                {
                    WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                    Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                    Log.WriteLogOnly(1, exception.ToString());
                    return -1;
                }
                
                // The output folder comes from -output with surrounding quotes removed and a
                // trailing backslash added when it is missing, so C:\reports becomes C:\reports\.
                // The folder is created if it doesn't exist.
                string szReportDir = getCommandLineArg(args, "-output");
                string pszReportFilename = "";
                string pszRvReportFilename = "";

                szReportDir = szReportDir.Trim(quote.ToCharArray());

                if (szReportDir[szReportDir.Length - 1] != '\\')
                    szReportDir += "\\";

                try
                {
                    if (!Directory.Exists(szReportDir))
                        Directory.CreateDirectory(szReportDir);
                }
                catch (Exception)
                {
                    Log.Write( 1, MessageIds.RME_E_CREATE_OUTPUT_FOLDER, new string[] { szReportDir } );
                    return -1;
                }
                Log.Write( 3, MessageIds.RME_I_CMD_RUN_AND_OUTPUT_LOCATION, new string[] { szCreateServerName, szReportDir } );
                Log.Write(1, MessageIds.RME_I_INFO_COLLECTION_PROGRESS);
                Log.Write(1, MessageIds.RME_I_WAIT_REQUEST);

                // GenerateRMReport returns two names. pszReportFilename is passed back to
                // getBinaryFileContent to fetch the bytes, and pszRvReportFilename is the file
                // name written into the output folder.
                if (myServerNotify.GenerateRMReport(ref pszReportFilename, ref pszRvReportFilename) == true)
                {
                    // CreateNew refuses to replace an existing file with the same name in the
                    // output directory; that refusal is reported like a failed write.
                    FileStream binaryFile = null;
                    try
                    {
                        binaryFile = new FileStream(szReportDir + pszRvReportFilename, FileMode.CreateNew);
                        BinaryWriter binWriter = new BinaryWriter(binaryFile);
                        // The report content is fetched from the remote side using the name that
                        // GenerateRMReport returned. The remote file handle is closed on both
                        // paths once the local file is open.
                        binWriter.Write(myServerNotify.getBinaryFileContent(pszReportFilename));
                    }
                    catch (Exception excep)
                    {
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_REPORT_OPEN_ERROR);
                        Log.WriteLogOnly(1, "binWriter.Write exception: " + excep.ToString());
                        Log.Write( 1, MessageIds.VCDBA_E_CSHARP_REPORT_OPEN_ERROR );
                        if (binaryFile != null)
                        {
                            myServerNotify.closeBinaryFileHandle();
                            binaryFile.Close();
                        }
                        return -1;
                    }
                    // On success, the remote file handle is closed first and then the local file;
                    // closing the FileStream writes out its buffered bytes.
                    myServerNotify.closeBinaryFileHandle();
                    binaryFile.Close();
                    Log.Write( 1, MessageIds.RME_I_REPORT_FILE_LOCATION, new string[] { szReportDir, pszRvReportFilename } );
                    //
                    // Best effort to clean up the temporary report file
                    // ignore errors
                    //
                    try
                    {
                        Log.WriteLogOnly( 1, "deleting temp report file- " + pszReportFilename);
                        // The temporary name from GenerateRMReport is checked and deleted on this
                        // machine's file system. Failures here are only logged, and the run still
                        // returns 0.
                        if (File.Exists(pszReportFilename))
                            File.Delete(pszReportFilename);
                    }
                    catch (Exception excep)
                    {
                        Log.WriteLogOnly( 1, "temp report file operation exception: " + excep.ToString());
                    }
                }
                else
                {
                    WriteToEventLog(EventLogEntryType.Error, MessageIds.RME_E_CREATE_REMOTE_REPORT_FILE);
                    Log.Write( 1, MessageIds.RME_E_CREATE_REMOTE_REPORT_FILE );
                    return -1;
                }
                return 0;
            }

            // The command phase for the remaining commands starts with ExchangeRemoteObject on the
            // target host. After registration, the new below creates a proxy for this URL.
            string szRemoteObjectPath = "tcp://" + szCreateServerName + ":" +
                szPortnumber + "/ExchangeRemoteObject";
            try
            {
                WellKnownClientTypeEntry serverClient = new
                    WellKnownClientTypeEntry(typeof(vcdbaPSlib.ExchangeRemoteObject), szRemoteObjectPath);
                RemotingConfiguration.RegisterWellKnownClientType(serverClient);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                Log.WriteLogOnly(1, "Connection exception: " + e.ToString());
                return -1;
            }

            ExchangeRemoteObject myServer = new ExchangeRemoteObject();

            /* specific configuration for long time processes*/
            ILease lease1 = null;
            try
            {
                // This is the same lease renewal as above. Any exception here stops the run with a
                // connection error.
                lease1 = (ILease)RemotingServices.GetLifetimeService(myServer);
                lease1.Renew(TimeSpan.FromHours(10));
            }
            catch (System.Net.Sockets.SocketException e)
            {
                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                Log.WriteLogOnly(1, e.ToString());
                return -1;

            }
            catch (Exception e)
            {
                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                Log.WriteLogOnly(1, e.ToString());
                return -1;
            }
            
            myServer.setProcessID(1);

            try
            {
                //
                // If remote server up and RM Service running 
                // then it should pass this call 
                //
                if (myServer.TestConnection() == false)
                {
                    WriteToEventLog(EventLogEntryType.Error, MessageIds.RME_E_CONNECTION_FAILURE, new string[] { szCreateServerName });
                    Log.Write( 1, MessageIds.RME_E_CONNECTION_FAILURE, new string[] { szCreateServerName } );
                    return -1;
                }
            }
            catch (Exception)
            {
                // An exception from TestConnection is reported in the same way as a false result.
                WriteToEventLog(EventLogEntryType.Error, MessageIds.RME_E_CONNECTION_FAILURE, new string[] { szCreateServerName });
                Log.Write( 1, MessageIds.RME_E_CONNECTION_FAILURE, new string[] { szCreateServerName } );
                return -1;
            }
            // remove reports its connection to the backup server later, so the message for the
            // target host is skipped.
            if (String.Compare(cmdString, "remove", true) != 0)
            {
                Log.Write( 1, MessageIds.RME_I_CONNECTTED, new string[] { szCreateServerName } );
            }

            // iRetVal becomes the exit code unless a branch returns earlier. Branches fill it from
            // CreateSnapshot or from the remote getexit.
            int iRetVal = 0;

            try
            {
                if (String.Equals(cmdString, "create"))
                {
                    bool file_copy_exit = false;

                    try
                    {
                        string szRepTimestamp = "";
                        string szCreateArgs = "";
                        ArrayList aDrvList = new ArrayList();
                        int nInServSerial = 0;
                        int ret;

                        // PrepareForCreate fills nInServSerial. That value is then used
                        // as the storage serial to pick the backup server.
                        if ((ret = PrepareForCreate(szServerName, szStorageGroup, ref myServer, szRemoteObjectPath, ref szCreateArgs, bRCValid, ref aDrvList, bSignalGUI, args, bNbuBackup, bTruncateLogs, bNetBackup, ref nInServSerial)) != 0)
                        {
                            return -1;
                        }

                        string szBackupServer = "";
                        int nFnRetVal = 0;

                        // The backup server is chosen from the storage serial. A negative result
                        // unlocks the target and is returned as the exit code.
                        nFnRetVal = DetermineBackupServer(nInServSerial, ref szBackupServer);

                        if (nFnRetVal < 0)
                        {
                            myServer.UnLock();
                            return nFnRetVal;
                        }
                        // The backup server must have access to the same storage system, and a
                        // result of 0 stops with a configuration warning. A -1 from the second
                        // check, which passes null as the server, only logs a message, and the
                        // create continues.
                        if (matchingInServAccess(nInServSerial, szBackupServer) == 0)
                        {
                            Log.Write( 1, MessageIds.RME_W_USE_PROV_CONFIG_TO_CONNECT_OTHER_INSERV, new string[] { nInServSerial.ToString() } );
                            myServer.UnLock();
                            return -1;

                        }
                        if (matchingInServAccess(nInServSerial, null) == -1)
                        {
                            Log.Write( 1, MessageIds.RME_E_SEND_RMREPORT );
                        }
                        else
                        {
                            Log.Write( 2, MessageIds.RME_I_CONNECTED_TO_INSERV, new string[] { nInServSerial.ToString() } );
                        }
                        bool bLocalBackupSrvr = false;

                        // bLocalBackupSrvr is true when szCreateServerName, the host running
                        // ExchangeRemoteObject, is this machine. It decides whether that host's
                        // repository entry is cleaned afterwards.
                        IsLocalMachine(szCreateServerName, ref bLocalBackupSrvr);
                        
                        // The backup server can differ from the target host, so a second proxy,
                        // ExchangeBackupServerObject, is opened on szBackupServer.
                        szRemoteObjectPath = "tcp://" + szBackupServer + ":" + szPortnumber + "/ExchangeBackupServerObject";

                        try
                        {
                            WellKnownClientTypeEntry serverClient = new
                                WellKnownClientTypeEntry(typeof(vcdbaPSlib.ExchangeBackupServerObject), szRemoteObjectPath);
                            RemotingConfiguration.RegisterWellKnownClientType(serverClient);
                        }
                        catch (System.Net.Sockets.SocketException e)
                        {
                            WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                            Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                            Log.WriteLogOnly(1, "Connection exception: " + e.ToString());
                            myServer.UnLock();
                            if (bRCValid == true)
                                Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail

                            return -1;

                        }

                        ExchangeBackupServerObject myServerBackupObject =
                            new ExchangeBackupServerObject();

                        try
                        {
                            /* specific configuration for long time processes*/
                            ILease lease2 = (ILease)RemotingServices.GetLifetimeService(myServerBackupObject);
                            lease2.Renew(TimeSpan.FromHours(10));
                        }
                        catch (System.Net.Sockets.SocketException e)
                        {
                            WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                            Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                            Log.WriteLogOnly(1, e.ToString());
                            myServer.UnLock();
                            Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail
                            return -1;
                        }
                        catch (Exception e)
                        {
                            WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                            Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                            Log.WriteLogOnly(1, e.ToString());
                            myServer.UnLock();
                            Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail
                            return -1;
                        }
                        myServerBackupObject.setProcessID(2);

                        ExchangeRCObject myServerRC = null;
                        if (bRCValid == true)
                        {
                            // Remote copy needs the drives listed by PrepareForCreate to be ready
                            // to sync. IsRcReadyToSync also fills strCreateOnServer, which is
                            // passed to CreateSnapshot.
                            if (myServer.IsRcReadyToSync(aDrvList, ref strCreateOnServer) == false)
                            {
                                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_REMOTE_COPY_NOT_READY);
                                Log.Write(1, MessageIds.VCDBA_E_CSHARP_REMOTE_COPY_NOT_READY);
                                myServer.UnLock();
                                Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail
                                return -1;
                            }

                            // The ExchangeRCObject is created on the -rc host. Its failures use
                            // the target-connection messages that name that host.
                            szRemoteObjectPath = "tcp://" + strRcServerName + ":" + szPortnumber + "/ExchangeRCObject";
                            try
                            {
                                WellKnownClientTypeEntry serverClient = new
                                    WellKnownClientTypeEntry(typeof(vcdbaPSlib.ExchangeRCObject), szRemoteObjectPath);
                                RemotingConfiguration.RegisterWellKnownClientType(serverClient);
                            }
                            catch (System.Net.Sockets.SocketException)
                            {
                                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_TARGET_CONN_ERROR, new string[] { strRcServerName });
                                Log.Write(1, MessageIds.VCDBA_E_CSHARP_TARGET_CONN_ERROR, new string[] { strRcServerName });
                                myServer.UnLock();
                                Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail
                                return -1;
                            }
                            catch (Exception)
                            {
                                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_TARGET_CONN_ERROR, new string[] { strRcServerName });
                                Log.Write(1, MessageIds.VCDBA_E_CSHARP_TARGET_CONN_ERROR, new string[] { strRcServerName });
                                myServer.UnLock();
                                Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail
                                return -1;
                            }
                            myServerRC = new ExchangeRCObject();

                            try
                            {
                                /* specific configuration for long time processes*/
                                ILease lease3 = (ILease)RemotingServices.GetLifetimeService(myServerRC);
                                lease3.Renew(TimeSpan.FromHours(10));
                            }
                            catch (System.Net.Sockets.SocketException e)
                            {
                                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_TARGET_CONN_ERROR, new string[] { strRcServerName });
                                Log.Write( 1, MessageIds.VCDBA_E_CSHARP_TARGET_CONN_ERROR, new string[] { strRcServerName } );
                                Log.WriteLogOnly(1, e.ToString());
                                Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail
                                myServer.UnLock();
                                return -1;
                            }
                            catch (Exception e)
                            {
                                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_TARGET_CONN_ERROR, new string[] { strRcServerName });
                                Log.Write( 1, MessageIds.VCDBA_E_CSHARP_TARGET_CONN_ERROR, new string[] { strRcServerName } );
                                Log.WriteLogOnly(1, e.ToString());
                                Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail
                                myServer.UnLock();
                                return -1;
                            }
                            myServerRC.setProcessID(3);
                        }

                        // PolicyCheck receives the serial and the backup object, plus the RC
                        // object when remote copy is on. A false result unlocks the target and
                        // returns -1.
                        if ((PolicyCheck(szServerName, szStorageGroup, nInServSerial, bRCValid, ref myServerBackupObject, ref myServerRC) == false))
                        {
                            myServer.UnLock();
                            return -1;
                        }

                        // Here CreateSnapshot reports its outcome only through iRetVal, and it
                        // also fills szRepTimestamp and szCreateArgs. The final false argument
                        // marks a plain create; the backup path passes true.
                        CreateSnapshot(bRCValid, bSignalGUI, bLocalBackupSrvr,
                            ref iRetVal, ref myServerBackupObject, ref myServer, ref myServerRC,
                            szServerName, szStorageGroup, ref szRepTimestamp, ref szCreateArgs, ref verifyString, szBackupServer, strCreateOnServer,
                            strRcServerName, bNbuBackup, bDebug, ref file_copy_exit, args, false);

                        // When the target host isn't this machine, its repository entry for the -t
                        // value is cleaned once the snapshot work is done.
                        if (bLocalBackupSrvr == false)
                        {
                            myServer.CleanRepository(szServerName, szStorageGroup, pszTimestamp);
                        }

                        bool bIsLocalMachine = true;

                        // The new copy lives on the backup server, so the user is told to work
                        // there when that server isn't this machine and the create succeeded.
                        IsLocalMachine(szBackupServer, ref bIsLocalMachine);

                        /* Notify User if on remote backup server a backup has been launched */
                        if ((bIsLocalMachine == false) && (iRetVal == 0))
                        {
                            System.Console.WriteLine("The virtual copy has been created on the backup server " + szBackupServer + ".  Use "
                                + szBackupServer + " to work with the new virtual copy.");
                        }
                    }
                    catch (LoadFailure)
                    {
                        // A LoadFailure from any step above ends the create on the target with
                        // FinishCreate(false), cleans the repository entry, and takes the target's
                        // exit code.
                        myServer.FinishCreate(false);
                        myServer.CleanRepository(szServerName, szStorageGroup, pszTimestamp);
                        Log.Write( 1, MessageIds.VSS3PAR_INFO_CLI_EXEC, new string[] { myServer.getresult() } );
                        Log.Write( 1, MessageIds.RME_I_EXIT_TIME, new string[] { myServer.getexittime().ToString() } );
                        iRetVal = myServer.getexit();
                    }

                    // With remote copy the GUI isn't signalled here. Without remote copy, a
                    // successful create is signalled.
                    if ((bRCValid == false) && (iRetVal == 0))
                    {
                        /* No Deferred Data protection, so change the icon color and delete queue */
                        Win32.NotifyRMGUI(Win32.MYWM_RMCREATE, bSignalGUI);
                    }
                }
                else if (String.Equals(cmdString, "backup"))
                {
                    bool file_copy_exit = false;
                    int iCreateRetVal = 0;

                    iRetVal = 0;

                    try
                    {
                        bool bIsLocalMachine = false;

                        // A nonzero result from IsLocalMachine is treated as a failure, and the
                        // backup stops.
                        if (IsLocalMachine(szCreateServerName, ref bIsLocalMachine) != 0)
                        {
                            myServer.UnLock();
                            return -1;
                        }

                        int serialID = -1;

                        string szCreateArgs = "";
                        ArrayList aDrvList = new ArrayList();


                        // With bLocal, a fresh copy is prepared through PrepareForCreate, which
                        // also supplies the serial. Otherwise the serial comes from the repository
                        // entry of the existing copy named by -t, and a negative serial stops the
                        // run.
                        if (bLocal == true)
                        {

                            if (PrepareForCreate(szServerName, szStorageGroup, ref myServer, szRemoteObjectPath, ref szCreateArgs, bRCValid, ref aDrvList, bSignalGUI, args, bNbuBackup, bTruncateLogs, bNetBackup, ref serialID) == 0)
                            {
                                // everything is cool
                            }
                            else
                                return -1;
                        }
                        else // info below from repository, which was mounted earlier, media work
                        {
                            serialID = GetInServSerial(szServerName, szStorageGroup, pszTimestamp);
                            if (serialID < 0)
                            {
                                myServer.UnLock();
                                return -1;
                            }
                        }

                        int nFnRetVal = 0;
                        string szBackupServer = "";

                        nFnRetVal = DetermineBackupServer(serialID, ref szBackupServer);

                        if (nFnRetVal < 0)
                        {
                            myServer.UnLock();
                            return nFnRetVal;
                        }

                        szRemoteObjectPath = "tcp://" + szBackupServer + ":" + szPortnumber + "/ExchangeBackupServerObject";

                        try
                        {
                            WellKnownClientTypeEntry serverClient = new
                                WellKnownClientTypeEntry(typeof(vcdbaPSlib.ExchangeBackupServerObject), szRemoteObjectPath);
                            RemotingConfiguration.RegisterWellKnownClientType(serverClient);
                        }
                        catch (System.Net.Sockets.SocketException e)
                        {
                            WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                            Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                            Log.WriteLogOnly(1, "Connection exception: " + e.ToString());
                            myServer.UnLock();
                            return -1;

                        }

                        ExchangeBackupServerObject myServerBackupObject =
                            new ExchangeBackupServerObject();

                        try
                        {
                            /* specific configuration for long time processes*/
                            ILease lease2 = (ILease)RemotingServices.GetLifetimeService(myServerBackupObject);
                            lease2.Renew(TimeSpan.FromHours(10));
                        }
                        catch (System.Net.Sockets.SocketException e)
                        {
                            WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                            Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                            Log.WriteLogOnly(1, e.ToString());
                            myServer.UnLock();
                            Win32.NotifyRMGUI(Win32.MYWM_RMCREATEBACKUPFAIL, bSignalGUI); //fail
                            return -1;
                        }
                        catch (Exception e)
                        {
                            WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                            Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                            Log.WriteLogOnly(1, e.ToString());
                            myServer.UnLock();
                            Win32.NotifyRMGUI(Win32.MYWM_RMCREATEBACKUPFAIL, bSignalGUI); //fail
                            return -1;
                        }
                        myServerBackupObject.setProcessID(2);

                        string newVcName = "";

                        if (bLocal == true)
                        {
                            ExchangeRCObject myServerRC = null;

                            // The backup path always checks policy without remote copy, passing
                            // false and a null RC object.
                            if ((PolicyCheck(szServerName, szStorageGroup, serialID, false, ref myServerBackupObject, ref myServerRC) == false))
                            {
                                myServer.UnLock();
                                return -1;
                            }

                            // Here the return value of CreateSnapshot is used, and a nonzero value
                            // is returned as the exit code. newVcName receives the new copy's
                            // name, which then replaces pszTimestamp for the checks below and is
                            // appended as -t.
                            iCreateRetVal = CreateSnapshot(false, bSignalGUI, bIsLocalMachine,
                                ref iRetVal, ref myServerBackupObject, ref myServer, ref myServerRC,
                                szServerName, szStorageGroup, ref newVcName, ref szCreateArgs, ref verifyString, szBackupServer,
                                strCreateOnServer, strRcServerName, bNbuBackup, bDebug, ref file_copy_exit, args, true
                                );
                            if (iCreateRetVal != 0)
                            {
                                Log.Write(1, MessageIds.VCDBA_E_BACKUP_FAILED);
                                return iCreateRetVal;
                            }

                            // need this later in backup
                            pszTimestamp = newVcName;

                            // The repository entry is cleaned only when the backup server's name
                            // equals this machine's name exactly and the target host is another
                            // machine.
                            if ((szBackupServer == System.Environment.MachineName) && (bIsLocalMachine == false))
                            {
                                myServer.CleanRepository(szServerName, szStorageGroup, pszTimestamp);
                            }
                        }
                        /* Integrated Snapshot and Backup Drive */

                        if (iRetVal == 0)
                        {
                            if (bLocal == true)
                            {
                                // A freshly created copy is passed to the backup side with -kmt
                                // and -t. argumentString already ends in a space, so K backup -s
                                // "srv" becomes K backup -s "srv"  -kmt -t 123456789012 when the
                                // copy is named 123456789012.
                                argumentString += " -kmt";
                                argumentString = argumentString + " -t " + newVcName;

                                // Without -defer, the create is finished as successful before the
                                // backup starts. With -defer, FinishCreate isn't called here.
                                if( hasCommandLineArg( args, "-defer" ) == false )
                                    myServer.FinishCreate( true );
                            }
                            try
                            {
                                bool IsVCMountAccessible = false;

                                iRetVal = isVirtualCopyAvailable(szServerName, szStorageGroup, pszTimestamp, ref IsVCMountAccessible);


                                // The mount checks apply only when the backup server is this
                                // machine and the copy is available but not accessible. A result
                                // of 0 stops with the mount-location message, -1 stops, and 1 for
                                // an existing copy (bLocal false) adds -kmtbasic.
                                if ((szBackupServer == System.Environment.MachineName) && (iRetVal == 0) && (!IsVCMountAccessible))
                                {
                                    int iVCofflineRetVal = isVirtualCopyMountedtoServer(szServerName, szStorageGroup,
                                        pszTimestamp, szBackupServer);
                                    if (iVCofflineRetVal == 0)
                                    {
                                        Log.Write( 1, MessageIds.RME_I_VC_MOUNT_LOCATION_FOR_BACKUP, new string[] { szBackupServer } );
                                        return -1;
                                    }
                                    if (iVCofflineRetVal == -1)
                                        return -1;

                                    if (iVCofflineRetVal == 1 && bLocal == false)
                                        argumentString = argumentString + " -kmtbasic";

                                }
                                else
                                {
                                    Log.WriteLogOnly( 3, "Not checking VC mounted or not from backup server, since we're using remote backup server." );
                                }

                                Log.Write( 1, MessageIds.VCDBA_I_PREPARE_BACKUP );
                                Log.WriteLogOnly( 1, "backup arguments: " + argumentString );
                                // The backup runs on the backup server with the full
                                // argumentString. A nonzero exit after a fresh create also ends
                                // that create on the target with FinishCreate(false).
                                myServerBackupObject.CreateCLIProcess(argumentString);
                                myServerBackupObject.GetResultsCLIProcess();
                                iRetVal = myServerBackupObject.getexit();

                                if (iRetVal != 0)
                                {
                                    if (bLocal == true)
                                    {
                                        myServer.FinishCreate(false);
                                        myServer.GetResultsCLIProcess();
                                    }
                                }

                                Log.Write( 1, MessageIds.VSS3PAR_INFO_CLI_EXEC, new string[] { myServerBackupObject.getresult() } );
                                Log.Write( 1, MessageIds.RME_I_EXIT_TIME, new string[] { myServerBackupObject.getexittime().ToString() } );
                            }
                            catch (Exception)
                            {
                                // On an exception, the exit code comes from the target's process
                                // when a copy was just created. Otherwise iRetVal keeps whatever
                                // it held when the exception was thrown.
                                if (bLocal == true)
                                {
                                    myServer.FinishCreate(false);
                                    myServer.GetResultsCLIProcess();
                                    iRetVal = myServer.getexit();
                                }
                                Log.Write( 1, MessageIds.VSS3PAR_INFO_CLI_EXEC, new string[] { myServerBackupObject.getresult() } );
                                Log.Write( 1, MessageIds.RME_I_EXIT_TIME, new string[] { myServerBackupObject.getexittime().ToString() } );
                            }

                            bIsLocalMachine = true;
                            // The user is told to use the backup server only when it isn't this
                            // machine and the backup started without error. The wording depends on
                            // whether a copy was created in this run.
                            IsLocalMachine(szBackupServer, ref bIsLocalMachine);

                            /* Notify User if on remote backup server a backup has started */
                            if ((bIsLocalMachine == false) && (iRetVal == 0))
                            {
                                if (bLocal == true)
                                {
                                    System.Console.WriteLine("The virtual copy has been created on the backup server " + szBackupServer + " and the backup has started.  Use "
                                        + szBackupServer + " to work with the new virtual copy.");

                                }
                                else
                                {
                                    System.Console.WriteLine("The backup of the virtual copy has been started on the backup server " + szBackupServer + ".  Use "
                                        + szBackupServer + " to work with the new virtual copy.");
                                }
                            }
                        }
                    }
                    catch (LoadFailure e)
                    {
                        // A LoadFailure after a fresh create ends that create, cleans the
                        // repository entry and takes the target's exit code. For an existing copy
                        // it is only logged, and iRetVal is left unchanged.
                        if (bLocal == true)
                        {
                            myServer.FinishCreate(false);
                            myServer.CleanRepository(szServerName, szStorageGroup, pszTimestamp);
                            Log.Write( 1, MessageIds.RME_I_EXIT_TIME, new string[] { myServer.getexittime().ToString() } );
                            iRetVal = myServer.getexit();
                        }
                        Log.Write( 1, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Exception occurred in backup process." } );
                        Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
                    }

                    /* Notify RM Exch GUI of completion and remove icon and status from queue */
                    if (bLocal == true)
                    {
                        // There are four GUI signals: create-and-backup in process or failed when
                        // a copy was made in this run, and backup in process or failed for an
                        // existing copy.
                        if (iRetVal == 0)
                            Win32.NotifyRMGUI(Win32.MYWM_RMCREATEBACKUPINPROCESS, bSignalGUI);
                        else
                            Win32.NotifyRMGUI(Win32.MYWM_RMCREATEBACKUPFAIL, bSignalGUI);
                    }
                    else
                    {
                        if (iRetVal == 0)
                            Win32.NotifyRMGUI(Win32.MYWM_RMBACKUPINPROCESS, bSignalGUI);
                        else
                            Win32.NotifyRMGUI(Win32.MYWM_RMBACKUPFAIL, bSignalGUI);
                    }
                }
                else if (String.Equals(cmdString, "mount") ||
                    String.Equals(cmdString, "unmount"))
                {
                    bool bLocalMountOffline = false;

                    // mount and unmount decide locality first. When bLocalMountOffline is true the
                    // target is this machine, so the mount point is made locally and no repository
                    // entry is copied to or from the target.
                    if (IsLocalMachine(szCreateServerName, ref bLocalMountOffline) != 0)
                    {
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Unable to get IP address information." });
                        myServer.UnLock();
                        return -1;
                    }
                    // An unmount is refused with exit code 1 while a backup of that copy is in
                    // progress.
                    if (String.Equals(cmdString, "unmount") &&
                        IsVCBackupInProgress(szServerName, szStorageGroup, pszTimestamp) == true)
                    {
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.RME_I_ACTIVE_BACKUP_INPROGRESS);
                        Log.Write( 1, MessageIds.RME_I_ACTIVE_BACKUP_INPROGRESS );
                        myServer.UnLock();
                        return 1;
                    }

                    int nInServSerial = GetInServSerial(szServerName, szStorageGroup, pszTimestamp);
                    
                    if (nInServSerial < 0)
                    {
                        myServer.UnLock();
                        return -1;
                    }
                    else
                    {
                        // A serial of 0 skips the compatibility check. Any other serial must get 1
                        // from the target's matchingInServAccess, or the run stops with -1.
                        if (nInServSerial != 0)
                        {
                            if ((myServer.matchingInServAccess(nInServSerial) != 1))
                            {
                                Log.Write( 1, MessageIds.RME_E_TARGET_HOST_UNCONFIG, new string[] { nInServSerial.ToString() } );
                                myServer.UnLock();
                                return -1;
                            }
                        }
                        else
                            Log.WriteLogOnly( 1, "Skipping InServ compatibility check." );
                    }

                    /* local remote conditional for mount and unmount */
                    if (bLocalMountOffline == false)
                    {
                        // For a remote target, the -mp folder is created by the remote object, and
                        // the repository entry is put onto the target before the command. If
                        // putting the entry fails, it is cleaned there with errors ignored, and
                        // the run exits with 1.
                        if( hasCommandLineArgNonDashParam( args, "-mp") == true)
                        {
                            string szMountPath = getCommandLineArg( args, "-mp" );
                            szMountPath = szMountPath.Trim(quote.ToCharArray());
                            if (myServer.CreateDirectory(szMountPath) == false)
                            {
                                WriteToEventLog(EventLogEntryType.Error, MessageIds.RME_E_CREATE_MOUNT_POINT);
                                Log.Write( 1, MessageIds.RME_E_CREATE_MOUNT_POINT );
                                myServer.UnLock();
                                return 1;
                            }
                        }

                        if (PutVirtualCopyRepository(szServerName, szStorageGroup, pszTimestamp, ref myServer) == false)
                        {
                            try
                            {
                                myServer.CleanRepository(szServerName, szStorageGroup, pszTimestamp);
                            }
                            catch (Exception) { }

                            if (String.Equals(cmdString, "mount"))
                            {
                                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_MOUNT_FAILED, new string[] { szCreateServerName });
                                Log.Write( 1, MessageIds.VCDBA_E_CSHARP_VC_MOUNT_FAILED, new string[] { szCreateServerName } );
                            }
                            else
                            {
                                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_UNMOUNT_FAILED, new string[] { szCreateServerName });
                                Log.Write( 1, MessageIds.VCDBA_E_CSHARP_VC_UNMOUNT_FAILED, new string[] { szCreateServerName } );
                            }
                            myServer.UnLock();
                            return 1;
                        }
                    }
                    else
                    {
                        if( hasCommandLineArgNonDashParam( args, "-mp") == true)
                        {
                            string szLocalMountPath = getCommandLineArg( args, "-mp" );
                            szLocalMountPath = szLocalMountPath.Trim(quote.ToCharArray());
                            try
                            {
                                Directory.CreateDirectory(szLocalMountPath);
                            }
                            catch (Exception e)
                            {
                                WriteToEventLog(EventLogEntryType.Error, MessageIds.RME_E_CREATE_MOUNT_POINT);
                                Log.Write( 1, MessageIds.RME_E_CREATE_MOUNT_POINT );
                                Log.Write( 1, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Exception occurred in mount process." } );
                                Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
                                myServer.UnLock();
                                return 1;
                            }
                        }
                    }

                    /* Either remote or local it just wants to call a script */
                    int nFnRetVal = 0;
                    string szSecondaryBackupServer = "";
                    ExchangeSecondaryBackupServerObject mySecondaryBackupServer = null;
                    // When a secondary backup server is configured (result 0), a connection to it
                    // must succeed, or the run stops with -3.
                    nFnRetVal = GetSecondaryBackupServer(ref szSecondaryBackupServer);
                    if (nFnRetVal == 0)
                    {
                        if (CreateConnection(szSecondaryBackupServer, szPortnumber, ref mySecondaryBackupServer) != 0)
                        {
                            Log.Write( 4, MessageIds.RME_E_CONNECT_PEER_FAIL, new string[] { szSecondaryBackupServer } );
                            Log.Write( 4, MessageIds.RME_E_ABORTING );
                            myServer.UnLock();
                            return -3;
                        }
                    }

                    Log.WriteLogOnly( 4, "Sending mount/unmount command to server " + szCreateServerName );
                    // Results are read and the remote exit code is used only when CreateCLIProcess
                    // returns 0. cnWAITRC logs the wait message, and any nonzero start result,
                    // cnWAITRC included, stays as the exit code.
                    iRetVal = myServer.CreateCLIProcess(argumentString);
                    if (iRetVal == 0)
                    {
                        myServer.GetResultsCLIProcess();
                        Log.Write( 1, MessageIds.VSS3PAR_INFO_CLI_EXEC, new string[] { myServer.getresult() } );
                        Log.Write( 1, MessageIds.RME_I_EXIT_TIME, new string[] { myServer.getexittime().ToString() } );
                        iRetVal = myServer.getexit();
                    }

                    else if (iRetVal == cnWAITRC)
                        Log.Write(1, cszWAITMSG);


                    if (bLocalMountOffline == false)
                    {
                        // For a remote target, the repository entry is fetched back after the
                        // command, whether or not the command succeeded.
                        GetVirtualCopyRepository(szServerName, szStorageGroup, pszTimestamp, ref myServer);
                    }

                    if (iRetVal == 0)
                    {
                        if (String.Equals(cmdString, "mount"))
                            Win32.NotifyRMGUI(Win32.MYWM_RMMOUNT, bSignalGUI);
                        else
                            Win32.NotifyRMGUI(Win32.MYWM_RMUMOUNT, bSignalGUI);
                    }
                }
                else if (String.Equals(cmdString, "remove"))
                {
                    // get backup server. Return if failed to get the info
                    string szBackupServer = "";
                    int nFnRetVal = 0;

                    // remove runs on the backup server chosen from the copy's storage serial. Its
                    // parameters are checked again here, and the repository entry is put onto that
                    // server before the command.
                    int nTempInServSerial = GetInServSerial(szServerName, szStorageGroup, pszTimestamp);
                    nFnRetVal = DetermineBackupServer(nTempInServSerial, ref szBackupServer);

                    if (nFnRetVal < 0)
                    {
                        myServer.UnLock();
                        return nFnRetVal;
                    }

                    if (CheckRemoveParameters(args) == false)
                    {
                        myServer.UnLock();
                        return -1;
                    }

                    szRemoteObjectPath = "tcp://" + szBackupServer + ":" + szPortnumber + "/ExchangeBackupServerObject";

                    try
                    {
                        WellKnownClientTypeEntry serverClient = new
                            WellKnownClientTypeEntry(typeof(vcdbaPSlib.ExchangeBackupServerObject), szRemoteObjectPath);
                        RemotingConfiguration.RegisterWellKnownClientType(serverClient);
                    }
                    catch (System.Net.Sockets.SocketException e)
                    {
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                        Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                        Log.WriteLogOnly(1, "Connection exception: " + e.ToString());
                        myServer.UnLock();
                        if (bRCValid == true)
                            Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail

                        return -1;

                    }

                    ExchangeBackupServerObject myServerBackupObject =
                        new ExchangeBackupServerObject();

                    try
                    {
                        /* specific configuration for long time processes*/
                        ILease lease = (ILease)RemotingServices.GetLifetimeService(myServerBackupObject);
                        lease.Renew(TimeSpan.FromHours(10));
                    }
                    catch (System.Net.Sockets.SocketException e)
                    {
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                        Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                        Log.WriteLogOnly(1, e.ToString());
                        myServer.UnLock();
                        Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail
                        return -1;
                    }
                    catch (Exception e)
                    {
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                        Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                        Log.WriteLogOnly(1, e.ToString());
                        myServer.UnLock();
                        Win32.NotifyRMGUI(Win32.MYWN_CREATERCFAIL, bSignalGUI); //fail
                        return -1;
                    }
                    myServerBackupObject.setProcessID(2);

                    Log.Write( 1, MessageIds.RME_I_CONNECTTED, new string[] { szBackupServer } );
                    PutVirtualCopyRepository(szServerName, szStorageGroup, pszTimestamp, ref myServerBackupObject);

                    myServerBackupObject.CreateCLIProcess(argumentString);
                    myServerBackupObject.GetResultsCLIProcess();


                    Log.Write( 1, MessageIds.VSS3PAR_INFO_CLI_EXEC, new string[] { myServerBackupObject.getresult() } );
                        
                    Log.Write( 1, MessageIds.RME_I_EXIT_TIME, new string[] { myServerBackupObject.getexittime().ToString() } );
                        
                    // The backup server's exit code becomes the exit code.
                    iRetVal = myServerBackupObject.getexit();
                }
                else if (String.Equals(cmdString, "restore") &&
                    ((hasCommandLineArg(args, "-filecopy") == true) ||
                     (hasCommandLineArg(args, "-promote") == true)))
                {
                    bool bLocalRestore = false;
                    // File-copy and promote restores put the repository entry on a remote target
                    // before the command and clean it afterwards, while a local target skips both
                    // steps. A failure to put the entry exits with 1.
                    if (IsLocalMachine(szCreateServerName, ref bLocalRestore) != 0)
                    {
                        WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Unable to get IP address information." });
                        myServer.UnLock();
                        return -1;
                    }
                    if (bLocalRestore == false)
                    {
                        if (PutVirtualCopyRepository(szServerName, szStorageGroup, pszTimestamp, ref myServer) == false)
                        {
                            try
                            {
                                myServer.CleanRepository(szServerName, szStorageGroup, pszTimestamp);
                            }
                            catch (Exception) { }

                            WriteToEventLog(EventLogEntryType.Error, MessageIds.RME_E_FILECOPY_RESTORE_FAILURE, new string[] { szCreateServerName });
                            Log.Write( 1, MessageIds.RME_E_FILECOPY_RESTORE_FAILURE, new string[] { szCreateServerName } );
                            myServer.UnLock();
                            return 1;
                        }
                    }

                    iRetVal = myServer.CreateCLIProcess(argumentString);

                    if (iRetVal == 0)
                    {
                        myServer.GetResultsCLIProcess();
                        Log.Write( 1, MessageIds.VSS3PAR_INFO_CLI_EXEC, new string[] { myServer.getresult() } );
                        Log.Write( 1, MessageIds.RME_I_EXIT_TIME, new string[] { myServer.getexittime().ToString() } );
                        iRetVal = myServer.getexit();
                    }
                    else if (iRetVal == cnWAITRC)
                        Log.Write(1, cszWAITMSG);

                    if (bLocalRestore == false)
                    {
                        myServer.CleanRepository(szServerName, szStorageGroup, pszTimestamp);
                    }

                    // A failed restore returns 1 after unlocking the target, rather than the
                    // remote exit code.
                    if (iRetVal == 0)
                    {
                        Log.Write( 1, MessageIds.RME_S_RESTORE_COMPLETE );
                    }
                    else
                    {
                        Log.Write( 1, MessageIds.RME_E_RESTORE_FAIL );
                        myServer.UnLock();
                        return 1;
                    }
                }
                else if (String.Equals(cmdString, "display"))
                {
                    // display follows the start-and-read pattern, with no GUI signal.
                    iRetVal = myServer.CreateCLIProcess(argumentString);
                    if (iRetVal == 0)
                    {
                        myServer.GetResultsCLIProcess();
                        iRetVal = myServer.getexit();
                        Log.Write( 1, MessageIds.VSS3PAR_INFO_CLI_EXEC, new string[] { myServer.getresult() } );
                        Log.Write( 1, MessageIds.RME_I_EXIT_TIME, new string[] { myServer.getexittime().ToString() } );
                    }
                    else if (iRetVal == cnWAITRC)
                        Log.Write(1, cszWAITMSG);

                }
                else if (String.Equals(cmdString, "xxx"))
                {
                    Log.Write( 1, MessageIds.RME_I_PRESS_ENTER );
                    System.Console.ReadLine();
                }
                else if (String.Equals(cmdString, "chkvol"))
                {
                    ArrayList szDrivesList = new ArrayList();

                    // Every argument after the command must be a two-character drive token with a
                    // colon second: E: passes, while E:\ and EF stop the run with -1.
                    for (int j = 1; j < args.Length; j++)
                    {
                        /* Each parameter MUST be a drive letter followed by a ':' */
                        if ((args[j].Length == 2) && args[j][1] == ':')
                            szDrivesList.Add(args[j]);
                        else
                        {
                            Log.Write(1, MessageIds.RME_E_INCORRECT_DRIVE_LETTER);

                            myServer.UnLock();
                            return -1;
                        }
                    }

                    /* If there were no drives, then just ignore. Else proceed for p/r checks */

                    if (szDrivesList.Count == 0)
                    {
                        // With no drives given the run returns -1. IsDriveBaseVolume at 0 or above
                        // returns 0, and any negative value returns -1.
                        myServer.UnLock();
                        return -1;

                    }

                    if (myServer.IsDriveBaseVolume(szDrivesList) >= 0)
                    {
                        Log.Write( 1, MessageIds.RME_I_ZENTETRA_BASE_VOL_DRIVES );

                        myServer.UnLock();
                        return 0;
                    }
                    else
                    {
                        Log.Write( 1, MessageIds.RME_E_NO_ZENTETRA_BASE_VOL_DRIVE );

                        myServer.UnLock();
                        return -1;
                    }

                }
                else
                {
                    if ((String.Compare(cmdString, "policy", true) == 0) ||
                        (String.Compare(cmdString, "repository", true) == 0))
                    {
                        // policy and repository read results only when CreateCLIProcess returns 0,
                        // as in the other branches.
                        iRetVal = myServer.CreateCLIProcess(argumentString);
                        if (iRetVal == 0)
                        {
                            myServer.GetResultsCLIProcess();
                            Log.Write( 1, MessageIds.VSS3PAR_INFO_CLI_EXEC, new string[] { myServer.getresult() } );
                            Log.Write( 1, MessageIds.RME_I_EXIT_TIME, new string[] { myServer.getexittime().ToString() } );
                            iRetVal = myServer.getexit();
                        }
                        else if (iRetVal == cnWAITRC)
                            Log.Write(1, cszWAITMSG);
                    }
                    else if (String.Equals(cmdString, "postbackup"))
                    {
                        // postbackup reads results without checking the start result, logs the raw
                        // result text, and uses the remote exit code.
                        Log.Write( 4, "Reading backup jobs ..." );
                        myServer.CreateCLIProcess(argumentString);
                        myServer.GetResultsCLIProcess();

                        Log.Write( 1, myServer.getresult() );
                        iRetVal = myServer.getexit();
                        Log.Write( 1, "finished\n" );
                    }
                    else
                    {
                        // Remaining commands, such as media restore, analyze, deletebackup,
                        // listbackup, validate, reset and bkxml, use the same start-and-read
                        // pattern on the target host.
                        iRetVal = myServer.CreateCLIProcess(argumentString);
                        if (iRetVal == 0)
                        {
                            myServer.GetResultsCLIProcess();
                            Log.Write( 1, MessageIds.VSS3PAR_INFO_CLI_EXEC, new string[] { myServer.getresult() } );
                            Log.Write( 1, MessageIds.RME_I_EXIT_TIME, new string[] { myServer.getexittime().ToString() } );
                            iRetVal = myServer.getexit();
                        }
                        else if (iRetVal == cnWAITRC)
                            Log.Write(1, cszWAITMSG);
                    }
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                // A socket error anywhere in the command phase returns -1 at once. Other
                // exceptions set -1 and fall through to UnLock below.
                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                Log.Write( 1, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName } );
                iRetVal = -1;
                return iRetVal;

            }
            catch (Exception e)
            {
                WriteToEventLog(EventLogEntryType.Error, MessageIds.VCDBA_E_CSHARP_RM_CONN_ERROR, new string[] { szCreateServerName });
                Log.Write( 1, MessageIds.VCDBA_E_GEN_ERROR, new string[] { "Exception occurred during connection." } );
                Log.WriteLogOnly(1, "ERROR: Exception:" + e.ToString());
                iRetVal = -1;
            }

            // On the normal end, the target's lock is released and iRetVal is returned.
            myServer.UnLock();
            return iRetVal;
        }
    }
}
