/*
 * Declares fixed-size native layouts that managed code handles only by pointer, along with the
 * enums and a managed class of fields for a modem flashing tool. Each native struct passes
 * copying, and for some destruction, to a matching Module1 function, so callers use CopyFrom and
 * Destroy rather than touching the bytes. The enums give numeric codes for window messages,
 * startup actions, modem type, detection state, test results and IMSI mode, and _CFlashCommonData
 * gathers settings, results and per-modem details as plain fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;
using std;
using ATL;
using SWFlashLib;

namespace std
{
    /// <summary>
    /// Size fixes the layout at 28 bytes with no managed fields, so its contents are reachable only
    /// through pointers and the two static helpers below.
    /// </summary>
    [NativeCppClass]
    [UnsafeValueType]
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct NativeBuffer
    {
        /// <summary>
        /// Passes both pointers straight to Module1 with no null check, so target and source must
        /// each point at valid NativeBuffer memory.
        /// </summary>
        [SpecialName]
        public static unsafe void CopyFrom(NativeBuffer* target, NativeBuffer* source)
        {
            Module1.CopyNativeBuffer(target, source);
        }

        /// <summary>
        /// Hands target to Module1 for release; nothing here guards against a null pointer.
        /// </summary>
        [SpecialName]
        public static unsafe void Destroy(NativeBuffer* target)
        {
            Module1.DestroyNativeBuffer(target);
        }
    }
}

namespace ATL
{
    /// <summary>
    /// Follows the same copy and destroy pattern as NativeBuffer over a 4-byte layout.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct NativeHandle
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeHandle* target, NativeHandle* source)
        {
            Module1.CopyNativeHandle(target, source);
        }

        [SpecialName]
        public static unsafe void Destroy(NativeHandle* target)
        {
            Module1.DestroyNativeHandle(target);
        }
    }
}

namespace std
{
    /// <summary>
    /// Unlike NativeBuffer and NativeHandle, this struct declares no Size and offers only CopyFrom,
    /// with no Destroy.
    /// </summary>
    [NativeCppClass]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct NativeCell
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeCell* target, NativeCell* source)
        {
            Module1.CopyNativeCell(target, source);
        }
    }
}

namespace std
{
    /// <summary>
    /// Copy-only, like NativeCell; CopyFrom forwards both pointers to Module1.
    /// </summary>
    [NativeCppClass]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct NativeValue
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeValue* target, NativeValue* source)
        {
            Module1.CopyNativeValue(target, source);
        }
    }
}

/// <summary>
/// A 108-byte native layout whose only managed member is the nested IniKey, so copying and
/// destroying are exposed at the key level.
/// </summary>
[MiscellaneousBits(64)]
[DebugInfoInPDB]
[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 108)]
internal struct CIniFile
{
    /// <summary>
    /// IniKey spans 72 bytes and delegates CopyFrom and Destroy to Module1, like the other native
    /// structs.
    /// </summary>
    [NativeCppClass]
    [MiscellaneousBits(65)]
    [DebugInfoInPDB]
    [StructLayout(LayoutKind.Sequential, Size = 72)]
    internal struct IniKey
    {
        [SpecialName]
        public static unsafe void CopyFrom(IniKey* target, IniKey* source)
        {
            Module1.CopyIniKey(target, source);
        }

        [SpecialName]
        public static unsafe void Destroy(IniKey* target)
        {
            Module1.DestroyIniKey(target);
        }
    }
}

/// <summary>
/// The 536-byte block that the flashing engine and its GUI share; CSWFlashLib reaches it only
/// through byte offsets.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 536)]
public struct CFlashCommonData
{
}

namespace std
{
    /// <summary>
    /// Copy-only layout; CopyFrom forwards both pointers to Module1 unchecked.
    /// </summary>
    [NativeCppClass]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct NativeNode
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeNode* target, NativeNode* source)
        {
            Module1.CopyNativeNode(target, source);
        }
    }
}

namespace std
{
    /// <summary>
    /// Same copy-only pattern as NativeNode.
    /// </summary>
    [NativeCppClass]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct NativeItem
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeItem* target, NativeItem* source)
        {
            Module1.CopyNativeItem(target, source);
        }
    }
}

namespace SWFlashLib
{
    /// <summary>
    /// All codes lie above WM_USER (0x0400), the range Windows leaves for application-defined
    /// messages; members are listed out of numeric order, so rely on the assigned values.
    /// </summary>
    public enum WINDOWS_MESSAGES
    {
        eWM_START = 1226, // 0x000004CA
        eWM_UPDATE_DETAILS = 1227, // 0x000004CB
        eWM_SWFLASH_EXIT = 1233, // 0x000004D1
        eWM_TEST_COMPLETE = 1225, // 0x000004C9
        eWM_MODEM_DETECT = 1224, // 0x000004C8
    }
    /// <summary>
    /// Values run 1 to 7 but are declared out of order, so compare or store by value, not position.
    /// </summary>
    public enum PROC_ACTIONS
    {
        VALIDATE_SWFLASH = 2,
        INIT_SWFLASH_DATA = 1,
        SWFLASH_STARTUP = 6,
        MODEM_DETECT = 5,
        SET_CDMA_PKG_DATA = 4,
        SET_GSM_PRI_DATA = 3,
        PARSE_COMMAND_LINE = 7,
    }
    /// <summary>
    /// NO_MODEM is 0, so a zero-initialized int reads as no modem.
    /// </summary>
    public enum MODEM_TYPE
    {
        NO_MODEM = 0,
        GSM_MODEM = 2,
        CDMA_MODEM = 1,
    }
    /// <summary>
    /// By value, the states run NO_MODEM_DETECT, START, IN_PROG, DETECTED, COMPLETE.
    /// </summary>
    public enum MODEM_DETECT_STATE
    {
        NO_MODEM_DETECT = 0,
        MODEM_DETECTED = 3,
        MODEM_DETECT_START = 1,
        MODEM_DETECT_COMPLETE = 4,
        MODEM_DETECT_IN_PROG = 2,
    }
    /// <summary>
    /// TEST_FAILED is 0, so a zero-initialized result reads as a failure rather than as not run.
    /// </summary>
    public enum TEST_RESULTS
    {
        TEST_FAILED = 0,
        TEST_PASSED = 1,
        TEST_NOT_RUN = 2,
        TEST_IN_PROGRESS = 3,
    }
    public enum IMSI_MODE
    {
        IMSI_NONE = 0,
        IMSI_NUMBER = 1,
        IMSI_FILE = 2,
    }
    /// <summary>
    /// Fields are public and unvalidated; nothing ties iNumOfModems to asModemInfoList.Length, so
    /// check both before indexing.
    /// </summary>
    public class _CFlashCommonData
    {
        public class ModemInfo
        {
            public int iGDLPortNumber;
            public string strESN;
            public string strNewPRIVer;
            public string strBootVer;
            public string strApplVer;
            public string strManufacturer;
            public string strModel;
            public string strProductID;
            public int nModemProductID;
            /// <summary>
            /// Stored as int rather than an enum type, so any enum value must be cast when
            /// assigned.
            /// </summary>
            public int eModemType;
            public int eModemDetectState;
            public int bModemPresent;
        }
        public int iNumOfModems;
        public ModemInfo[] asModemInfoList;
        public string strIMEI;
        public string strFSN;
        public string strSNR;
        public string strLogFilePath;
        public string strESNValidate;
        public string strNewBootVer;
        public string strNewApplVer;
        public string strCurrentScanCOM;
        public string strUmapFilename;
        public string strStationID;
        public string strINIfile;
        public string strPRIdir;
        public string strIMSIdataFile;
        public int bForce;
        public int bGuiMode;
        public int bESN_override;
        public int bStationID_override;
        public string strPRIPath;
        public string strPRIName;
        public int ePRIType;
        public string strSKU;
        public int bCDMAValidate;
        /// <summary>
        /// An IntPtr defaults to IntPtr.Zero, so the handle is zero until assigned.
        /// </summary>
        public IntPtr hGuiWnd;
        public int bQuitFlag;
        public int nCDMAValidateErrorCode;
        public int nErrorCode;
        public int eTestResult;
        public string strTestResultMsg;
        public string strCDMAValidateMsg;
        public string strOutputFilesDirPath;
        public int bQuietMode;
        public int bBypassScan;
        public int nPkgProductID;
        public int eIMSIMode;
        public string strIMSIData;
        public string strCommandLine;
    }

}
