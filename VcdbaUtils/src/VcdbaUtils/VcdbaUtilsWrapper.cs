namespace VcdbaUtils
{
    /// <summary>
    /// Serializable type with no state of its own.
    /// </summary>
    [System.Serializable]
    public class VcdbaUtilsWrapper
    {
        public VcdbaUtilsWrapper()
        {
        }

        /// <summary>
        /// Adds each registration of the user's vcdbaExchange.properties as "SERVER:GROUP", "_"
        /// standing for all groups of the server; false when there is none to read.
        /// </summary>
        public bool GetServerRegistrationInfo(System.Collections.ArrayList arrServerReg)
        {
            string szPropertyFile = System.Environment.GetEnvironmentVariable("USERPROFILE") + "\\vcdbaExchange.properties";
            if (!System.IO.File.Exists(szPropertyFile))
                return false;
            foreach (string sLine in System.IO.File.ReadAllLines(szPropertyFile))
            {
                int iEqual = sLine.LastIndexOf("=");
                int iEndMark = sLine.LastIndexOf("._.");
                if (sLine.StartsWith("register.servers.name.") && iEqual > 0 && iEndMark > iEqual)
                    arrServerReg.Add(sLine.Substring(iEqual + 1, iEndMark - iEqual - 1) + ":" + sLine.Substring(iEndMark + 3));
            }
            return arrServerReg.Count > 0;
        }
    }
}
