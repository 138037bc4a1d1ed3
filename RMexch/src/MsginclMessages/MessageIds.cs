/*
 * Defines the numeric identifiers for event and status messages, as unsigned 32-bit constants
 * grouped by prefix. Each identifier packs a severity in its top two bits, a facility in bits 27
 * to 16 and a message code in the low 16 bits. The FACILITY_RM_ and STATUS_SEVERITY_ constants at
 * the top hold the values that fill those fields, and the rest are complete identifiers. The class
 * holds no state and no methods; callers read its constants directly.
 */
using System;

#pragma warning disable 1591  // disable warnings for undocumented publics

namespace MsginclMessages {
  /// <summary>
  /// Internal, so these constants are visible only inside this assembly even though each is public.
  /// Every value is a C# const, so the compiler copies it into each place that uses it rather than
  /// reading it at run time; a changed value takes effect only where that code is rebuilt. UInt32
  /// is needed because identifiers whose top bit is set, such as 0xC30313BA, are above
  /// Int32.MaxValue, and a literal of that size would not convert to an Int32 const.
  /// </summary>
  internal class MessageIds {
    /// <summary>
    /// The facility values occupy bits 27 to 16 of every identifier below except
    /// VSS3PAR_EVENTLOG_INFO_ATL_MESSAGE. Masking (id &gt;&gt; 16) &amp; 0xFFF recovers the
    /// facility; for 0xC30313BA, 0xC303 &amp; 0xFFF gives 0x302 + 1 = 0x303, which is
    /// FACILITY_RM_PROV. In this class the VSS3PAR_ identifiers carry 0x303, the RMSQL_ ones 0x302
    /// and the RM_ ones 0x304.
    /// </summary>
    public const UInt32 FACILITY_RM_SQL = 0x302;
    public const UInt32 FACILITY_RM_PROV = 0x303;
    /// <summary>
    /// Both the VCDBA_ identifiers and the RME_ identifiers carry facility 0x301. Their low 16-bit
    /// codes therefore share one numbering space. A new code under this facility must avoid both
    /// the 0x0BB9 to 0x0D09 range and the 0x13ED to 0x1537 range that are already in use, or the
    /// two identifiers would become equal.
    /// </summary>
    public const UInt32 FACILITY_RM_EXCH = 0x301;
    public const UInt32 FACILITY_RM_COMMON = 0x304;
    /// <summary>
    /// The severity values sit in the top two bits, so (id &gt;&gt; 30) &amp; 0x3 recovers them.
    /// The leading hex digit shows the severity at a glance: 0xC means error (3), 0x8 means warning
    /// (2) and 0x4 means informational (1). A seven-digit value such as 0x3031388 has its top bits
    /// at zero, which means success (0).
    /// </summary>
    public const UInt32 STATUS_SEVERITY_WARNING = 0x2;
    public const UInt32 STATUS_SEVERITY_SUCCESS = 0x0;
    public const UInt32 STATUS_SEVERITY_INFORMATIONAL = 0x1;
    public const UInt32 STATUS_SEVERITY_ERROR = 0x3;
    /// <summary>
    /// Every field of this identifier is zero: success severity, no facility and code 0. It
    /// therefore belongs to none of the FACILITY_RM_ groups below.
    /// </summary>
    public const UInt32 VSS3PAR_EVENTLOG_INFO_ATL_MESSAGE = 0x0;
    /// <summary>
    /// Worked split of this identifier: 0x03031388 has top bits 00, which is success; bits 27 to 16
    /// give 0x303, which is FACILITY_RM_PROV; the low word is 0x1388, which is 5000. The VSS3PAR_
    /// codes in this block run upward from there.
    /// </summary>
    public const UInt32 VSS3PAR_INFO_ONLOAD = 0x3031388;
    public const UInt32 VSS3PAR_INFO_UNLOAD = 0x3031389;
    public const UInt32 VSS3PAR_INFO_ENDPREPARE = 0x303139C;
    /// <summary>
    /// The leading 0x8 puts this identifier at warning severity, while the facility and code fields
    /// continue the 0x303 and 0x139x numbering of its neighbours.
    /// </summary>
    public const UInt32 VSS3PAR_WARN_READONLYVOL = 0x8303139D;
    /// <summary>
    /// Its top bits are 10, so this identifier encodes warning severity, the same as
    /// VSS3PAR_WARN_READONLYVOL. It does not encode the success severity of the other VSS3PAR_INFO_
    /// entries.
    /// </summary>
    public const UInt32 VSS3PAR_INFO_SERVICEMSG = 0x8303139E;
    public const UInt32 VSS3PAR_INFO_SNAP_CREATE = 0x30313B0;
    public const UInt32 VSS3PAR_INFO_CLI_EXEC = 0x30313B1;
    public const UInt32 VSS3PAR_INFO_SNAPVOL_CREATE = 0x30313B2;
    public const UInt32 VSS3PAR_INFO_SNAPVOL_REMOVE = 0x30313B3;
    /// <summary>
    /// The error entries of this group start here, at code 0x13BA. Splitting 0xC30313BA gives
    /// severity 3, facility 0x303 and code 0x13BA. Codes are not contiguous: 0x13C4 does not appear
    /// between VSS3PAR_ERROR_SYSTEM and VSS3PAR_ERROR_SCSI_INQUIRY.
    /// </summary>
    public const UInt32 VSS3PAR_ERROR_SNAP_FEATURE_UNSUPPORT = 0xC30313BA;
    public const UInt32 VSS3PAR_ERROR_SNAP_EXCEED = 0xC30313BB;
    public const UInt32 VSS3PAR_ERROR_ALLOCATEMEM = 0xC30313BC;
    public const UInt32 VSS3PAR_ERROR_CLI_SETUP = 0xC30313BD;
    public const UInt32 VSS3PAR_ERROR_CLI_EXEC = 0xC30313BE;
    public const UInt32 VSS3PAR_ERROR_INVALID_TOKEN = 0xC30313BF;
    public const UInt32 VSS3PAR_ERROR_FILE_OPEN_MAP = 0xC30313C0;
    public const UInt32 VSS3PAR_ERROR_FILE_OPEN = 0xC30313C1;
    public const UInt32 VSS3PAR_ERROR_FILE_CREATE = 0xC30313C2;
    public const UInt32 VSS3PAR_ERROR_SYSTEM = 0xC30313C3;
    /// <summary>
    /// Code 0x13C5 follows 0x13C3 of VSS3PAR_ERROR_SYSTEM, so 0x13C4 is left unused under facility
    /// 0x303.
    /// </summary>
    public const UInt32 VSS3PAR_ERROR_SCSI_INQUIRY = 0xC30313C5;
    public const UInt32 VSS3PAR_ERROR_REGISTERVAL_QUERY = 0xC30313C6;
    public const UInt32 VSS3PAR_ERROR_REGISTERKEY_QUERY = 0xC30313C7;
    public const UInt32 VSS3PAR_ERROR_REGISTER_OPEN = 0xC30313C8;
    public const UInt32 VSS3PAR_ERROR_LUN_NOT_SUPPORT = 0xC30313C9;
    public const UInt32 VSS3PAR_ERROR_LUN_NOT_IDENTIFIED = 0xC30313CA;
    public const UInt32 VSS3PAR_ERROR_LUN_NOT_IDENTIFIED2 = 0xC30313CB;
    public const UInt32 VSS3PAR_ERROR_NULL_DEV = 0xC30313CC;
    public const UInt32 VSS3PAR_ERROR_DEV_IOCTL = 0xC30313CD;
    public const UInt32 VSS3PAR_ERROR_SNAP_INFO = 0xC30313CE;
    public const UInt32 VSS3PAR_ERROR_SNAP_SETID = 0xC30313CF;
    public const UInt32 VSS3PAR_ERROR_ROUTINE_ORDER = 0xC30313D0;
    public const UInt32 VSS3PAR_ERROR_CLI_INSTALL = 0xC30313D1;
    public const UInt32 VSS3PAR_ERROR_ENV_SETUP = 0xC30313D2;
    /// <summary>
    /// The VCDBA_ identifiers use facility 0x301 and codes that start at 0x13ED, which is 5101.
    /// Those codes sit above the RME_ codes, which also use facility 0x301, so the two groups keep
    /// distinct values.
    /// </summary>
    public const UInt32 VCDBA_VSS_E_WRITERERROR_INCONSISTENTSNAPSHOT = 0xC30113ED;
    public const UInt32 VCDBA_VSS_E_WRITERERROR_OUTOFRESOURCES = 0xC30113EE;
    public const UInt32 VCDBA_VSS_E_WRITERERROR_TIMEOUT = 0xC30113EF;
    public const UInt32 VCDBA_VSS_E_WRITERERROR_RETRYABLE = 0xC30113F0;
    public const UInt32 VCDBA_VSS_E_WRITERERROR_NONRETRYABLE = 0xC30113F1;
    public const UInt32 VCDBA_VSS_E_WRITER_NOT_RESPONDING = 0xC30113F2;
    public const UInt32 VCDBA_VSS_E_BAD_STATE = 0xC30113F3;
    public const UInt32 VCDBA_VSS_E_WRITER_INFRASTRUCTURE = 0xC30113F4;
    public const UInt32 VCDBA_VSS_E_WRITER_ALREADY_SUBSCRIBED = 0xC30113F5;
    public const UInt32 VCDBA_VSS_E_PROVIDER_ALREADY_REGISTERED = 0xC30113F6;
    public const UInt32 VCDBA_VSS_E_PROVIDER_NOT_REGISTERED = 0xC30113F7;
    public const UInt32 VCDBA_VSS_E_PROVIDER_VETO = 0xC30113F8;
    public const UInt32 VCDBA_VSS_E_PROVIDER_IN_USE = 0xC30113F9;
    public const UInt32 VCDBA_VSS_E_OBJECT_NOT_FOUND = 0xC30113FA;
    public const UInt32 VCDBA_VSS_E_VOLUME_NOT_SUPPORTED = 0xC30113FB;
    public const UInt32 VCDBA_VSS_E_VOLUME_NOT_SUPPORTED_BY_PROVIDER = 0xC30113FC;
    public const UInt32 VCDBA_VSS_E_OBJECT_ALREADY_EXISTS = 0xC30113FD;
    public const UInt32 VCDBA_VSS_E_UNEXPECTED_PROVIDER_ERROR = 0xC30113FE;
    public const UInt32 VCDBA_VSS_E_CORRUPT_XML_DOCUMENT = 0xC30113FF;
    public const UInt32 VCDBA_VSS_E_INVALID_XML_DOCUMENT = 0xC3011400;
    public const UInt32 VCDBA_E_BIND_DOMAIN = 0xC3011401;
    public const UInt32 VCDBA_VSS_E_FLUSH_WRITES_TIMEOUT = 0xC3011402;
    public const UInt32 VCDBA_VSS_E_HOLD_WRITES_TIMEOUT = 0xC3011403;
    /// <summary>
    /// Code 0x1405 follows 0x1403 of VCDBA_VSS_E_HOLD_WRITES_TIMEOUT, so 0x1404 is unused under
    /// facility 0x301.
    /// </summary>
    public const UInt32 VCDBA_VSS_E_UNEXPECTED_WRITER_ERROR = 0xC3011405;
    public const UInt32 VCDBA_VSS_E_SNAPSHOT_SET_IN_PROGRESS = 0xC3011406;
    public const UInt32 VCDBA_E_NBU_OPERATION_IN_PROGRESS = 0xC3011407;
    public const UInt32 VCDBA_E_VC_NOT_FOUND = 0xC3011408;
    public const UInt32 VCDBA_E_CHECK_ES_SG_TS = 0xC3011409;
    public const UInt32 VCDBA_E_NO_VCS_FOR_ES = 0xC301140A;
    public const UInt32 VCDBA_E_FAIL_TO_RETRIEVE_REP_LOC = 0xC301140B;
    public const UInt32 VCDBA_E_FAIL_TO_OPEN_VCDBA_REG_KEY = 0xC301140C;
    public const UInt32 VCDBA_E_TPD_CLI_ERROR_MSG = 0xC301140D;
    public const UInt32 VCDBA_E_REMOVEVLUN_FAILED = 0xC301140E;
    public const UInt32 VCDBA_E_CREATEVLUN_FAILED = 0xC301140F;
    public const UInt32 VCDBA_E_REMOVEVV_FAILED = 0xC3011410;
    public const UInt32 VCDBA_E_SHOWVV_FAILED = 0xC3011411;
    public const UInt32 VCDBA_E_CREATESV_FAILED = 0xC3011412;
    public const UInt32 VCDBA_E_PROMOTESV_FAILED = 0xC3011413;
    public const UInt32 VCDBA_E_BACKUP_FAILED = 0xC3011414;
    public const UInt32 VCDBA_E_SYSTEM_ERROR_CODE = 0xC3011415;
    public const UInt32 VCDBA_E_SHOWHOST_FAILED = 0xC3011416;
    public const UInt32 VCDBA_E_SHOWVLUN_FAILED = 0xC3011417;
    public const UInt32 VCDBA_E_ZENTETRA_LICENSE_EXPIRED = 0xC3011418;
    public const UInt32 VCDBA_E_ERROR_RETRIEVING_ZENTETRA_LICENSE = 0xC3011419;
    public const UInt32 VCDBA_E_DATASTORE_ALREADY_MOUNTED = 0xC301141A;
    public const UInt32 VCDBA_E_REMOVE_MOUNTED_VC = 0xC301141B;
    /// <summary>
    /// The code jumps from 0x141B to 0x141D here, so 0x141C is unused.
    /// </summary>
    public const UInt32 VCDBA_E_DATASTORE_ALREADY_UNMOUNTED = 0xC301141D;
    public const UInt32 VCDBA_E_BACKUP_VC_NOT_MOUNTED = 0xC301141E;
    public const UInt32 VCDBA_E_PRV_NOT_INSTALLED = 0xC301141F;
    public const UInt32 VCDBA_E_MAX_POLICY_REACHED = 0xC3011420;
    public const UInt32 VCDBA_E_VC_FAILED = 0xC3011421;
    public const UInt32 VCDBA_E_RESTORE_FAILED = 0xC3011423;
    public const UInt32 VCDBA_E_REG_INSTALL_PATH = 0xC3011424;
    public const UInt32 VCDBA_E_REG_NOT_OPEN_KEY = 0xC3011425;
    public const UInt32 VCDBA_E_REG_REP_PATH = 0xC3011426;
    public const UInt32 VCDBA_E_MAX_VOLS_EXCEEDED = 0xC3011427;
    public const UInt32 VCDBA_E_GEN_ERROR = 0xC3011429;
    public const UInt32 VCDBA_E_REG_NBU_INSTALLDIR = 0xC301142A;
    public const UInt32 VCDBA_E_REG_NBU_PATH = 0xC301142B;
    public const UInt32 VCDBA_E_REP_READ_TIMESTAMP = 0xC301142C;
    public const UInt32 VCDBA_E_REG_VC_SNAPSHOTID = 0xC301142D;
    public const UInt32 VCDBA_E_NO_EXSRVR_INFO = 0xC301142E;
    public const UInt32 VCDBA_E_UNKNOWN_ERROR = 0xC3011431;
    public const UInt32 VCDBA_E_UNABLE_CREATE_BACKUP_REG = 0xC3011432;
    public const UInt32 VCDBA_E_EXCHANGE_REPAIR = 0xC3011433;
    public const UInt32 VCDBA_E_EXCHANGE_REPAIR_ERROR = 0xC3011434;
    public const UInt32 VCDBA_I_EXCHANGE_NO_AGENT = 0xC3011435;
    public const UInt32 VCDBA_I_EXCHANGE_INVALID_MP = 0xC3011436;
    public const UInt32 VCDBA_I_VERIFY_FAILED = 0xC3011437;
    public const UInt32 VCDBA_E_BACKUP_FAILED_WITH_MSG = 0xC3011439;
    public const UInt32 VCDBA_E_BACKUP_BPCMD_FAILED = 0xC301143A;
    public const UInt32 VCDBA_E_BACKUP_FAILED_FIND_NOTIFY_FILE = 0xC301143D;
    public const UInt32 VCDBA_E_BACKUP_FAILED_FIND_INCLUDE_FILE = 0xC301143E;
    public const UInt32 VCDBA_E_BACKUP_FAILED_SET_REG_ENTRY = 0xC301143F;
    public const UInt32 VCDBA_E_UNMOUNT_FAILED = 0xC3011440;
    public const UInt32 VCDBA_E_PRV_SNAPSHOT_NOT_FOUND = 0xC3011441;
    public const UInt32 VCDBA_E_SSN_INFO = 0xC3011442;
    public const UInt32 VCDBA_E_REG_EXSRVR_INFO = 0xC3011443;
    public const UInt32 VCDBA_E_TPD_GET_HOST = 0xC3011444;
    public const UInt32 VCDBA_E_MOUNT_FAILED = 0xC3011445;
    public const UInt32 VCDBA_E_VC_FAILED_VALIDATION = 0xC3011446;
    public const UInt32 VCDBA_E_VV_EXPOSED = 0xC3011447;
    public const UInt32 VCDBA_E_RESTORE_NOT_FOUND_ERROR = 0xC3011448;
    public const UInt32 VCDBA_E_BACKUP_NOT_FOUND_PROGRESS_LOG = 0xC3011449;
    public const UInt32 VCDBA_E_IMPORT_INVALID_BKDOC_PATH = 0xC301144A;
    public const UInt32 VCDBA_E_REMOTE_COPY_FAILED_COMMAND = 0xC301144B;
    public const UInt32 VCDBA_E_REMOTE_COPY_FAILED_QUERY_VV = 0xC301144C;
    public const UInt32 VCDBA_E_GEN_COMMAND_ERROR = 0xC301144D;
    public const UInt32 VCDBA_E_REMOTE_COPY_FAILED_UNEXPECTED_STATUS = 0xC301144E;
    public const UInt32 VCDBA_E_REMOTE_COPY_FAILED_GROUP_NOT_FOUND = 0xC301144F;
    public const UInt32 VCDBA_E_REMOTE_COPY_FAILED_TEMPPATH_LOC = 0xC3011450;
    /// <summary>
    /// Codes jump from 0x1450 to 0x145B. Three of the skipped codes, 0x1451 to 0x1453, belong to
    /// the VCDBA_VSS_S_ASYNC_ success identifiers further down, which share this facility.
    /// </summary>
    public const UInt32 VCDBA_E_REMOTE_COPY_FAILED_REP_LOC = 0xC301145B;
    public const UInt32 VCDBA_E_REMOTE_COPY_FAILED_CLEANUP = 0xC301145C;
    public const UInt32 VCDBA_E_REMOTE_COPY_FAILED_NOTIFY = 0xC301145D;
    public const UInt32 VCDBA_E_REMOTE_COPY_FAILED_CREATE_VC = 0xC301145E;
    public const UInt32 VCDBA_E_REMOTE_COPY_EXCEPTION = 0xC301145F;
    public const UInt32 VCDBA_E_BACKUP_REP_LOAD_ERROR = 0xC3011460;
    public const UInt32 VCDBA_E_BACKUP_REP_FAILED_ADD_INFO = 0xC3011461;
    public const UInt32 VCDBA_E_BACKUP_REP_FAILED_DELETE_INFO = 0xC3011462;
    public const UInt32 VCDBA_E_MOUNT_FAIL_SET_MOUNT_POINT = 0xC3011463;
    public const UInt32 VCDBA_E_COM_ERROR = 0xC3011464;
    public const UInt32 VCDBA_E_REP_BUILD_FAILED = 0xC3011465;
    public const UInt32 VCDBA_E_CREATE_LOCK_FAILED = 0xC3011466;
    public const UInt32 VCDBA_E_CREATE_WAIT_FAILED = 0xC3011467;
    public const UInt32 VCDBA_E_VC_ALREADY_UNMOUNTED = 0xC3011468;
    public const UInt32 VCDBA_E_BACKUP_IMPORT_FAILED_REMOVEVC = 0xC3011469;
    public const UInt32 VCDBA_E_BACKUP_MOUNT_FAILED_REMOVEVC = 0xC301146A;
    public const UInt32 VCDBA_E_BACKUP_BPBACKUP_FAILED_REMOVEVC = 0xC301146B;
    public const UInt32 VCDBA_E_VC_ALREADY_MOUNTED_DEL_ERROR = 0xC301146D;
    public const UInt32 VCDBA_E_REG_REP_CHANGE_PATH_FAILED = 0xC301146E;
    /// <summary>
    /// These three have top bits 00, so they encode success severity; that is why they print as
    /// seven hex digits. Their codes 0x1451 to 0x1453 fall inside the gap in the VCDBA error codes,
    /// and so codes stay unique within facility 0x301 whatever the severity.
    /// </summary>
    public const UInt32 VCDBA_VSS_S_ASYNC_PENDING = 0x3011451;
    public const UInt32 VCDBA_VSS_S_ASYNC_FINISHED = 0x3011452;
    public const UInt32 VCDBA_VSS_S_ASYNC_CANCELLED = 0x3011453;
    /// <summary>
    /// The VCDBA_I_ identifiers from here on have top bits 00, so they encode success severity
    /// rather than informational (01). By contrast, the RME_I_ identifiers below start with 0x4.
    /// Their codes begin at 0x146F, straight after VCDBA_E_REG_REP_CHANGE_PATH_FAILED at 0x146E.
    /// </summary>
    public const UInt32 VCDBA_I_BACKUP_STARTED = 0x301146F;
    public const UInt32 VCDBA_I_RESTORE_STARTED = 0x3011470;
    public const UInt32 VCDBA_I_ZENTETRA_VCDBA_LICENSED = 0x3011471;
    public const UInt32 VCDBA_I_MOUNT_NOTE = 0x3011472;
    public const UInt32 VCDBA_I_MOUNTED_DATASTORE = 0x3011473;
    public const UInt32 VCDBA_I_CHECKING_LICENSE = 0x3011474;
    public const UInt32 VCDBA_I_UNMOUNTING_DATASTORE = 0x3011475;
    public const UInt32 VCDBA_I_VC_CREATED = 0x3011476;
    public const UInt32 VCDBA_I_INIT_VC_CREATION = 0x3011477;
    public const UInt32 VCDBA_I_VC_CREATION_STARTED = 0x3011478;
    public const UInt32 VCDBA_I_PREPARE_BACKUP = 0x3011479;
    public const UInt32 VCDBA_I_DOSNAPSHOTSET = 0x301147A;
    public const UInt32 VCDBA_I_SNAPSHOTSET_CREATED = 0x301147B;
    public const UInt32 VCDBA_I_GATHER_WRITER_DATA = 0x301147C;
    public const UInt32 VCDBA_I_REMOVING_VC = 0x301147D;
    public const UInt32 VCDBA_I_SEARCH_ACTIVE_DIR = 0x301147E;
    public const UInt32 VCDBA_I_FINISHED_SEARCH_ACTIVE_DIR = 0x301147F;
    public const UInt32 VCDBA_I_SEARCH_ACTIVE_DIR_FAILED = 0x3011480;
    public const UInt32 VCDBA_I_AUTO_MOUNT_NOTE = 0x3011481;
    public const UInt32 VCDBA_I_EXCHANGE_REPAIR_MSG = 0x3011482;
    public const UInt32 VCDBA_I_EXCHANGE_VC_CREATED_WITH_TIMESTAMP = 0x3011483;
    public const UInt32 VCDBA_I_EXCHANGE_NO_VC = 0x3011484;
    public const UInt32 VCDBA_I_EXCHANGE_CHECK_DATA = 0x3011485;
    public const UInt32 VCDBA_I_VERIFY_VC_CREATION = 0x3011486;
    public const UInt32 VCDBA_I_IMPORT_SNAPSHOT = 0x3011487;
    public const UInt32 VCDBA_I_VERIFY_VC_SUCCESS = 0x3011488;
    /// <summary>
    /// The RMSQL_ identifiers use facility 0x302, the FACILITY_RM_SQL value, with codes from
    /// 0x148D, which is 5261. Because the facility differs, these codes could repeat a 0x301 code
    /// and the full identifiers would still differ.
    /// </summary>
    public const UInt32 RMSQL_I_VC_CREATED = 0x302148D;
    public const UInt32 RMSQL_I_VC_MOUNT = 0x302148E;
    public const UInt32 RMSQL_I_VC_UNMOUNT = 0x302148F;
    public const UInt32 RMSQL_I_VC_REMOVE_EXMAX = 0x3021490;
    public const UInt32 RMSQL_I_VC_BACKUP = 0x3021491;
    /// <summary>
    /// The leading 0x8 gives this identifier warning severity, unlike the surrounding RMSQL_I_
    /// entries, which encode success.
    /// </summary>
    public const UInt32 RMSQL_I_VC_BACKUP_RM = 0x83021492;
    public const UInt32 RMSQL_I_VC_POLICY = 0x3021493;
    public const UInt32 RMSQL_I_VC_ROLLBACK = 0x3021494;
    public const UInt32 RMSQL_I_VC_RESTORE = 0x3021495;
    public const UInt32 RMSQL_I_VC_RESTORE_METHOD = 0x3021496;
    /// <summary>
    /// The error codes of this group jump to 0x14B5, which is 5301, leaving 0x1497 to 0x14B4 unused
    /// under facility 0x302.
    /// </summary>
    public const UInt32 RMSQL_E_VC_BACKUP = 0xC30214B5;
    public const UInt32 RMSQL_E_VC_RESTORE = 0xC30214B6;
    /// <summary>
    /// The numbering returns to facility 0x301 at code 0x1518, which is 5400, above every earlier
    /// VCDBA code.
    /// </summary>
    public const UInt32 VCDBA_E_REMOTE_COPY_FAILED_FIND_RECORD = 0xC3011518;
    /// <summary>
    /// The leading 0x8 gives this identifier warning severity even though its prefix is VCDBA_E_;
    /// the entries after it start with 0xC and are errors.
    /// </summary>
    public const UInt32 VCDBA_E_CSHARP_ACCESS_CREDENTIAL = 0x83011519;
    public const UInt32 VCDBA_E_CSHARP_EXCHSRV_VERIFY_ERROR = 0xC301151A;
    public const UInt32 VCDBA_E_CSHARP_SG_VERIFY_ERROR = 0xC301151B;
    public const UInt32 VCDBA_E_CSHARP_TIMESTAMP_LENGTH = 0xC301151C;
    public const UInt32 VCDBA_E_CSHARP_EXCHSRV_NOT_REGISTERED = 0xC301151D;
    public const UInt32 VCDBA_E_CSHARP_RM_CONN_ERROR = 0xC301151E;
    public const UInt32 VCDBA_E_CSHARP_REPORT_OPEN_ERROR = 0xC301151F;
    public const UInt32 VCDBA_E_CSHARP_REMOTE_COPY_NOT_READY = 0xC3011520;
    public const UInt32 VCDBA_E_CSHARP_TARGET_CONN_ERROR = 0xC3011521;
    public const UInt32 VCDBA_E_CSHARP_REMOTE_REP_INFO = 0xC3011522;
    public const UInt32 VCDBA_E_CSHARP_REMOTE_REP_INFO_CREATE_ERROR = 0xC3011523;
    public const UInt32 VCDBA_E_CSHARP_TARGET_REMOTE_GROUP_NOT_FOUND = 0xC3011524;
    public const UInt32 VCDBA_E_CSHARP_RM_START_PROCESS_FAILED = 0xC3011525;
    public const UInt32 VCDBA_E_CSHARP_VC_VERIFICATION_FAILED = 0xC3011526;
    public const UInt32 VCDBA_E_CSHARP_VC_CREATE_FAILED = 0xC3011527;
    public const UInt32 VCDBA_E_CSHARP_VC_MOUNT_FAILED = 0xC3011528;
    public const UInt32 VCDBA_E_CSHARP_VC_UNMOUNT_FAILED = 0xC3011529;
    public const UInt32 VCDBA_E_CSHARP_VC_NOT_EXIST_ON_TARGET = 0xC301152A;
    public const UInt32 VCDBA_E_CSHARP_VC_NOT_EXIST_ON_LOCAL = 0xC301152B;
    public const UInt32 VCDBA_E_CSHARP_NETBACKUP_NOT_FOUND = 0xC301152C;
    /// <summary>
    /// The leading 0x4 gives this identifier informational severity, not error. Its code 0x152D
    /// still continues the sequence of the error entries around it.
    /// </summary>
    public const UInt32 VCDBA_E_CSHARP_MAX_POLICY_REACHED2 = 0x4301152D;
    public const UInt32 VCDBA_E_CSHARP_PING_SERVER_FAILED = 0xC301152E;
    public const UInt32 VCDBA_E_CSHARP_COMMU_PORT_UPDATE_ERROR = 0xC301152F;
    public const UInt32 VCDBA_E_CSHARP_INIT_WAIT_FAILED = 0xC3011530;
    public const UInt32 VCDBA_E_CSHARP_MUTEX_PERMISSION_FAILED = 0xC3011531;
    public const UInt32 VCDBA_E_CSHARP_UNAUTH_ACCESS = 0xC3011532;
    /// <summary>
    /// Code 0x1536 follows 0x1532 of VCDBA_E_CSHARP_UNAUTH_ACCESS, so 0x1533 to 0x1535 are unused.
    /// </summary>
    public const UInt32 VCDBA_E_CSHARP_MOUNT_FAILED = 0xC3011536;
    public const UInt32 VCDBA_E_CSHARP_UNMOUNT_FAILED = 0xC3011537;
    /// <summary>
    /// The RME_ identifiers start at code 0x0BB9, which is 3001, under the same facility 0x301 as
    /// VCDBA_. Their codes run up to 0x0D09, which is below the VCDBA range that starts at 0x13ED,
    /// so the two sets never collide.
    /// </summary>
    public const UInt32 RME_E_INVALID_SG_MB_CHAR = 0xC3010BB9;
    public const UInt32 RME_E_ABORTING = 0xC3010BBA;
    public const UInt32 RME_E_CONNECT_PEER_FAIL = 0xC3010BBB;
    public const UInt32 RME_E_PEER_ALREADY_CONFIG = 0xC3010BBC;
    public const UInt32 RME_E_PROVXML_READ_TIMESTAMP = 0xC3010BBD;
    public const UInt32 RME_E_HW_PROVIDER_NOTFOUND = 0xC3010BBE;
    /// <summary>
    /// Codes jump from 0x0BBE to 0x0BF0 here, leaving 0x0BBF to 0x0BEF unused.
    /// </summary>
    public const UInt32 RME_E_NO_ZENTETRA_BASE_VOL_DRIVE = 0xC3010BF0;
    public const UInt32 RME_E_INVALID_TRUNCATE_OPTION = 0xC3010BF1;
    public const UInt32 RME_E_INVOKE_CREATE_SITE_SNAP = 0xC3010BF2;
    public const UInt32 RME_E_INVALID_PORT_RANGE = 0xC3010BF3;
    public const UInt32 RME_E_INVALID_PORT = 0xC3010BF4;
    public const UInt32 RME_E_START_CREATE_SITE_SNAP = 0xC3010BF5;
    public const UInt32 RME_E_NOTIFY_GUI = 0xC3010BF6;
    public const UInt32 RME_E_CREATE_OUTPUT_FOLDER = 0xC3010BF7;
    public const UInt32 RME_E_OPEN_REPORT_FILE_REMOTELY = 0xC3010BF8;
    public const UInt32 RME_E_CREATE_REMOTE_REPORT_FILE = 0xC3010BF9;
    public const UInt32 RME_E_CONNECTION_FAILURE = 0xC3010BFA;
    public const UInt32 RME_E_CMD_IN_PROGRESS = 0xC3010BFB;
    public const UInt32 RME_E_INTERVAL_TIME_VALUE = 0xC3010BFC;
    /// <summary>
    /// The leading 0x8 gives this identifier warning severity. Its code 0x0BFD sits in sequence
    /// between two error codes, because warnings and errors of the RME_ group share one run of
    /// codes.
    /// </summary>
    public const UInt32 RME_W_USE_PROV_CONFIG_TO_CONNECT_OTHER_INSERV = 0x83010BFD;
    public const UInt32 RME_E_SEND_RMREPORT = 0xC3010BFE;
    public const UInt32 RME_E_RC_NOT_READY_FOR_SYNC = 0xC3010BFF;
    public const UInt32 RME_E_TARGET_HOST_UNCONFIG = 0xC3010C00;
    public const UInt32 RME_E_CREATE_MOUNT_POINT = 0xC3010C01;
    public const UInt32 RME_E_REMOVE_MOUNT_POINT = 0xC3010C02;
    public const UInt32 RME_E_COMPLETE_CREATE_SITE_SNAP = 0xC3010C03;
    public const UInt32 RME_E_REACHED_MAX_VC_COUNT_DELETE_REQ = 0xC3010C04;
    public const UInt32 RME_E_REACHED_MAX_VC_COUNT_UNMOUNT_REQ = 0xC3010C05;
    public const UInt32 RME_E_RESTORE_FAIL = 0xC3010C06;
    public const UInt32 RME_E_FILECOPY_RESTORE_FAILURE = 0xC3010C07;
    public const UInt32 RME_E_NETWORK_RESOURCE = 0xC3010C08;
    /// <summary>
    /// Codes jump from 0x0C08 to 0x0C28, so 0x0C09 to 0x0C27 are unused under facility 0x301.
    /// </summary>
    public const UInt32 RME_E_DB_SPREAD_ACROSS_INSERVS = 0xC3010C28;
    public const UInt32 RME_E_XML_FILE_CREATE_FAILURE = 0xC3010C29;
    public const UInt32 RME_E_INCORRECT_DRIVE_LETTER = 0xC3010C2A;
    public const UInt32 RME_E_VCSTATUS_FROM_XML = 0xC3010C2B;
    public const UInt32 RME_E_STATUS_FROM_XML = 0xC3010C2C;
    public const UInt32 RME_E_TIMESTAMP_NOT_FOUND = 0xC3010C2D;
    public const UInt32 RME_E_MAX_VC_REACHED = 0xC3010C2E;
    public const UInt32 RME_E_TARGET_REPOSITORY = 0xC3010C2F;
    public const UInt32 RME_E_RC_MON_INTERVAL_READ_FAILURE = 0xC3010C30;
    public const UInt32 RME_E_UNREACHABLE_NETBACKUP_MASTER_SRV = 0xC3010C31;
    public const UInt32 RME_E_PEER_CONFIG_FAILED = 0xC3010C32;
    /// <summary>
    /// Warning severity (leading 0x8) at code 0x0C33, in sequence with the surrounding errors.
    /// </summary>
    public const UInt32 RME_W_LOG_DISABLED = 0x83010C33;
    public const UInt32 RME_E_REP_LOCATION_NOTFOUND = 0xC3010C34;
    public const UInt32 RME_E_RC_STATUS_FOR_SG_READ_FAILURE = 0xC3010C35;
    public const UInt32 RME_E_LOCAL_CONFIG_FILE_DELETE = 0xC3010C36;
    public const UInt32 RME_E_INFORM_CLI_ABSENT = 0xC3010C37;
    public const UInt32 RME_E_LDAP_NOT_ACCESSIBLE = 0xC3010C38;
    public const UInt32 RME_E_INSERV_SERIAL_NUM_READ_FAILURE = 0xC3010C39;
    public const UInt32 RME_E_SG_UBSENT = 0xC3010C3A;
    public const UInt32 RME_E_SG_STATUS_READ_FAILURE = 0xC3010C3B;
    public const UInt32 RME_E_CHECK_EXCH_SRV_RUNNING = 0xC3010C3C;
    /// <summary>
    /// This entry and the next are warnings (leading 0x8) at codes 0x0C3D and 0x0C3E.
    /// </summary>
    public const UInt32 RME_W_NO_EXCH_SRVS = 0x83010C3D;
    public const UInt32 RME_W_UNABLE_TO_FIND_EXCH_SRV = 0x83010C3E;
    public const UInt32 RME_E_NO_SG = 0xC3010C3F;
    public const UInt32 RME_E_VERIFY_EXCH_SRV = 0xC3010C40;
    /// <summary>
    /// This identifier has no severity letter in its prefix; the leading 0xC encodes error
    /// severity.
    /// </summary>
    public const UInt32 RME_EXH_SRV_CONFIG_ALL_SG = 0xC3010C41;
    public const UInt32 RME_E_FAILED_PROPERTY_READ = 0xC3010C42;
    public const UInt32 RME_E_REGISTER_FAIL = 0xC3010C43;
    public const UInt32 RME_E_SG_INFO_QUERY = 0xC3010C44;
    public const UInt32 RME_E_SG_NOT_REGISTERED = 0xC3010C45;
    public const UInt32 RME_E_UNHEALTHY_COPY_STATUS = 0xC3010C46;
    public const UInt32 RME_E_PREV_RM_CONFIG_NOT_FOUND = 0xC3010C47;
    public const UInt32 RME_E_INSERV_CLI_CMD = 0xC3010C48;
    public const UInt32 RME_E_REPOSITORY_NOT_FOUND_IN_REG = 0xC3010C49;
    public const UInt32 RME_E_REPOSITORY_PATH_NOT_EXIST = 0xC3010C4A;
    public const UInt32 RME_E_INSTALL_PATH_NOT_EXIST = 0xC3010C4B;
    public const UInt32 RME_E_POLICY_SETTING_ABSENT = 0xC3010C4C;
    public const UInt32 RME_E_CONFIG_PATH_NOT_EXIST = 0xC3010C4D;
    public const UInt32 RME_E_ZIP_EXISTS = 0xC3010C4E;
    public const UInt32 RME_E_ZIP_EXT = 0xC3010C4F;
    public const UInt32 RME_E_NEED_CLUSTER_ADMIN = 0xC3010C50;
    public const UInt32 RME_E_NOT_CONNECTED_TO_CLUSTER = 0xC3010C51;
    public const UInt32 RME_E_POLICY_ABSENT = 0xC3010C52;
    public const UInt32 RME_E_SG_NAME_MISSING = 0xC3010C53;
    public const UInt32 RME_E_VERIFY_EXCH_SRV_INFO = 0xC3010C54;
    public const UInt32 RME_E_INVALID_POLICY_VC_CNT = 0xC3010C55;
    public const UInt32 RME_E_INVALID_POLICY_ARG = 0xC3010C56;
    public const UInt32 RME_E_EXCH_TOOLS_ABSENT = 0xC3010C57;
    public const UInt32 RME_E_ESE_DLL_ABSENT = 0xC3010C58;
    public const UInt32 RME_E_EXCH_VERSION_ABSENT = 0xC3010C59;
    public const UInt32 RME_E_EXCH_VERSION_MISMATCH = 0xC3010C5A;
    public const UInt32 RME_E_CHK_LOCAL_CONFIG = 0xC3010C5B;
    public const UInt32 RME_E_REPOSITORY_PATH_CONFLICT = 0xC3010C5C;
    public const UInt32 RME_E_INVALID_POLICY_SCHEDULE = 0xC3010C5D;
    public const UInt32 RME_E_DATA_MOVE_FAILED = 0xC3010C5E;
    public const UInt32 RME_E_NETBACK_UNREGISTERED = 0xC3010C5F;
    public const UInt32 RME_E_REPLICATION_STATUS_DEGRADED = 0xC3010C60;
    public const UInt32 RME_E_SOME_SG_DISMOUNTED = 0xC3010C61;
    public const UInt32 RME_E_VC_NOT_EXIST_FOR_MOUNT = 0xC3010C62;
    public const UInt32 RME_E_VC_ALREADY_MOUNTED = 0xC3010C63;
    public const UInt32 RME_E_HOST_ABSENT_IN_INSERV = 0xC3010C64;
    public const UInt32 RME_E_CHECK_VC_ARG = 0xC3010C65;
    public const UInt32 RME_E_UNABLE_TO_LOCATE_TARGET_SRV = 0xC3010C66;
    public const UInt32 RME_E_INSEV_CMD_START = 0xC3010C67;
    public const UInt32 RME_E_VC_VERIFICATION_FAILED = 0xC3010C68;
    public const UInt32 RME_E_RC_STATUS_READ_FAILURE = 0xC3010C69;
    public const UInt32 RME_E_RC_SYNC_NOT_PERMITTED = 0xC3010C6A;
    public const UInt32 RME_E_UNAUTHORISED_ACCESS = 0xC3010C6B;
    public const UInt32 RME_E_RC_INFO_READ_FAILURE = 0xC3010C6C;
    public const UInt32 RME_E_KEY_NOT_FOUND = 0xC3010C6D;
    public const UInt32 RME_E_KEY_OPEN = 0xC3010C6E;
    public const UInt32 RME_E_VC_DURING_HIGH_IO = 0xC3010C6F;
    public const UInt32 RME_E_RETRY_VSS_PORVIDER = 0xC3010C70;
    public const UInt32 RME_E_INVALID_MONITORING_TIMEOUT = 0xC3010C71;
    public const UInt32 RME_E_MISSING_DB_SPECS = 0xC3010C72;
    public const UInt32 RME_E_TOO_MANY_DB = 0xC3010C73;
    public const UInt32 RME_E_MISSING_DBFILE_OR_LOG = 0xC3010C74;
    public const UInt32 RME_E_BACKUP_TIMEOUT_READ_FAILURE = 0xC3010C75;
    public const UInt32 RME_E_VERIFY_DB_CORRUPT = 0xC3010C76;
    public const UInt32 RME_E_VERIFY_DB_LOCKED = 0xC3010C77;
    public const UInt32 RME_E_VERIFY_INVALID_ARG = 0xC3010C78;
    public const UInt32 RME_E_VERIFY_OUT_OF_MEMORY = 0xC3010C79;
    public const UInt32 RME_E_VERIFY_READ = 0xC3010C7A;
    public const UInt32 RME_E_VERIFY_LOGS_MISSING = 0xC3010C7B;
    public const UInt32 RME_E_VERIFY_TASK_DROPPED = 0xC3010C7C;
    public const UInt32 RME_E_VERIFY_TOO_MANY_ACTIVE_USERS = 0xC3010C7D;
    public const UInt32 RME_E_BACKUP_CHECK_POLICY = 0xC3010C7E;
    public const UInt32 RME_E_REG_KEY_READ_FAILURE_RC_MONITORING_INTERVAL = 0xC3010C7F;
    public const UInt32 RME_E_NETBACKUP_FAILED = 0xC3010C80;
    public const UInt32 RME_E_CHK_LOCAL_AND_PEER_CONFIG = 0xC3010C81;
    public const UInt32 RME_E_UNACCESSIBLE_INSERV_COMMUNICATION = 0xC3010C82;
    public const UInt32 RME_E_REG_KEY_READ_FAILURE_BACKUP_TIMEOUT = 0xC3010C83;
    public const UInt32 RME_E_SHARES_VOLS = 0xC3010C84;
    public const UInt32 RME_E_MOUNT_VC_BEFORE_RESTORE = 0xC3010C85;
    public const UInt32 RME_E_MOUNT_VC_BEFORE_PROMOTE_RESTORE = 0xC3010C86;
    public const UInt32 RME_E_SG_INFO_FAILURE = 0xC3010C87;
    public const UInt32 RME_E_NO_SG_INITIALIZED = 0xC3010C88;
    public const UInt32 RME_E_INSERV_SERIAL_READ_FAIL = 0xC3010C89;
    public const UInt32 RME_E_UNMOUNT_ALL_MAILBOX_BEFORE_RESTORE = 0xC3010C8A;
    public const UInt32 RME_E_INVALID_MAX_INTERVAL_VALUE = 0xC3010C8B;
    public const UInt32 RME_E_UNMOUNT_ALL_PUBLIC_FOLDER_BEFORE_RESTORE = 0xC3010C8C;
    public const UInt32 RME_E_UNMOUNT_SG_BEFORE_RESTORE = 0xC3010C8D;
    public const UInt32 RME_E_INVALID_MIN_INTERVAL_VALUE = 0xC3010C8E;
    /// <summary>
    /// Warning severity (leading 0x8) at code 0x0C8F, between two error codes.
    /// </summary>
    public const UInt32 RME_W_NOT_LEGAL_PROMOTE = 0x83010C8F;
    public const UInt32 RME_E_VOL_PROMOTE = 0xC3010C90;
    public const UInt32 RME_E_INVALID_MAX_TIMEOUT_VALUE = 0xC3010C91;
    public const UInt32 RME_E_INVALID_TIME_VALUE = 0xC3010C92;
    public const UInt32 RME_E_RECREATE_VLUN = 0xC3010C93;
    public const UInt32 RME_E_BACKUP_NOT_FOUND = 0xC3010C94;
    public const UInt32 RME_E_FILE_MOVE = 0xC3010C95;
    public const UInt32 RME_E_ = 0xC3010C96;
    public const UInt32 RME_E_NEED_FULLPATH = 0xC3010C97;
    public const UInt32 RME_E_INVALID_MIN_TIMEOUT_VALUE = 0xC3010C98;
    /// <summary>
    /// Warning severity at code 0x0C99, the last code of the error and warning run that started at
    /// 0x0BB9.
    /// </summary>
    public const UInt32 RME_W_UNMOUNTED = 0x83010C99;
    /// <summary>
    /// The RME_I_ identifiers start with 0x4, which is informational severity, at code 0x0CB3
    /// (3251). That leaves 0x0C9A to 0x0CB2 unused.
    /// </summary>
    public const UInt32 RME_I_RM_VERSION = 0x43010CB3;
    public const UInt32 RME_I_RM_UNKNWON_VERSION = 0x43010CB4;
    public const UInt32 RME_I_RM_COMMAND = 0x43010CB5;
    /// <summary>
    /// Top bits 00 mean success severity. The RME_S_ entries are placed in the same run of codes as
    /// the informational ones, here 0x0CB6 between 0x0CB5 and 0x0CB7.
    /// </summary>
    public const UInt32 RME_S_BACKUP_CHECK_COMPLETE = 0x3010CB6;
    public const UInt32 RME_I_LISTBACKUP_FROM = 0x43010CB7;
    public const UInt32 RME_I_NO_BACKUP_LIST = 0x43010CB8;
    public const UInt32 RME_I_VC_MOUNT_LOCATION_FOR_RESTORE = 0x43010CB9;
    public const UInt32 RME_I_NEED_VC_AVAILABLE_FOR_PROMOTE_RESTORE = 0x43010CBA;
    public const UInt32 RME_I_PRESS_ENTER_TO_EXIT = 0x43010CBB;
    public const UInt32 RME_I_EXCH_SRV_VERISON = 0x43010CBC;
    public const UInt32 RME_I_NOTIFY_REMOTE_SRV = 0x43010CBD;
    public const UInt32 RME_I_UPDATE_RC_STATUS_FOR = 0x43010CBE;
    public const UInt32 RME_I_CMD_RUN_AND_OUTPUT_LOCATION = 0x43010CBF;
    public const UInt32 RME_I_INFO_COLLECTION_PROGRESS = 0x43010CC0;
    public const UInt32 RME_I_WAIT_REQUEST = 0x43010CC1;
    public const UInt32 RME_I_REPORT_FILE_LOCATION = 0x43010CC2;
    public const UInt32 RME_I_CONNECTED_TO_INSERV = 0x43010CC3;
    public const UInt32 RME_I_CMD_TO_NETBACKUP = 0x43010CC4;
    public const UInt32 RME_I_EXIT_TIME = 0x43010CC5;
    public const UInt32 RME_I_ACTIVE_BACKUP_INPROGRESS = 0x43010CC6;
    public const UInt32 RME_I_SENDING_MOUNT_REQ = 0x43010CC7;
    public const UInt32 RME_I_SENDING_UNMOUNT_REQ = 0x43010CC8;
    public const UInt32 RME_I_CONNECTTED = 0x43010CC9;
    public const UInt32 RME_I_FILE_CREATED = 0x43010CCA;
    public const UInt32 RME_I_PRESS_ENTER = 0x43010CCB;
    public const UInt32 RME_I_ZENTETRA_BASE_VOL_DRIVES = 0x43010CCC;
    public const UInt32 RME_I_MOUNTED_FROM_XML = 0x43010CCD;
    public const UInt32 RME_I_AVAILABLE_FROM_XML = 0x43010CCE;
    public const UInt32 RME_I_DB_MOUNTED = 0x43010CCF;
    public const UInt32 RME_I_LOCAL_PORT_IS = 0x43010CD0;
    public const UInt32 RME_I_UPDATED_LOCAL_PORT = 0x43010CD1;
    public const UInt32 RME_I_UPDATED_REMOTE_PORT = 0x43010CD2;
    public const UInt32 RME_I_RESTART_RM_SVC = 0x43010CD3;
    public const UInt32 RME_I_PORT_CONFIGURED = 0x43010CD4;
    public const UInt32 RME_I_INSERV_COMMUNICATION_SETTING_IS = 0x43010CD5;
    public const UInt32 RME_I_BACKUP_TIMEOUT_IS = 0x43010CD6;
    public const UInt32 RME_I_WAIT_FOR_VERIFY = 0x43010CD7;
    public const UInt32 RME_I_ENTER_VERIFY = 0x43010CD8;
    public const UInt32 RME_I_NOTIFY_SUCCESS_TO_PRODUCTION_SRV = 0x43010CD9;
    public const UInt32 RME_I_NOTIFY_FAILURE_TO_PRODUCTION_SRV = 0x43010CDA;
    public const UInt32 RME_I_POLICY_SCHEDULE_CHECK_COMPLETE = 0x43010CDB;
    public const UInt32 RME_I_REPLICATION_DISABLED = 0x43010CDC;
    public const UInt32 RME_I_HEALTHY_COPY_STATUS = 0x43010CDD;
    public const UInt32 RME_I_USING_CURRENT_AS_BACKUP_SRV = 0x43010CDE;
    public const UInt32 RME_I_PRIMARY_NOT_CONFIGURED = 0x43010CDF;
    public const UInt32 RME_I_SECONDARY_NOT_CONFIGURED = 0x43010CE0;
    public const UInt32 RME_I_UNABLE_TO_VERIFY_EXCH_SRV = 0x43010CE1;
    public const UInt32 RME_I_UTILITY_VALID_OS = 0x43010CE2;
    /// <summary>
    /// Another success identifier (seven hex digits) at code 0x0CE3, within the informational
    /// sequence.
    /// </summary>
    public const UInt32 RME_S_PRIMARY_CONFIGURED = 0x3010CE3;
    public const UInt32 RME_I_RUN_CMD_TO_CONFIG_PEER = 0x43010CE4;
    public const UInt32 RME_I_USE_MAX_VC_ALLOWED = 0x43010CE5;
    public const UInt32 RME_I_MAX_VC_SET = 0x43010CE6;
    public const UInt32 RME_I_SET_MAX_VC_WITH_RETENTION = 0x43010CE7;
    public const UInt32 RME_I_CURRENT_REPOSITORY_PATH = 0x43010CE8;
    public const UInt32 RME_I_NETBACKUP_IN_PROGRESS_REP_PATH_CHANGE = 0x43010CE9;
    public const UInt32 RME_S_REPOSITORY_PATH_CHANGED = 0x3010CEA;
    public const UInt32 RME_I_NETBACKUP_IN_PROGRESS = 0x43010CEB;
    public const UInt32 RME_I_NO_VC_INFO_IN_SG = 0x43010CEC;
    public const UInt32 RME_I_CHECKING_RC_CONFIG = 0x43010CED;
    public const UInt32 RME_I_RC_IN_PROGRESS = 0x43010CEE;
    public const UInt32 RME_I_NO_BACKUP_FOUND = 0x43010CEF;
    public const UInt32 RME_S_BACKUP = 0x3010CF0;
    public const UInt32 RME_I_OP_COMPLETED_IN_TIME = 0x43010CF1;
    public const UInt32 RME_I_VV_PROMOTED = 0x43010CF2;
    public const UInt32 RME_I_MOUNT_VC_BEFORE_VALIDATION = 0x43010CF3;
    public const UInt32 RME_I_VC_VALIDATED = 0x43010CF4;
    public const UInt32 RME_I_MAILBOX_MOUNT_STATUS = 0x43010CF5;
    public const UInt32 RME_I_PUBLIC_FOLDER_STATUS = 0x43010CF6;
    public const UInt32 RME_I_RESTORING_FILES = 0x43010CF7;
    public const UInt32 RME_I_VOL_PROMOTE_STARTED = 0x43010CF8;
    public const UInt32 RME_I_RECREATED_VLUN = 0x43010CF9;
    public const UInt32 RME_S_FILE_COPY = 0x3010CFA;
    public const UInt32 RME_I_CALL_CREATE_SITE_SNAP = 0x43010CFB;
    public const UInt32 RME_S_RESTORE_COMPLETE = 0x3010CFC;
    public const UInt32 RME_I_CUR_PORT = 0x43010CFD;
    public const UInt32 RME_S_VERIFICATION_COMPLETE = 0x3010CFE;
    public const UInt32 RME_I_RC_INTERVAL_IS = 0x43010CFF;
    public const UInt32 RME_I_SIG_RC_HOST = 0x43010D00;
    public const UInt32 RME_I_PEER_CONFIG_CLEAR = 0x43010D01;
    /// <summary>
    /// This entry and the two after it start with 0x4, so they encode informational severity. The
    /// RME_S_ entries such as RME_S_RESTORE_COMPLETE, which start with 0x0, encode success instead.
    /// </summary>
    public const UInt32 RME_S_NO_CHK_SNAP_COMPLETE = 0x43010D02;
    public const UInt32 RME_S_SNAP_COMPLETE = 0x43010D03;
    public const UInt32 RME_S_PEER_CONFIG_COMPLETE = 0x43010D04;
    public const UInt32 RME_S_INIT_IMPORT_WAIT = 0x43010D05;
    public const UInt32 RME_I_WRITER_STATUS = 0x43010D06;
    /// <summary>
    /// The RME_I_ sequence continues to 0x0D09, the highest RME_ code under facility 0x301.
    /// </summary>
    public const UInt32 RME_I_STATUS_FROM_XML = 0x43010D07;
    public const UInt32 RME_I_VC_MOUNT_LOCATION_FOR_BACKUP = 0x43010D08;
    public const UInt32 RME_I_VC_MOUNT_LOCATION_FOR_VALIDATE = 0x43010D09;
    /// <summary>
    /// The RM_ identifiers use facility 0x304, the FACILITY_RM_COMMON value, with error codes from
    /// 0x0DAD (3501) to 0x0DB2.
    /// </summary>
    public const UInt32 RM_E_VOL_ACROSS_INSERVS = 0xC3040DAD;
    public const UInt32 RM_E_ADD_BACKUP = 0xC3040DAE;
    public const UInt32 RM_E_DELETE_BACKUP = 0xC3040DAF;
    public const UInt32 RM_E_BACKUP_INVALID_ARG = 0xC3040DB0;
    public const UInt32 RM_E_PATH_CONFLICT = 0xC3040DB1;
    public const UInt32 RM_E_REP_PATH_UPDATE = 0xC3040DB2;
    /// <summary>
    /// An informational identifier under facility 0x304, at code 0x0E43 (3651), well above the
    /// RM_E_ codes.
    /// </summary>
    public const UInt32 RM_I_DELETE_BACKUP = 0x43040E43;
    /// <summary>
    /// The configuration identifiers return to facility 0x303, the one the first VSS3PAR_ block
    /// uses. Their codes start at 0x0ED9 (3801), below that block's 0x1388 to 0x13D2 range, so the
    /// two groups stay distinct.
    /// </summary>
    public const UInt32 VSS3PAR_E_CFG_INVALID_TIMEOUT_VALUE = 0xC3030ED9;
    public const UInt32 VSS3PAR_E_CFG_INVALID_RETRY_VALUE = 0xC3030EDA;
    public const UInt32 VSS3PAR_E_CFG_ACCESS_CONN_SETUP = 0xC3030EDB;
    public const UInt32 VSS3PAR_E_CFG_NO_CONFIG_FOUND = 0xC3030EDC;
    public const UInt32 VSS3PAR_E_CFG_CANNOT_REMOVE_DEFAULT = 0xC3030EDD;
    public const UInt32 VSS3PAR_E_CFG_CANNOT_READ_NODE_ENTRY = 0xC3030EDE;
    public const UInt32 VSS3PAR_E_CFG_PWF_INFO_NOT_FOUND = 0xC3030EDF;
    public const UInt32 VSS3PAR_E_CFG_ACCESS_CFG_CONN = 0xC3030EE0;
    public const UInt32 VSS3PAR_E_CFG_INVALID_SSL_OPTION = 0xC3030EE1;
    public const UInt32 VSS3PAR_E_CFG_FAILED_CREATE_PWINFO = 0xC3030EE2;
    public const UInt32 VSS3PAR_E_CFG_FAILED_ACCESS_PWINFO = 0xC3030EE3;
    public const UInt32 VSS3PAR_E_CFG_FAILED_VERIFY_CREDENTIAL = 0xC3030EE4;
    public const UInt32 VSS3PAR_E_CFG_FAILED_GET_SYSINFO = 0xC3030EE5;
    public const UInt32 VSS3PAR_E_CFG_FAILED_GET_LICENSE_INFO = 0xC3030EE6;
    public const UInt32 VSS3PAR_E_CFG_FAILED_GET_VSS_LICENSE = 0xC3030EE7;
    public const UInt32 VSS3PAR_E_CFG_FAILED_GET_VC_LICENSE = 0xC3030EE8;
    public const UInt32 VSS3PAR_E_CFG_VSS_LICENSE_EXPIRED = 0xC3030EE9;
    public const UInt32 VSS3PAR_E_CFG_FAILED_CRYPTO = 0xC3030EEA;
    public const UInt32 VSS3PAR_E_CFG_INVALID_LOGLEVEL = 0xC3030EEB;
    public const UInt32 VSS3PAR_E_CFG_FAILED_ACCESS_LOG = 0xC3030EEC;
    public const UInt32 VSS3PAR_E_CFG_FAILED_SPAWN_INFORMCLI = 0xC3030EED;
    /// <summary>
    /// The only warning-severity entry among the configuration identifiers, at code 0x0EEE,
    /// straight after the error codes.
    /// </summary>
    public const UInt32 VSS3PAR_W_CFG_NO_DEFAULT_CONFIG = 0x83030EEE;
    /// <summary>
    /// The informational configuration entries start with 0x4 at code 0x0F0B (3851), leaving 0x0EEF
    /// to 0x0F0A unused under facility 0x303.
    /// </summary>
    public const UInt32 VSS3PAR_I_CFG_UPDATED_STR = 0x43030F0B;
    public const UInt32 VSS3PAR_I_CFG_CURRENT_STR = 0x43030F0C;
    public const UInt32 VSS3PAR_I_CFG_CONFIG_CREATED = 0x43030F0D;
    public const UInt32 VSS3PAR_I_CFG_RESTART_REQUIRED = 0x43030F0E;
    public const UInt32 VSS3PAR_I_CFG_SSL_ENABLED = 0x43030F0F;
    public const UInt32 VSS3PAR_I_CFG_SSL_DISABLED = 0x43030F10;
    public const UInt32 VSS3PAR_I_CFG_LOG_UPDATED = 0x43030F11;
    public const UInt32 VSS3PAR_I_CFG_LOG_CURRENT = 0x43030F12;
    public const UInt32 VSS3PAR_I_CFG_REMOVED = 0x43030F13;
    /// <summary>
    /// The highest code under facility 0x303 in the low block is 0x0F14. A new identifier here
    /// needs an unused code and must keep the same severity and facility fields, for example
    /// 0x43030F15 for another informational entry.
    /// </summary>
    public const UInt32 VSS3PAR_I_CFG_SET_DEFAULT = 0x43030F14;
  }
}
