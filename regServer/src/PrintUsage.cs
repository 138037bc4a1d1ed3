/*
 * Writes the help text for the tool as a whole and for each of its four commands (display, reg,
 * rescan and unreg) to the console. Each method prints one fixed block and then ends the process
 * with exit code 1, so a call never returns to its caller. Main depends on this when it shows the
 * general usage for an empty or unknown command and then goes on to read args[0].
 */
using System;

namespace regServer
{
    class PrintUsage
    {
        /// <summary>
        /// Lists the four command words that Main compares against, case-sensitively, plus one
        /// registration example and the advice to quote names that contain spaces.
        /// </summary>
        public static void PrintGeneralUsage()
        {
            System.Console.WriteLine("\nUSAGE:\n      RmExchReg <Command>\n\nCommand is one of the following:\n      display   Display registration information.\n      reg       Add new registration entry.\n      rescan    Reload the properties of the registered entries.\n      unreg     Remove a registered entry.\n\nExample:\n      The following command will register a specific storage group.\n\n             RmExchReg reg -s exchsrv01 -g sg2\n\n      Use quotes (\"\") where spaces are included.\n");
            // Exit code 1 tells the calling shell there was a usage error. Because the process
            // stops here, no caller needs a path for continuing after this call.
            System.Environment.Exit(1);
        }
        public static void PrintDisplayUsage()
        {
            System.Console.WriteLine("\nUSAGE:\n      RmExchReg display [<-s ExchangeServer>]\n\nCommand:\n      -s ExchangeServer   Optional - Specify exchange server to display information.\n\nIf -s option is not given, all entries will be displayed.\nExample:\n      The following command will display all registered storage group under the specified exchange server.\n\n             RmExchReg display -s exchsrv01\n\n");
            System.Environment.Exit(1);
        }
        public static void PrintRegisterUsage()
        {
            // Documents the -g forms that Main handles: '*' is stored as the all-groups marker
            // '_', and a ':'-separated list is split and registered one group at a time.
            System.Console.WriteLine("\nUSAGE:\n      RmExchReg reg <-s ExchangeServer> <-g StorageGroup:...>\n\nCommand:\n      -s ExchangeServer   Specify exchange server to register.\n      -g StorageGroup     Specify storage group that belongs to the server.\n                          User can specify '*' to register all accessible storage\n                          groups that belongs to the server. To register multiple storage\n                           groups at the same time, separate the storage group name with a ':'.\n                           Use quotes (\"\") where spaces are included in the storage group name.\n\n\nExample:\n      The following command will register all storage group under the specified exchange server.\n\n             RmExchReg reg -s exchsrv01 -g *\n\n      The following command will register a single storage group under the specified exchange server.\n\n             RmExchReg reg -s exchsrv01 -g \"First Storage Group\"\n\n      The following command will register a list of storage groups under the specified exchange server.\n\n             RmExchReg reg -s exchsrv01 -g SG2:\"First Storage Group\":\"Second Storage Group\"\n\n");
            System.Environment.Exit(1);
        }
        public static void PrintUnregisterUsage()
        {
            // With -xml, Main deletes only the server's ServerInfo.xml and leaves the properties
            // file unchanged. Without -g, every entry of the server is removed.
            System.Console.WriteLine("\nUSAGE:\n      RmExchReg unreg <-s ExchangeServer> [-g StorageGroup]|[-xml]\n\nCommand:\n      -s ExchangeServer   Specify exchange server.\n      -g StorageGroup     Optional - Specify the storage group to be unreqistered.\n      -xml                Optional - Only remove xml file that contains Exchange server information.\n\n\nExample:\n      The following command will unregister all storage group under the Exchange server.\n\n             RmExchReg unreg -s exchsrv01\n\n");
            System.Environment.Exit(1);
        }
        public static void PrintRescanUsage()
        {
            // -all has an effect only together with -verb, because Main checks it only inside the
            // -verb branch.
            System.Console.WriteLine("\nUSAGE:\n      RmExchReg rescan [-s ExchangeServer] [-verb [-all]]\n\nCommand:\n      -s ExchangeServer   Optional - Specify exchange server to rescan.\n      -verb               Optional - Only output to console screen.\n      -all                Optional - Show all available Exchange server on the network.\n\n\nExample:\n      The following command will rescan the properties of all registered entries.\n\n             RmExchReg rescan\n\n      The following command will rescan the properties of a specific exchange server.\n\n             RmExchReg rescan  -s ExchangeServer\n\n");
            System.Environment.Exit(1);
        }
    }
}
