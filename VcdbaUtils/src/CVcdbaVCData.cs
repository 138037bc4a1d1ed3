using System;

/// <summary>
/// Describes one virtual copy as two volume sets, VC1 and VC2, with matching fields; Dispose
/// releases nothing.
/// </summary>
public class CVcdbaVCData
{
    #region VC1 details:
    public String Name;                     // VC name
    public String FileType;                 // (Database( | Log Files) | StreamingDatabase | Checkpoint Files)
    public string OriginHost;               // Exchange server computer name
    public int InServSerial;                // inServ serial number
    public String VCMountHost;              // Exchange server computer name
    public String VCStatus;                 // (Local(active) | Prepared | PreExchange | PostExchange | Complete | Expired)
    public String BkupMechanism;
    public String BkupType;                 // (Full/Differential/Incremental
    public String BkupMountStatus;
    public String LogFilePrefix;
    public String VV1Name;                  // vv name (system/Clone)
    public String VV1Type;                  // (system/Clone )
    // VRAID2 system, RAID 5 Clone
    public String VV1Path;                  // vv path
    public String VV1VVid;                  // vv id (AB-BA to some-wwn.AB-BA) or (AB-BA)
    // vv virtual copy
    public String VV1MountPoint;            // For database or log VCs, this is the Exchange
    // file or folder mount point
    // ("k:\MDBDATA" | "k:\LOGDATA")
    // For streaming VC, this is streaming file path
    // for data ("k:\SGDATA\xxx.stm") and associated 
    // log ("k:\LOGDATA\yyy.stm")
    public String VV1Mountpath;             // clone location path where Exchange store files
    // are accessed to run online recovery

    public String SV1name;                  // snapshot (virtual copy)'s base VV name (system)
    /// <summary>
    /// Zero unless assigned, so an unset LUN number reads as 0.
    /// </summary>
    public int SV1LunNbr;                   // lun number for system on SAN switch
    public String SnapshotID1;
    #endregion

    #region VC2 details:
    /// <summary>
    /// The second set mirrors VC1 and stays null or zero when unused.
    /// </summary>
    public String VV2Name;                  // vv name (system/Clone)
    public String VV2Type;                  // (system/Clone )
    public String VV2Path;                  // vv path
    public String VV2VVid;                  // vv id (AB-BA to some-wwn.AB-BA)
    public String VV2MountPoint;            // k:
    public String VV2Mountpath;
    public String SV2name;                  // snapshot (virtual copy) name (system)
    public String SnapType;                 // General (primary to primary) | Clone (primary to backup)
    public int SV2LunNbr;                   // lun number for system on SAN switch
    public String SnapshotID2;
    #endregion

    public CVcdbaVCData()
    {
    }
    public void Dispose()
    {
        System.GC.SuppressFinalize(this);
    }
};
