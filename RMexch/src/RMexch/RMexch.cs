/*
 * Shared constants and static state for the partial RMexch class: registry paths, event names, a
 * server configuration file name, an event-log source, and process, timing and wait-handle fields.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

using System.Xml.XPath;
namespace RMexch
{
    internal partial class RMexch
    {
        /// <summary>
        /// Windows registry key names are case-insensitive, so "zentetra" here and "ZENTETRA" in
        /// cszRM_KEY name the same vendor key.
        /// </summary>
        const string cszPORTKEY = @"SOFTWARE\zentetra\RM_Exchange\Port";
        const string cszTIMEOUTKEY = @"SOFTWARE\zentetra\RM_Exchange\CreateTimeout";
        const string cszRM_KEY = @"Software\ZENTETRA\RM_Exchange";
        const string cszREADY = @"ZENTETRAReady";
        const string cszFAIL = @"ZENTETRAFail";
        const string cszSERVERCONFIGFILE = @"ServerConfig.xml";
        const string EXCH_MSG_SRC = "3PARRMEXCH";
        const string cszWAITMSG = "The server you are running an RME command on has another RME command running.  Please wait until that is finished.";
        const int cnWAITRC = -70;
        static ProcessStartInfo startinfo;
        static DateTime starttime;
        static DateTime exittime;
        static TimeSpan processtime;
        static Process vcdba;
        public static EventWaitHandle[] ewh;
        static string szRepLoc = string.Empty;
        static string szHWPRVLoc = string.Empty;
        /// <summary>
        /// Created once when the type initializes and shared by all code in this class.
        /// </summary>
        static EventLog eAppLog = new EventLog();
    }
}
