/*
 * Checks that an Exchange server and storage group exist in Active Directory and collects the
 * folders that hold their logs, system files and databases. It also validates argument counts for
 * two commands, tests whether a host answers ping, and prints fixed usage text to the console.
 * Each directory lookup binds RootDSE, reads the configuration naming context, finds the server
 * object by its escaped common name, and then searches below that object. Lookup failures are
 * written to the console and a log and come back as false or an early return, because every lookup
 * body sits inside a catch-all. When an argument check fails, it prints the usage text for its
 * command.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.DirectoryServices;

namespace RMexch
{
    partial class RMexch
    {
        #region Directory Query Helpers

        /// <summary>
        /// Escapes a value for use inside an LDAP search filter by replacing the five characters
        /// the filter syntax reserves with a backslash and their two-digit hex code. Every lookup
        /// below passes user-supplied server and storage-group names through it, so a name
        /// containing '*' or ')' cannot widen or break the filter.
        /// </summary>
        private static String EscapeLdapFilterValue(String sValue)
        {
            // A null value is returned unchanged. The callers' string concatenation then adds
            // nothing after "cn=".
            if (sValue == null)
                return sValue;

            StringBuilder sb = new StringBuilder();
            // The scan is a single pass, and appended escapes are never rescanned, so the
            // backslash case can sit anywhere in the switch. For example, "sg(1)*" becomes
            // "sg\281\29\2a".
            foreach (char ch in sValue)
            {
                switch (ch)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Looks up the named Exchange server object in the configuration partition and copies its
        /// SerialNumber attribute into sVersion. It returns true only when both steps succeed. On
        /// every false path sVersion keeps whatever value the caller passed in.
        /// </summary>
        static bool GetExchangeServerVersion(String sExchSrvName, ref String sVersion)
        {
            try
            {
                // RootDSE needs no server name. It binds to a domain controller of the current
                // domain, and configurationNamingContext gives the distinguished name of the
                // configuration partition, where Exchange server objects live.
                DirectoryEntry root = new DirectoryEntry("LDAP://RootDSE");
                string str = root.Properties["configurationNamingContext"].Value.ToString();
                DirectoryEntry container = new DirectoryEntry("LDAP://" + str);
                // The searcher uses the default subtree scope, so the server object is found at
                // any depth under the configuration partition.
                DirectorySearcher searcher = new DirectorySearcher(container);
                searcher.Filter =
                    "(&(objectCategory=msExchExchangeServer)(objectClass=msExchExchangeServer)(cn=" + EscapeLdapFilterValue(sExchSrvName) + "))";

                // FindOne returns the first match or null. Both the category and the class must be
                // msExchExchangeServer, and cn must equal the escaped name.
                SearchResult result = searcher.FindOne();
                if (result == null)
                {
                    WriteToEventLog(EventLogEntryType.Error, VC_Utility.VCDBA_E_CSHARP_EXCHSERV_VERIFY_ERROR, sExchSrvName); 
                    Console.WriteLine("Unable to verify <" + sExchSrvName + "> as an existing Exchange server.");
                    return false;
                }
                DirectoryEntry Exchsrv = result.GetDirectoryEntry();
                // If the server object has no SerialNumber value, Value is null and ToString
                // throws. The catch below turns that into a false return.
                sVersion = Exchsrv.Properties["SerialNumber"].Value.ToString();
            }
            catch (Exception e)
            {
                // This catch also covers a failed bind to RootDSE or to the configuration
                // container. The full exception text goes only to the console.
                WriteToEventLog(EventLogEntryType.Error, VC_Utility.VCDBA_E_CSHARP_ACCESSEXCH_ERROR, "Unable to get access to LDAP."); 
                Console.WriteLine("Unable to get access to LDAP. Exception: " + e.ToString());
                return false;
            }


            return true;

        }

        /// <summary>
        /// Returns true only when the server object is found and at least one msExchStorageGroup
        /// object named sStorageName exists beneath it. The server lookup is the same one
        /// GetExchangeServerVersion performs. No data is returned, only the verdict.
        /// </summary>
        static bool CheckExchangeStorageGroupName(String sExchSrvName, String sStorageName)
        {
            try
            {
                DirectoryEntry root = new DirectoryEntry("LDAP://RootDSE");
                string str = root.Properties["configurationNamingContext"].Value.ToString();
                DirectoryEntry container = new DirectoryEntry("LDAP://" + str);
                DirectorySearcher searcher = new DirectorySearcher(container);
                searcher.Filter =
                    "(&(objectCategory=msExchExchangeServer)(objectClass=msExchExchangeServer)(cn=" + EscapeLdapFilterValue(sExchSrvName) + "))";

                SearchResult result = searcher.FindOne();
                if (result == null)
                {
                    WriteToEventLog(EventLogEntryType.Error, VC_Utility.VCDBA_E_CSHARP_EXCHSERV_VERIFY_ERROR, sExchSrvName); 
                    Console.WriteLine("Unable to verify <" + sExchSrvName + "> as an existing Exchange server.");
                    return false;
                }

                // The storage-group search is rooted at the server's own distinguished name. A
                // storage group with the same name under a different server therefore does not
                // count.
                SearchResultCollection storageGroups = searchContainer(result.Properties["distinguishedName"][0].ToString(), "(&(objectCategory=msExchStorageGroup)(cn=" + EscapeLdapFilterValue(sStorageName) + "))");
                // An empty result is a failure. More than one match still counts as success.
                if (storageGroups.Count == 0)
                {
                    Log.WriteLogOnly(4, "CheckExchangeStorageGroupName VCDBA_E_CSHARP_SG_VERIFY_ERROR = " + sStorageName);
                    WriteToEventLog(EventLogEntryType.Error, VC_Utility.VCDBA_E_CSHARP_SG_VERIFY_ERROR, sStorageName); 
                    Console.WriteLine("Unable to find the specified storage group <" + sStorageName + "> in Active Directory.");
                    return false;
                }

            }
            catch (Exception)
            {
                // Unlike GetExchangeServerVersion, this catch discards the exception details and
                // prints only the generic message.
                WriteToEventLog(EventLogEntryType.Error, VC_Utility.VCDBA_E_CSHARP_ACCESSEXCH_ERROR, "Unable to get access to LDAP."); 
                Console.WriteLine("Unable to get access to LDAP.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds to aDrvList the folders used by the first storage group named sStorageName on the
        /// given server. These are its log folder and system folder, each with a trailing
        /// backslash, and the folder of every mailbox and public database file. The method reports
        /// nothing back to the caller. On any failure it logs or prints, returns, and leaves in the
        /// list whatever was already added.
        /// </summary>
        static void GetDriveListByExchangeStorageGroupName(String sExchSrvName, String sStorageName, ref ArrayList aDrvList)
        {
            try
            {
                DirectoryEntry root = new DirectoryEntry("LDAP://RootDSE");

                // The variable is reused for each path read below, not only the log file path.
                String sLogFileName = "";

                string str = root.Properties["configurationNamingContext"].Value.ToString();
                DirectoryEntry container = new DirectoryEntry("LDAP://" + str);
                DirectorySearcher searcher = new DirectorySearcher(container);
                searcher.Filter =
                    "(&(objectCategory=msExchExchangeServer)(objectClass=msExchExchangeServer)(cn=" + EscapeLdapFilterValue(sExchSrvName) + "))";

                // Server lookup, identical to the one in the two methods above.
                SearchResult result = searcher.FindOne();
                if (result == null)
                {
                    WriteToEventLog(EventLogEntryType.Error, VC_Utility.VCDBA_E_CSHARP_EXCHSERV_VERIFY_ERROR, sExchSrvName);
                    Console.WriteLine("Unable to verify <" + sExchSrvName + "> as an existing Exchange server.");
                    return;
                }

            	// The storage group is searched for only below the server's distinguished name, as
            	// in CheckExchangeStorageGroupName.
            	SearchResultCollection storageGroups = searchContainer(result.Properties["distinguishedName"][0].ToString(), "(&(objectCategory=msExchStorageGroup)(cn=" + EscapeLdapFilterValue(sStorageName) + "))");
				if (storageGroups.Count == 0)
				{
					Log.WriteLogOnly(4, "GetDriveListByExchangeStorageGroupName VCDBA_E_CSHARP_SG_VERIFY_ERROR = " + sStorageName);
					WriteToEventLog(EventLogEntryType.Error, VC_Utility.VCDBA_E_CSHARP_SG_VERIFY_ERROR, sStorageName); 
					Console.WriteLine("Unable to find the specified storage group <" + sStorageName + "> in Active Directory.");
					return;
				}
            
            
				// Only storageGroups[0] is used, even when the search matched several objects. A
				// missing attribute makes ToString throw and ends in the catch.
				sLogFileName = storageGroups[0].GetDirectoryEntry().Properties["msExchESEParamLogFilePath"].Value.ToString();
				// The trailing backslash is part of the stored string. "E:\Logs" is kept as
				// "E:\LOGS\", and the duplicate check only matches entries written the same way.
				sLogFileName += "\\";
		               
				// Callers share one list that holds each folder once, in upper case, and kept
				// sorted. The folder is compared upper case, so paths that differ only in letter
				// case count as the same folder. A previous call may have left its last add
				// unsorted, so the list is sorted before the first lookup.
				aDrvList.Sort();
				// BinarySearch returns a negative number when the value is absent. It uses the
				// default comparer, the same one Sort uses, so the two agree on order.
				if (aDrvList.BinarySearch(sLogFileName.ToUpper()) < 0)
					aDrvList.Add(sLogFileName.ToUpper());
                // Re-sorting right after the possible Add keeps the list ordered for the
                // BinarySearch on the system path two lines down. Without it, an appended entry
                // could hide a match.
                aDrvList.Sort();
                // The system path goes through the same add-once, upper-case, trailing-backslash
                // treatment as the log path.
                sLogFileName = storageGroups[0].GetDirectoryEntry().Properties["msExchESEParamSystemPath"].Value.ToString();
                sLogFileName += "\\";

                if (aDrvList.BinarySearch(sLogFileName.ToUpper()) < 0)
                    aDrvList.Add(sLogFileName.ToUpper());
                aDrvList.Sort();
            
            
				// get mailboxstorage lists
				SearchResultCollection mailboxStoreList = searchContainer(storageGroups[0].Properties["distinguishedName"][0].ToString(), "(&(objectCategory=msExchPrivateMDB))");
				// Each mailbox database under the storage group adds its folder, not its file. No
				// trailing backslash is added here.
				foreach(SearchResult s in mailboxStoreList)
				{
					sLogFileName = s.GetDirectoryEntry().Properties["msExchEDBFile"].Value.ToString();
					// For example, "E:\Data\Mailbox.edb" has its last backslash at index 7, so the
					// folder becomes "E:\Data" and is stored as "E:\DATA". A path with no
					// backslash gives -1, Substring throws, and the catch ends the method.
					int lastIndx = sLogFileName.LastIndexOf("\\");
					sLogFileName = sLogFileName.Substring(0, lastIndx); // get rid of the file name
					// The sort sits inside the loop because the previous iteration's Add appended
					// at the end, and BinarySearch needs a sorted list.
					aDrvList.Sort();
					if ( aDrvList.BinarySearch(sLogFileName.ToUpper()) < 0 )
						aDrvList.Add(sLogFileName.ToUpper());
					
					}
				// Public databases are handled exactly like mailbox databases. After the last Add
				// in this loop the list is not re-sorted, which is the case the Sort before the
				// first lookup deals with on the next call.
				SearchResultCollection publicStoreList = searchContainer(storageGroups[0].Properties["distinguishedName"][0].ToString(), "(&(objectCategory=msExchPublicMDB))");
				foreach(SearchResult s in publicStoreList)
				{
					sLogFileName = s.GetDirectoryEntry().Properties["msExchEDBFile"].Value.ToString();
					int lastIndx = sLogFileName.LastIndexOf("\\");
					sLogFileName = sLogFileName.Substring(0, lastIndx); // get rid of the file name
					aDrvList.Sort();
					if ( aDrvList.BinarySearch(sLogFileName.ToUpper()) < 0 )
					{
						aDrvList.Add(sLogFileName.ToUpper());
					}
				}

				}
            catch (Exception e)
            {
                // This catch covers directory bind errors, missing attributes and bad database
                // paths alike. It does not write the event log, and entries added before the
                // failure stay in aDrvList.
                Console.WriteLine("Unable to find verify the status of the specified storage group <" + sStorageName + ">. Please make sure the storage group is properly mounted and accessible.");
				Log.WriteLogOnly(4, "Unable to find verify the status of the specified storage group <" + sStorageName + "> - Exception: " + e.ToString());
                return;
            }
            
        }

        #endregion

        /// <summary>
        /// Accepts the remove command's arguments only when -s, -g and -t are present (checked
        /// through hasCommandLineArgNonDashParam) and the total token count matches exactly.
        /// Otherwise it prints the remove usage and returns false.
        /// </summary>
        private static bool CheckRemoveParameters(String[] args)
        {
            // This covers three flag-value pairs plus one more token, which in the usage line is
            // the command word: "remove -s A -g B -t 123" is 7 tokens.
            int iExpected = 7;

            if (!hasCommandLineArgNonDashParam(args, "-s") ||
                !hasCommandLineArgNonDashParam(args, "-g") ||
                !hasCommandLineArgNonDashParam(args, "-t"))
            {
                PrintRemoveUsage();
                return false;
            }

            // -nonotify is a bare flag with no value, so it adds one token. "remove -s A -g B -t
            // 123 -nonotify" must have 8.
            if (hasCommandLineArg(args, "-nonotify"))
            {
                iExpected += 1;
            }

            // The exact-length test rejects any unrecognized extra token, and any flag given
            // without its value.
            if (args.Length != iExpected)
            {
                PrintRemoveUsage();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the display command the same way as CheckRemoveParameters. Here -s and -g are
        /// required, and -nonotify, -h, -t and -inserv are optional.
        /// </summary>
        private static bool CheckDisplayParameters(String[] args)
        {
            // RMExch display <-s Exchangeserver> <-g storagegroup> [-t timestamp]
            int iExpected = 5;
            
            // Both required flags are checked before counting. A missing -s or -g fails even when
            // the total length happens to match.
            if (   !hasCommandLineArgNonDashParam(args, "-s") 
                || !hasCommandLineArgNonDashParam(args, "-g")
               )
            {
                PrintDisplayUsage();
                return false;
            }

            // Bare flag, one token.
            if (hasCommandLineArg(args, "-nonotify"))
			{
				iExpected += 1;
			}

            // Each optional flag with a value adds two tokens. "display -s A -g Z -t 123
            // -nonotify" gives 5 + 2 + 1 = 8.
            if (hasCommandLineArgNonDashParam(args, "-h"))
            {
                iExpected += 2;
            }

            if (hasCommandLineArgNonDashParam(args, "-t"))
            {
                iExpected += 2;
            }

            if (hasCommandLineArgNonDashParam(args, "-inserv"))
            {
                iExpected += 2;
            }

            // Any token not accounted for above makes the length differ, and the usage is printed.
            if (args.Length != iExpected)
            {
                PrintDisplayUsage();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reports whether the host answers one ICMP echo within 8000 ms. Any other reply status,
        /// and any exception (such as a name that cannot be resolved, or a null name), gives false.
        /// </summary>
        private static bool isPingable(String szServername)
        {
            try
            {
                Ping PingSender = new Ping();
                // Send blocks the calling thread for up to the 8-second timeout when the host does
                // not answer.
                PingReply ret = PingSender.Send(szServername, 8000);

				if ( ret.Status == IPStatus.Success )
				{
					return true;
				}
                return false;
            }
            catch (Exception)
            {
                // Errors are swallowed on purpose so that callers see only a yes or no answer.
                return false;
            }
        }

        /// <summary>
        /// The usage printers below write verbatim string literals. The leading newline after @" is
        /// printed, a doubled quote prints as one quote, and backslashes print as written rather
        /// than acting as escapes.
        /// </summary>
        private static void PrintUsage()
        {
            Console.WriteLine(@"
Usage:
      RMExch <command> [options] <arguments>

Command is one of the following:
      analyze
      backup
      create
      config
      deletebackup
      display
      listbackup
      mount
      policy
      portconfig
      peer
      rcstatus
      remove
      report
      repository
      reset
      restore
      unmount
      validate


Options:
      Specific for each command


arguments:
      Specific for each command

To see usage for each command:
      RMExch command ?

");
        }

        /// <summary>
        /// Prints the validate syntax. All three of -s, -g and -t are shown as required.
        /// </summary>
        private static void PrintValidateUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch validate <-s exchangeserver> <-g StorageGroup> <-t timestamp>

Options:
      -s Exchangeserver   Exchange Server for which timestamp belongs.
      -g storagegroup     Storage group for which timestamp belongs.
      -t timestamp        The already mounted timestamp for validation.


Example:

 The following command validates the exchange database on an already mounted timestamp.
      RMExch validate -s bottlenosed -g sg2 -t 020405162103 


");
        }

        /// <summary>
        /// Prints the verify syntax. Inside the verbatim literal, "c:\\Program Files" is printed
        /// with both backslashes, exactly as typed.
        /// </summary>
        private static void PrintVerifyUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch verify <-s exchange server> <-g storage group> <-bcd Bcd_path>

Options:
      -s ExchangeServer   Exchange server for which storage group belongs.
      -g storage group    The storage group to shadow copy.
      -bcd bcd_path       The backup component document path created by VSS.


Example:

      RMExch verify -s bottlenosed -g sg2 -bcd ""c:\\Program Files\ZENTETRA\Repository\BCD.xml"" 


");
        }

        /// <summary>
        /// Prints the create syntax and option rules, including which options cannot be combined.
        /// The text describes those rules; this method does not enforce them.
        /// </summary>
        private static void PrintCreateUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch create <-s exchange server> <-g storage group> [-active | -passive | -both] [-lcr] [-nc [-truncate]] [<-rc TargetServer> [-defer]]

Options:
      -s ExchangeServer   Exchange server for which storage group belongs.
      -g storage group    The storage group to shadow copy.
      -lcr                Take a snapshot at the lcr copy.
      -active             Optional - Take a snapshot of the active CCR node.  This is by default and does not need to be specified.
      -passive            Optional - Take a snapshot of the passive CCR node.
      -both               Optional - Take a snapshot of the passive CCR node and then the active CCR node. Cannot be used with -nc, -truncate or -rc option.
      -nc                 Optional - Skip the integrity check.  Not recommended.
      -truncate           Optional - Force truncation of log upon successful VC creation when -nc is used.
      -rc TargetServer    Optional - Indicates the virtual copy creation is for remote copy.
                          Specify target server to create virtual copy once remote copy completes.
      -defer              Optional - Defer the log truncation decision after the remote copy completes. Cannot be used with -nc or -truncate option.


Example:
      The following command will create a snapshot for the storage group sg2 on 
      exchange server bottlenosed.

              RMExch create -s bottlenosed -g sg2

      Use quotes ("""") for names that include spaces.

Example:
              RMExch create -s bottlenosed -g ""First storage group""



");
        }

        /// <summary>
        /// Prints the policy syntax. The text says -r is only meaningful together with -i.
        /// </summary>
        private static void PrintPolicyUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch policy <-s ExchangeServer> <-g StorageGroup> [-i MaxVCAllowed [-r]]

Options:
      -s ExchangeServer   Exchange server for which storage group belongs.
      -g StorageGroup     Storage group name.
      -i MaxVCAllowed     Optional - Set maximum number of virtual copies allowed for every storage group under
                          the specified server.
      -r                  Optional - Remove the oldest VC when number of VCs exceeds its limit.
                          Default is to retain the oldest one.

      This command will display current policy setting if exchange server is specified.



Example:
      The following command will display current number of virtual copies allowed for any storage group
      under the specified server.

              RMExch policy -s bottlenosed -g storageGroup

      The following command will change the maximum virtual copies allowed for any storage group
      under bottlenosed to 10 with removal of the oldest virtual copy.

              RMExch policy -s bottlenosed -g ""first storage group"" -i 10 -r



");
        }

        /// <summary>
        /// Prints the repository syntax. With no -a argument, the command is described as only
        /// displaying the current path.
        /// </summary>
        private static void PrintRepositoryUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch repository [-a AlterLocation]

Options:
      -a  AlterLocation  Alternative location for repository of Recovery Manager for Exchange product.

      Otherwise it will display current repository path if no argument is specified.



Example:
      The following command will change the respository location to ""e:\ZENTETRA Storage""

              RMExch repository -a ""e:\ZENTETRA Storage""


");
        }


        /// <summary>
        /// Prints the syntax for the command the text calls Bkxml, which takes only -s.
        /// </summary>
        private static void PrintShowBackupPathUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch Bkxml <-s exchangeserver>

Options:
      -s Exchangeserver   Exchange Server for which the backup is executed.

");
        }

        /// <summary>
        /// Prints the listbackup syntax, where -bs is the only optional argument.
        /// </summary>
        private static void PrintListBackupUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch listbackup <-s exchangeserver> [-bs backupserver]

Options:
      -s Exchangeserver   Exchange Server for which the backup is executed.
      -bs backupserver   Optional - List backups created on a secondary backup server.


Example:
      The following command will list the backups performed through Recovery Manager for bottlenosed.

             RMExch listbackup -s bottlenosed

      Use quotes ("""") where spaces are included.
");
        }

        /// <summary>
        /// Prints the deletebackup syntax. It requires the same -s, -g, -t trio as remove.
        /// </summary>
        private static void PrintDeleteUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch deletebackup <-s exchangeserver> <-g StorageGroup> <-t backuptimestamp>

Options:
      -s Exchangeserver   Exchange Server for which timestamp belongs.
      -g storagegroup     Storage group for which timestamp belongs.
      -t backuptimestamp  The backup timestamp to delete.


Example:
      The following command will do a delete a backup with the timestamp 020405162103

             RMExch deletebackup -s bottlenosed -g sg2 -t 020405162103

      Use quotes ("""") where spaces are included.
");
        }

        /// <summary>
        /// Printed by CheckRemoveParameters whenever the remove arguments fail its checks. The
        /// syntax shown is the 7-token form that method counts.
        /// </summary>
        private static void PrintRemoveUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch remove <-s ExchangeServer> <-g storagegroup> <-t timestamp>

Options:
      -s ExchangeServer   Exchange server for which storage group belongs.
      -g storagegroup     storage group for which timestamp belongs.
      -t timestamp        The timestamp for the Virtual Copy to remove.


Example:
      The following command will remove the virtual copy with timestamp 020405162103.

             RMExch remove -s bottlenosed -g sg2 -t 020405162103

      Use quotes ("""") where spaces are included.
");

        }

        /// <summary>
        /// Prints the backup syntax. The text describes -t and -defer as alternatives, with -mp
        /// ignored when the copy is already mounted.
        /// </summary>
        private static void PrintBackupUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch backup <-s ExchangeServer> <-g storagegroup> 
                   [-active|-passive] [-lcr] 
                   <-p policyName> <-d fullScheduleName> <-m masterServer> [-t timestamp]|[-defer] [-remove]

Options:
      -s ExchangeServer   Exchange server for which storage group belongs.
      -t timestamp        Optional - The timestamp for the Virtual Copy to backup, which can be mounted or unmounted.
      -g storagegroup     storage group for which timestamp belongs.
      -p policyName       NBU Policy name.
      -d fullScheduleName Name of schedule for a full backup.
      -m masterServer     NBU master server name.
      -remove             Optional - To remove the virtual copy after backup, use this flag.
      -defer              Optional - To defer the Exchange log truncation after the successful backup is confirmed in automatic creation.
      -mp ""mountpoint""    Optional - Quotation enclosed mount point, if you prefer to backup elsewhere besides default directory.
                          Full path is required.
                          Default is '<System Drive>:\3parsnapshot'.
                          If specified virtual copy is already mounted, this argument will be ignored.
      -lcr                Optional - Take the snapshot from the local continuous replication copy.
      -active             Optional - One step backup from the active CCR node (applies for CCR configurations only). This is by default and does not need to be specified.
      -passive            Optional - One step backup on the passive CCR node (applies for CCR configurations only).


Example:
      The following command will do a backup of virtual copy 020405162103 whose data has currently been mounted.

             RMExch backup -s bottlenosed -g sg2 -t 020405162103 -p test -d full -m bottlenosed

      Use quotes ("""") where spaces are included.

");

        }

        /// <summary>
        /// Prints two syntaxes for restore: one using a policy and master server, and one using
        /// -filecopy or -promote.
        /// </summary>
        private static void PrintRestoreUsage()
        {
            Console.WriteLine(@"
USAGE (Media Restore):
      RMExch restore <-s ExchangeServer> <-g storagegroup> <-t timestamp>
                   <-p policyName> <-m masterServer> [-a altLocation] [-src OrignalClientWithBackups]

Options:
      -s ExchangeServer   Exchange server for which storage group belongs.
      -g storagegroup     storage group for which timestamp belongs.
      -t timestamp        The timestamp for the Virtual Copy to restore.
      -p policyName       NBU Policy name.
      -m masterServer     NBU master server name.
      -a altLocation      Optional - Alternate restore location.
      -src OrignalClient  Optional - Specifies the client name to use for finding backups or archives
                          from which to restore files. The default is the current client name.



Example:
      The following command will do a restore of virtual copy 020405162103 to drive j:.

             RMExch restore -s bottlenosed -g sg2 -t 020405162103 -p test -m bottlenosed -a J: 


USAGE (Filecopy Restore and Volume Restore):
      RMExch restore <-s ExchangeServer> <-g storagegroup> <-t timestamp>
                   < -filecopy | -promote >

Options:
      -s ExchangeServer   Exchange server for which storage group belongs.
      -g storagegroup     storage group for which timestamp belongs.
      -t timestamp        The timestamp for the Virtual Copy to restore.
      -filecopy           
      -promote            



Example:
      The following command will do a filecopy restore of virtual copy 020405162103

             RMExch restore -s bottlenosed -g sg2 -t 020405162103 -filecopy

      The following command will do a volume restore of virtual copy 020405162103

             RMExch restore -s bottlenosed -g sg2 -t 020405162103 -promote

      Use quotes ("""") where spaces are included.

");

        }

        /// <summary>
        /// Prints the mount syntax. The text presents -h, with an optional -mp, and -expose as
        /// alternatives.
        /// </summary>
        private static void PrintMountUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch mount <-s exchangeserver> <-g StorageGroup> <-t timestamp> <-h hostname [-mp ""mountpoint""]>|<-expose InServHost> 

Options:
      -s Exchangeserver   Exchange Server for which timestamp belongs.
      -g storagegroup     Storage group for which timestamp belongs.
      -t timestamp        The timestamp for the snapshot to mount.
      -h host             Windows host name to mount the snapshot to. Host has to have Recovery Manager installed.
      -expose host        InServ defined Host name to expose the snapshot.
      -mp ""mountpoint""  Optional - Quotation enclosed mount point, if you prefer to mount the volume(s)
                          elsewhere besides default directory. Full path is required.
                          Default is to mount to '<System Drive>:\3parsnapshot'.


Example:
      The following command will mount the virtual copy 020405162103 to the directory d:\RMmount 

             RMExch mount -s bottlenosed -g sg2 -t 020405162103 -h bottlenosed -mp ""d:\RMmount""

      Use quotes ("""") for arguments that include spaces.

");

        }

        /// <summary>
        /// Prints the unmount syntax, where -h is optional.
        /// </summary>
        private static void PrintUnmountUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch unmount <-s exchangeServer> <-g storage group> <-t timestamp> [-h host name]

Options:
      -s Exchangeserver   Exchange Server for which timestamp belongs.
      -g storagegroup     Storage group for which timestamp belongs.
      -t timestamp        The timestamp for the snap shot to unmount.
      -h host             Optional - Host name to unmount the snapshot from. Host has to have Recovery Manager installed.


Example:
      The following command will unmount the virtual copy 020405162103.

             RMExch unmount -s bottlenosed -g sg2 -t 020405162103

      Use quotes ("""") for arguments that include spaces.

");

        }


        /// <summary>
        /// Prints the rollback syntax. The usage line shown has no command word before the options.
        /// </summary>
        private static void PrintRollbackUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch <-s exchangeServer> <-g storagegroup> <-t timestamp>

Options:
      -s Exchangeserver   Exchange Server for which timestamp belongs.
      -g storagegroup     Storage group to rollback.
      -t timestamp        The timestamp for the snapshot to rollback to.

");

        }

        /// <summary>
        /// Printed by CheckDisplayParameters whenever the display arguments fail its checks.
        /// </summary>
        private static void PrintDisplayUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch display <-s Exchangeserver> <-g storagegroup> [-h WindowsHost] [-inserv InservId]

Options:
      -s Exchangeserver Exchange server to list virtual copies.
      -g storagegroup   Storage group to list virtual copies.
      -t timestamp      Optional - Specify a timestamp to display more detail for that virtual copy.
      -h WindowsHost    Optional - Specify a Recovery Manager installed Windows host to query the information.
      -inserv InservId  Optional - InServ System Identifier

Example:
      The following command will display the virtual copies for Exchange server Alpha
      and storage group Zeta.

             RMExch display -s Alpha -g Zeta

      Use quotes ("""") for arguments that include spaces.

");

        }

        /// <summary>
        /// Prints the portconfig syntax. Leaving out -p is described as querying, and giving it as
        /// updating.
        /// </summary>
        private static void PrintPortconfigUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch portconfig <-h WindowsServer> [-p portnumber] 

Options:
      -h WindowsHost    Specify a Recovery Manager installed Windows host to list/configure the port setting.
      -p portnumber     Optional - if specified then the command will update the port used.
                        if not specified, then the command will show the current configuration.


Example:
      The following command will display the current port configuration for server Alpha.

             RMExch portconfig -h Alpha

      The following command will update the port configuration for server Alpha to 9950.
             RMExch portconfig -h Alpha -p 9950

");

        }

        /// <summary>
        /// Prints the createtimeoutconfig syntax. It reuses the -p flag, here for a number of
        /// minutes.
        /// </summary>
        private static void PrintCreateTimeoutconfigUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch createtimeoutconfig <-h WindowsServer> [-p CreateTimeoutMinutes] 

Options:
      -h WindowsHost    Specify a Recovery Manager installed Windows host to list/configure the port setting.
      -p CreateTimeoutMinutes     Optional - if specified then the command will update the time out used.
                        if not specified, then the command will show the current configuration.


Example:
      The following command will display the current time out interval for server Alpha.

             RMExch createtimeoutconfig -h Alpha

      The following command will update the time out interval for server Alpha to 60 minutes.
             RMExch createtimeoutconfig -h Alpha -p 60

");

        }

        /// <summary>
        /// Prints the two service forms, register and unregister. The text puts -u and -p together
        /// as an optional pair.
        /// </summary>
        private static void PrintServiceRegistrationUsage()
        {
            Console.WriteLine(@"
USAGE:
      Register and start a service:
        RMExch service <-register> <-n ServiceName> <-f ExePath> <-d DisplayName> [-u LogonName -p LogonPass]
      Unregister a service:
        RMExch service <-unregister> <-n ServiceName>

");

        }

        /// <summary>
        /// Prints the analyze syntax. Only -s and -g are needed.
        /// </summary>
        private static void PrintAnalyzeUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch analyze <-s exchange server> <-g storage group>

Options:
      -s ExchangeServer   Exchange server for which storage group belongs.
      -g storage group    The storage group of the virtual copy.


Example:
      The following command will analyze existing repository and output any out-of-sync information.

              RMExch analyze -s bottlenosed -g sg2

      Use quotes ("""") for names that include spaces.

Example:
              RMExch analyze -s bottlenosed -g ""First storage group""



");
        }

        /// <summary>
        /// Prints the two reset forms. The text says -t is only valid with "-opt status".
        /// </summary>
        private static void PrintResetUsage()
        {
            Console.WriteLine(@"
USAGE:
      To reset the Recovery Manager locking on remote Windows host: 
          RMExch reset <-s exchange server> <-g storage group> <-opt lock>
      To reset the mount status of a particular timestamp record: 
          RMExch reset <-s exchange server> <-g storage group> <-t timestamp> <-opt status>

Options:
      -s ExchangeServer   Exchange server for which storage group belongs.
      -g storage group    The storage group of the virtual copy.
      -t timestamp        Optional - The timestamp of the virtual copy. Requires <-opt status> option.
      -opt Option         The area to reset. Currently supported options are 'lock' and 'status'.

      NOTE: Reset status of a specific timestamp will force the removal of currently exposed vluns.
      'lock' option is only used to unlock exchange server from previous VC creation failure caused by unexpected termination.


Example:
      The following command will reset the existing mount status to available.

              RMExch reset -s bottlenosed -g sg2 -t 050106113456 -opt status

      Use quotes ("""") for names that include spaces.

Example:
              RMExch reset -s bottlenosed -g ""First storage group"" -t 050106113456 -opt status



");
        }

        /// <summary>
        /// Prints the rcstatus syntax, with a query form and an update form. The text notes that
        /// -update alone updates every record.
        /// </summary>
        private static void PrintRCStatusUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch rcstatus <-s exchange server> <-g storage group> <[-query]|[<-update> [<-t timestamp> <-ts RecordKeeper> <-status RCStatus>]]>

Options:
      -s ExchangeServer   Exchange server for which storage group belongs.
      -g storage group    The storage group of the virtual copy.
      -update             Update the status of RC history for a specific timestamp.
      -query              Query RC hsitory for specified storage group.
      -t timestamp        The timestamp of the virtual copy.
      -ts Record Keeper   The target host to update the RC status record.
      -status             The status to save in record.

      NOTE: -update option without timestamp and host will update all RC records from original target server.


Example:
      The following command will update the existing rcstatus history in specified host.

              RMExch rcstatus -s bottlenosed -g sg2 -update -t 050106113456 -ts Grampus -status Success

      Use quotes ("""") for names that include spaces.

Example:
              RMExch rcstatus -s bottlenosed -g ""First storage group"" -update -t 050106113456 -ts Grampus -status Success



");
        }

        /// <summary>
        /// Prints the report syntax. Both -h and -output are shown as required.
        /// </summary>
        private static void PrintReportUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch report <-h WindowsHost> <-output OutputDirectory>

Options:
      -h     WindowHost      Specify a Recovery Manager installed Windows host to run RMREPORT utility.
      -output OutputFolder   The full path folder to receive the generated report. 



Example:
      The following command will collect remote information related to RM activities.

              RMExch report -h Grampus -output c:\MyReport

      Use quotes ("""") for names that include spaces.

Example:
              RMExch report -h Grampus -output ""c:\My Daily Report""



");
        }

        /// <summary>
        /// Prints the restore syntax limited to the -filecopy and -promote forms. In its examples
        /// the mode flag comes before the other options.
        /// </summary>
        private static void PrintDirectRestoreUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch restore <-s ExchangeServer> <-g storagegroup> <-t timestamp>
                   <-filecopy | -promote>

Required Arguments:
      -s ExchangeServer     Exchange server for which storage group belongs.
      -g storagegroup       storage group for which timestamp belongs.
      -t timestamp          The timestamp for the Virtual Copy to restore.
      -promote | -filecopy  Designates a filecopy restore or a promote restore.

Options:



Example:
      The following command will do a filecopy restore of virtual copy 020405162103.

             RMExch restore -filecopy -s bottlenosed -g sg2 -t 020405162103


Example:
      The following command will do a promote restore of virtual copy 020405162103.

             RMExch restore -promote -s bottlenosed -g sg2 -t 020405162103

      Use quotes ("""") where spaces are included.
");
        }

        /// <summary>
        /// Prints the exchver syntax. It takes only the -s server name, which matches the single
        /// input GetExchangeServerVersion uses.
        /// </summary>
        private static void PrintExchangeVersionUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch exchver <-s exchange server>

Options:
      -s ExchangeServer   Exchange server to check for the version.



Example:
      The following command will output the version of the specified exchange server.

              RMExch exchver -s bottlenosed



");
        }

        /// <summary>
        /// Prints the config syntax for two settings. The text gives each setting's default and
        /// allowed range in minutes.
        /// </summary>
        private static void PrintConfigUsage()
        {
            Console.WriteLine(@"
USAGE:
      To change/query the timeout value for NetBackup initialization process detection:
          RMExch config <-h WindowsHost> <-bktmout [-min Minutes]>

      To change/query the monitoring interval for remote copy progress on target server:
          RMExch config <-h WindowsHost> <-rcintvl [-min Minutes]>


Options:
      -h        WindowsHost  Specify the Recovery Manager installed Windows host to change or query settings.
      -bktmout               Setup or inquiry for Backup process timeout value to confirm that NetBackup has
                             received the backup request. Default is 5 minutes. The timeout value has be within the 
                             range of 5-15 minutes.
      -min      Minutes      Optional - Number of minutes. 
      -rcintvl               Setup or inquiry for remote copy process monitoring interval. Default is 3 minutes.

                           The interval has be within the range of 3-15 minutes.

Example:
      The following command will change remote copy monitoring interval to 10 minutes.

              RMExch config -h Grampus -rcintvl -min 10




");
        }

        /// <summary>
        /// Prints the three peer forms: set with -bs, display, and clear.
        /// </summary>
        private static void PrintPeerUsage()
        {
            Console.WriteLine(@"
USAGE:
      RMExch peer <-bs peerserver>
                       or
      RMExch peer display
                       or
      RMExch peer clear

Example:
      The following command will make Beta the peer backup server.

             RMExch peer -bs Beta

      The following command will clear the backup server settings.

             RMExch peer clear

");
        }

    }
}
