/*
 * Command-line entry point that dispatches on args[0] to display, reg, rescan or unreg and prints
 * the general usage for anything else. Each command loads the properties file into one
 * PropertiesContent: display, reg and unreg do so after their parameter check, and rescan before
 * it. Checks such as IsIncludeAll and IsExist read that in-memory snapshot, while AddProperties
 * and DeleteProperties change the file on disk, so the checks in a run see the file as it was at
 * start. The rescan and unreg commands build repository paths from the RepPath value in
 * HKEY_LOCAL_MACHINE and hand them to ExchangeInfo. Failures end with exit code 1.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.Win32;

namespace regServer
{
    class regServer
    {
        static void Main(string[] args)
        {
            String sEventLogName = "";
            PropertiesContent vcdbaConfFile = new PropertiesContent();

            // PrintGeneralUsage exits the process, so args[0] below is never read from an empty
            // array.
            if (args.Length == 0)
            {
                PrintUsage.PrintGeneralUsage();
            }

            String szMethod = args[0];
            // Command words are matched case-sensitively, so "Display" reaches the general usage.
            if (szMethod.CompareTo("display") == 0)
            {
                CheckParameter.CheckDisplayParameters(args);

                vcdbaConfFile.ReadProperties();

                if (CheckParameter.hasCommandLineArg(args, "-s"))
                {
                    String szExchangeName = CheckParameter.getCommandLineArg(args, "-s");
                    vcdbaConfFile.PrintProperties(szExchangeName);
                }
                else
                {
                    // Display all in property file
                    vcdbaConfFile.PrintProperties("*");
                }
            }
            else if (szMethod.CompareTo("reg") == 0)
            {
                CheckParameter.CheckRegisterParameters(args);

                // Read file and remove duplicated entries and optionally add new entries.
                vcdbaConfFile.ReadProperties();

                String szExchangeServer = CheckParameter.getCommandLineArg(args, "-s");
                String szStorageGroup = CheckParameter.getCommandLineArg(args, "-g");

                // A server registered with '*' has the '_' marker. Any further reg for it is
                // refused with exit 1, even another '*', until unreg removes the marker.
                if (vcdbaConfFile.IsIncludeAll(szExchangeServer))
                {
                    System.Console.WriteLine("The Exchange server is set to include all storage groups. Please remove the all inclusive entry from list before adding individual entry.");
                    System.Environment.Exit(1);
                }

                // '*' is stored as the group '_', which the other methods treat as all groups.
                if (szStorageGroup.CompareTo("*") == 0)
                {
                    if (!vcdbaConfFile.AddProperties(szExchangeServer, "_"))
                    {
                        System.Console.WriteLine("Failed to register new entry");
                        System.Environment.Exit(1);
                    }
                }
                else
                {
                    // Example: the shell passes -g SG2:"First SG" as "SG2:First SG", which splits
                    // into "SG2" and "First SG", each added as its own line. A failure exits at
                    // once and keeps the groups already written.
                    Array aryStorageGroups = szStorageGroup.Split(':');
                    for (int i = 0; i < aryStorageGroups.Length; i++)
                    {
                        if (!vcdbaConfFile.AddProperties(szExchangeServer, aryStorageGroups.GetValue(i).ToString()))
                        {
                            System.Console.WriteLine("Failed to register new entry");
                            System.Environment.Exit(1);
                        }
                    }
                }
            }
            else if (szMethod.CompareTo("rescan") == 0)
            {
                ArrayList arrayOfServerNames = new ArrayList();

                // Read file 
                vcdbaConfFile.ReadProperties();

                CheckParameter.CheckRescanParameters(args);

                // "Repository\\" is appended directly to RepPath, so the registry value has to end
                // with a backslash to give a valid directory.
                String szRepositoryPath = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange",
                                                              "RepPath", null);
                szRepositoryPath = szRepositoryPath + "Repository\\";
                ExchangeInfo wkExchangeInfo = new ExchangeInfo();
                wkExchangeInfo.SetRepositoryPath(szRepositoryPath);
                
                
                // A server given with -s takes precedence over -verb and -all. The second argument
                // to QueryExchangeInfo is true in the branches that output to the console and
                // false in the branch that writes to file.
                if (CheckParameter.hasCommandLineArgNonDashParam(args, "-s"))
                {
                    // Rescan specified exchange server
                    if (!wkExchangeInfo.QueryExchangeInfo(CheckParameter.getCommandLineArg(args, "-s"), false))
                    {
                        System.Environment.Exit(1);
                    }
                }
                else if (CheckParameter.hasCommandLineArg(args, "-verb"))
                {
                    // Rescan and display to console output
                    if (CheckParameter.hasCommandLineArg(args, "-all"))
                    {
                        // Get all Exchange server names under current forest
                        if (!wkExchangeInfo.QueryExchangeInfo(null, true))
                        {
                            System.Environment.Exit(1);
                        }
                    }
                    else
                    {
                        // scan all registered exchange servers
                        vcdbaConfFile.GetPropertyNames(ref arrayOfServerNames);
                        // A failure here is reported for that server and the loop goes on, while
                        // the single-server branch exits with 1.
                        for (int i = 0; i < arrayOfServerNames.Count; i++)
                        {
                            if (!wkExchangeInfo.QueryExchangeInfo(arrayOfServerNames[i].ToString(), true))
                            {
                                System.Console.WriteLine("Failed to query property of " + arrayOfServerNames[i].ToString());
                            }
                        }
                    }
                }
                else
                {
                    // Rescan all and write into file
                    vcdbaConfFile.GetPropertyNames(ref arrayOfServerNames);
                    for (int i = 0; i < arrayOfServerNames.Count; i++)
                    {
                        // The result is ignored: a failing server neither stops the loop nor
                        // changes the exit code.
                        wkExchangeInfo.QueryExchangeInfo(arrayOfServerNames[i].ToString(), false);
                    }
                }
            }
            else if (szMethod.CompareTo("unreg") == 0)
            {
                CheckParameter.CheckUnregisterParameters(args);
                
                String szExchangeServer = CheckParameter.getCommandLineArg(args, "-s");
                // Unlike rescan, RepPath is kept as read here, and "Repository\\" is appended at
                // each use.
                String szMgmtPath = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZENTETRA\RM_Exchange",
                                                              "RepPath", null);

                vcdbaConfFile.ReadProperties();
                
                if (!CheckParameter.hasCommandLineArg(args, "-xml"))
                {
                    // Remove from property file
                
                    String szStorageGroup = CheckParameter.getCommandLineArg(args, "-g");
                    // A missing -g, or '*', removes every line of the server, including '_', and
                    // then removes its ServerInfo.xml.
                    if (szStorageGroup == null || szStorageGroup.CompareTo("*") == 0)
                    {
                        // Clean up all entries
                        vcdbaConfFile.DeleteProperties(szExchangeServer, "");
                        // Remove XML file
                        if (File.Exists(szMgmtPath+"Repository\\" + szExchangeServer + "\\ServerInfo.xml"))
                        {
                            File.Delete(szMgmtPath+"Repository\\" + szExchangeServer + "\\ServerInfo.xml");
                        }
                    }
                    else
                    {
                        // Removing one group from an all-groups registration replaces '_' with one
                        // line for each other group the server reports now. Example: the server
                        // reports SG1, SG2 and SG3, and "-g sg2" deletes '_' and adds SG1 and SG3.
                        if (vcdbaConfFile.IsIncludeAll(szExchangeServer))
                        {
                            // If this is an all inclusive entry, remove it and register the remaining storage groups.
                            ExchangeInfo wkExchInfo = new ExchangeInfo();
                            wkExchInfo.SetRepositoryPath(szMgmtPath + "Repository\\");
                            ArrayList arySGList = new ArrayList();
                            if (wkExchInfo.QueryStorageGroupList(szExchangeServer, ref arySGList))
                            {
                                // '_' is deleted only after the query succeeds, so a failed query
                                // leaves the registration as it was.
                                vcdbaConfFile.DeleteProperties(szExchangeServer, "_");

                                for (int i = 0; i < arySGList.Count; i++)
                                {
                                    // The match ignores case. If -g names a group that the server
                                    // doesn't report, every reported group is registered on its
                                    // own line.
                                    if (arySGList[i].ToString().ToUpper().CompareTo(szStorageGroup.ToUpper()) != 0)
                                    {
                                        if (!vcdbaConfFile.AddProperties(szExchangeServer, arySGList[i].ToString()))
                                        {
                                            System.Console.WriteLine("Failed to register new entry");
                                            System.Environment.Exit(1);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                System.Console.WriteLine("Failed to query storage group information.");
                                System.Environment.Exit(1);
                            }
                        }
                        else if (!vcdbaConfFile.IsExist(szExchangeServer, szStorageGroup))
                        {
                            System.Console.WriteLine("Selected storage group is not a registered entry."); 
                            System.Environment.Exit(1);
                        }
                        else
                        {
                            // Removes only the line whose value matches SERVER._.GROUP exactly.
                            // Other groups of the same server stay.
                            vcdbaConfFile.DeleteProperties(szExchangeServer, szStorageGroup);
                        }

                    }
                    
                }
                else
                {
                    // Remove XML file
                    if (File.Exists(szMgmtPath + "Repository\\" + szExchangeServer + "\\ServerInfo.xml"))
                    {
                        File.Delete(szMgmtPath + "Repository\\" + szExchangeServer + "\\ServerInfo.xml");
                    }
                }

            }
            else
            {
                // An unknown command word exits through the general usage with code 1.
                PrintUsage.PrintGeneralUsage();
            }

        }
    }
}
