/*
 * Plain value-type records for handing Exchange server, database and storage group details to COM
 * callers, with every string field marshaled as a BSTR. All of them are marked serializable, and
 * they hold data only, with no behaviour.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System;
using System.Runtime.InteropServices;

namespace EMSAssembly
{
    #region Structures 
    // STRUCTURES
    [Serializable]
    public struct structExchangeServer
    {
        /// <summary>
        /// Each string field in these structs marshals as a BSTR, the length-prefixed COM string
        /// type, rather than as a plain C string.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string name;
        [MarshalAs(UnmanagedType.BStr)]
        public string surname;
        /// <summary>
        /// Marshals as a 32-bit signed integer, the only non-string field in any of these structs.
        /// </summary>
        public Int32 age;
    }

    /// <summary>
    /// Unlike structExchangeServer, this struct and the two after it are explicitly exposed to COM.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public struct structMailboxDatabase
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string name;
        [MarshalAs(UnmanagedType.BStr)]
        public string databasefilepath;
        [MarshalAs(UnmanagedType.BStr)]
        public string systemfilepath;
        [MarshalAs(UnmanagedType.BStr)]
        public string rep_databasefilepath;
        [MarshalAs(UnmanagedType.BStr)]
        public string status;
        [MarshalAs(UnmanagedType.BStr)]
        public string haslocalcopy;
    }

    /// <summary>
    /// Has the same fields, in the same order, as structMailboxDatabase, but COM callers see it as
    /// a separate type.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public struct structPublicFolderDatabase
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string name;
        [MarshalAs(UnmanagedType.BStr)]
        public string databasefilepath;
        [MarshalAs(UnmanagedType.BStr)]
        public string systemfilepath;
        [MarshalAs(UnmanagedType.BStr)]
        public string rep_databasefilepath;
        [MarshalAs(UnmanagedType.BStr)]
        public string status;
        [MarshalAs(UnmanagedType.BStr)]
        public string haslocalcopy;
    }

    [Serializable]
    [ComVisible(true)]
    public struct structStorageGroup
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string name;
        [MarshalAs(UnmanagedType.BStr)]
        public string logfileinfo;
        [MarshalAs(UnmanagedType.BStr)]
        public string systemfileinfo;
        [MarshalAs(UnmanagedType.BStr)]
        public string logfileprefix;
        [MarshalAs(UnmanagedType.BStr)]
        public string rep_logfileinfo;
        [MarshalAs(UnmanagedType.BStr)]
        public string rep_systemfileinfo;
        /// <summary>
        /// Like haslocalcopy in the database structs, this flag is carried as a string rather than
        /// a Boolean.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string replicated;
    }
    #endregion
}
