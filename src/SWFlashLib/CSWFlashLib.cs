/*
 * Wraps a native block of flash settings, held as a raw pointer, and keeps a managed
 * _CFlashCommonData mirror of it. The constructor requests the native block and _SWFlashLibInit
 * creates the mirror. The _Set methods then write each value both into the mirror and at a fixed
 * byte offset in the native block. _SWFlashGetCommonData copies native values back into the
 * mirror, while _SWFlashSetCommonData pushes a few values the other way. The native layout holds a
 * modem count at offset 0, then 48-byte modem records from offset 4, then scalar ints and string
 * handles at higher offsets.
 */
namespace SWFlashLib
{
	using System;
	using System.Runtime.InteropServices;
	using ATL;
	
	public class CSWFlashLib : System.IDisposable
	{
		/// <summary>
		/// Managed mirror shared by the getters and setters. It stays null until _SWFlashLibInit
		/// runs, so the _Set methods that assign into it need that call first.
		/// _SWFlashGetCommonData returns this same instance, not a new one.
		/// </summary>
		public unsafe _CFlashCommonData _m_psSWFData;
		
		/// <summary>
		/// Native block addressed by byte offsets throughout. It is null if construction got no
		/// memory, and Dispose clears it.
		/// </summary>
		private unsafe CFlashCommonData * m_psSWFData = null;
		private unsafe System.SByte * m_szSWFOutputDirPath = null;
		private unsafe System.SByte * m_szSWFLASHDirPath = null;
		private unsafe System.SByte * m_szSWFStationIniPath = null;
		private unsafe System.SByte * m_szPkgIniPath = null;
		private int m_iGDLWaitInterval;
		
		public CSWFlashLib()
		{
			unsafe
			{
				// Requests 536 bytes, which covers the highest offset this class uses: the handle
				// at 532 plus four bytes. The block is only constructed when the request returns
				// non-null.
				CFlashCommonData * data = (CFlashCommonData *) Module1.@new(536u);
				if (data != null)
				{
					m_psSWFData = Module1.ConstructFlashCommonData(data);
				}
				else
				{
					m_psSWFData = null;
				}
				// Default wait interval, kept until _SetGDLWaitInterval replaces it.
				m_iGDLWaitInterval = 10;
			}
		}
		
		/// <summary>
		/// Releases the four native path strings. Dispose calls this before freeing the data block
		/// itself.
		/// </summary>
		private void FreePaths()
		{
			unsafe
			{
				Module1.FreeNative(m_szSWFOutputDirPath);
				Module1.FreeNative(m_szSWFLASHDirPath);
				Module1.FreeNative(m_szSWFStationIniPath);
				Module1.FreeNative(m_szPkgIniPath);
			}
		}
		
		/// <summary>
		/// Exposes the raw native block to other code. After Dispose the field is null and the
		/// memory has been released.
		/// </summary>
		public unsafe CFlashCommonData * GetSWFDataPtr()
		{
			return m_psSWFData;
		}
		
		public void _SWFlashLibInit()
		{
			_m_psSWFData = new _CFlashCommonData();
		}
		
		public _CFlashCommonData _SWFlashGetCommonData()
		{
			unsafe
			{
				// Each scalar field is read as a 4-byte int at its fixed offset. Nothing here
				// writes to the native block, so the order of reads does not matter.
				_m_psSWFData.bBypassScan = *(int *) ((int)m_psSWFData + 516);
				_m_psSWFData.bGuiMode = *(int *) ((int)m_psSWFData + 444);
				_m_psSWFData.bESN_override = *(int *) ((int)m_psSWFData + 448);
				_m_psSWFData.bStationID_override = *(int *) ((int)m_psSWFData + 452);
				_m_psSWFData.bQuietMode = *(int *) ((int)m_psSWFData + 512);
				_m_psSWFData.bQuitFlag = *(int *) ((int)m_psSWFData + 484);
				_m_psSWFData.ePRIType = *(int *) ((int)m_psSWFData + 464);
				_m_psSWFData.eTestResult = *(int *) ((int)m_psSWFData + 492);
				_m_psSWFData.hGuiWnd = new System.IntPtr(*(int *) ((int)m_psSWFData + 480));
				_m_psSWFData.nErrorCode = *(int *) ((int)m_psSWFData + 488);
				_m_psSWFData.nPkgProductID = *(int *) ((int)m_psSWFData + 520);
				_m_psSWFData.nCDMAValidateErrorCode = *(int *) ((int)m_psSWFData + 496);
				_m_psSWFData.bCDMAValidate = *(int *) ((int)m_psSWFData + 472);
				_m_psSWFData.eIMSIMode = *(int *) ((int)m_psSWFData + 524);
				// String fields are stored as handles. GetAnsiChars yields their ANSI characters,
				// which new string(sbyte*) decodes with the default code page.
				_m_psSWFData.strCurrentScanCOM = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 416)));
				_m_psSWFData.strUmapFilename = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 420)));
				_m_psSWFData.bForce = *(int *) ((int)m_psSWFData + 440);
				_m_psSWFData.iNumOfModems = *(int *) ((int)m_psSWFData);
				// The modem array is rebuilt from the count at offset 0 on every call, so entries
				// from an earlier call are discarded. A count of zero gives an empty array, and
				// the loop does not run.
				_m_psSWFData.asModemInfoList = new _CFlashCommonData.ModemInfo[*(int *) ((int)m_psSWFData)];
				for (int i = 0; i < *(int *) ((int)m_psSWFData); i = i + 1)
				{
					_m_psSWFData.asModemInfoList[i] = new _CFlashCommonData.ModemInfo();
					// Each modem record is 48 bytes starting at offset 4. For i = 2 the record
					// begins at 4 + 96 = 100, so its ESN handle is at 104 and its model handle at
					// 124.
					_m_psSWFData.asModemInfoList[i].iGDLPortNumber = *(int *) ((int)m_psSWFData + 4 + i * 48);
					_m_psSWFData.asModemInfoList[i].strNewPRIVer = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 4 + i * 48 + 8)));
					_m_psSWFData.asModemInfoList[i].strBootVer = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 4 + i * 48 + 12)));
					_m_psSWFData.asModemInfoList[i].strApplVer = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 4 + i * 48 + 16)));
					_m_psSWFData.asModemInfoList[i].strESN = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 4 + i * 48 + 4)));
					_m_psSWFData.asModemInfoList[i].strModel = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 4 + i * 48 + 24)));
					_m_psSWFData.asModemInfoList[i].strProductID = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 4 + i * 48 + 28)));
					_m_psSWFData.asModemInfoList[i].nModemProductID = *(int *) ((int)m_psSWFData + 4 + i * 48 + 32);
					_m_psSWFData.asModemInfoList[i].bModemPresent = *(int *) ((int)m_psSWFData + 4 + i * 48 + 44);
					_m_psSWFData.asModemInfoList[i].eModemDetectState = *(int *) ((int)m_psSWFData + 4 + i * 48 + 40);
					_m_psSWFData.asModemInfoList[i].eModemType = *(int *) ((int)m_psSWFData + 4 + i * 48 + 36);
				}
				_m_psSWFData.strIMEI = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 388)));
				_m_psSWFData.strFSN = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 392)));
				_m_psSWFData.strSNR = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 396)));
				_m_psSWFData.strLogFilePath = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 400)));
				_m_psSWFData.strNewBootVer = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 408)));
				_m_psSWFData.strNewApplVer = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 412)));
				_m_psSWFData.strOutputFilesDirPath = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 508)));
				_m_psSWFData.strPRIPath = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 456)));
				_m_psSWFData.strSKU = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 468)));
				_m_psSWFData.strTestResultMsg = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 500)));
				_m_psSWFData.strCDMAValidateMsg = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 504)));
				_m_psSWFData.strStationID = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 424)));
				_m_psSWFData.strINIfile = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 428)));
				_m_psSWFData.strPRIdir = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 432)));
				_m_psSWFData.strIMSIdataFile = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 436)));
				_m_psSWFData.strIMSIData = new string(Module1.GetAnsiChars((NativeAnsiString *) ((int)m_psSWFData + 528)));
			}
			return _m_psSWFData;
		}
		
		/// <summary>
		/// Pushes only the GUI mode, window handle, error code, log path and command line into the
		/// native block. Other native fields are left unchanged, and the mirror itself is not
		/// updated.
		/// </summary>
		public void _SWFlashSetCommonData(_CFlashCommonData c)
		{
			unsafe
			{
				*(int *) ((int)m_psSWFData + 444) = c.bGuiMode;
				*(int *) ((int)m_psSWFData + 480) = c.hGuiWnd.ToInt32();
				*(int *) ((int)m_psSWFData + 488) = c.nErrorCode;
				// Each string is converted into a temporary ANSI buffer and handed to
				// AssignAnsiString. The buffer is released as soon as that call returns.
				System.IntPtr ansiLogFilePath = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(c.strLogFilePath);
				Module1.AssignAnsiString((NativeHandle *) ((int)m_psSWFData + 400), (sbyte *) ansiLogFilePath.ToPointer());
				System.Runtime.InteropServices.Marshal.FreeHGlobal(ansiLogFilePath);
				// The command-line handle at 532 is never read back by _SWFlashGetCommonData, so
				// this class only writes it.
				System.IntPtr ansiCommandLine = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(c.strCommandLine);
				Module1.AssignAnsiString((NativeHandle *) ((int)m_psSWFData + 532), (sbyte *) ansiCommandLine.ToPointer());
				System.Runtime.InteropServices.Marshal.FreeHGlobal(ansiCommandLine);
			}
		}
		
		/// <summary>
		/// Each _Set method follows the same pattern: update the mirror field, then write the same
		/// value at its native offset. This keeps both sides in agreement for later reads.
		/// </summary>
		public void _SetSWFPRIPath(System.String pstrPRIPath)
		{
			unsafe
			{
				_m_psSWFData.strPRIPath = pstrPRIPath;
				System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pstrPRIPath);
				Module1.AssignAnsiString((NativeHandle *) ((int)m_psSWFData + 456), (sbyte *) intPtr.ToPointer());
				System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
			}
		}
		
		public void _SetSWFPRIName(System.String pstrPRIName)
		{
			unsafe
			{
				_m_psSWFData.strPRIName = pstrPRIName;
				System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pstrPRIName);
				Module1.AssignAnsiString((NativeHandle *) ((int)m_psSWFData + 460), (sbyte *) intPtr.ToPointer());
				System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
			}
		}
		
		public void _SetSWFPRIType(int nPRIType)
		{
			unsafe
			{
				_m_psSWFData.ePRIType = nPRIType;
				*(int *) ((int)m_psSWFData + 464) = nPRIType;
			}
		}
		
		public void _SetSWFCDMASKU(System.String pstrCDMASKU)
		{
			unsafe
			{
				_m_psSWFData.strSKU = pstrCDMASKU;
				System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pstrCDMASKU);
				Module1.AssignAnsiString((NativeHandle *) ((int)m_psSWFData + 468), (sbyte *) intPtr.ToPointer());
				System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
			}
		}
		
		public void _SetOutputFilesDirPath(System.String pstrOutputFilesDirPath)
		{
			unsafe
			{
				_m_psSWFData.strOutputFilesDirPath = pstrOutputFilesDirPath;
				System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pstrOutputFilesDirPath);
				Module1.AssignAnsiString((NativeHandle *) ((int)m_psSWFData + 508), (sbyte *) intPtr.ToPointer());
				System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
			}
		}
		
		public void _SetCDMAValidate(int bCDMAValidate)
		{
			unsafe
			{
				_m_psSWFData.bCDMAValidate = bCDMAValidate;
				*(int *) ((int)m_psSWFData + 472) = bCDMAValidate;
			}
		}
		
		/// <summary>
		/// The mode is stored first, and the stored native mode then decides where the string goes.
		/// IMSI_NUMBER sends it to offset 528 and IMSI_FILE to offset 436. For any other mode the
		/// string is dropped.
		/// </summary>
		public void _SetSWFIMSIMode(int nIMSIMode, String pstrIMSIData)
		{
			unsafe
			{
				_m_psSWFData.eIMSIMode = nIMSIMode;
				*(int *) ((int)m_psSWFData + 524) = nIMSIMode;
				if (*(int *) ((int)m_psSWFData + 524) == (int)IMSI_MODE.IMSI_NUMBER)
				{
					_m_psSWFData.strIMSIData = pstrIMSIData;
					System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pstrIMSIData);
					Module1.AssignAnsiString((NativeHandle *) ((int)m_psSWFData + 528), (sbyte *) intPtr.ToPointer());
					System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
				}
				else if (*(int *) ((int)m_psSWFData + 524) == (int)IMSI_MODE.IMSI_FILE)
				{
					_m_psSWFData.strIMSIdataFile = pstrIMSIData;
					System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pstrIMSIData);
					Module1.AssignAnsiString((NativeHandle *) ((int)m_psSWFData + 436), (sbyte *) intPtr.ToPointer());
					System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
				}
			}
		}
		
		public void _SetSWFSetDetectPort(System.String pstrCom)
		{
			unsafe
			{
				_m_psSWFData.strCurrentScanCOM = pstrCom;
				System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pstrCom);
				Module1.AssignAnsiString((NativeHandle *) ((int)m_psSWFData + 416), (sbyte *) intPtr.ToPointer());
				System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
			}
		}
		
		public void _SetSWFUmapFilename(System.String pstrUmapFilename)
		{
			unsafe
			{
				_m_psSWFData.strUmapFilename = pstrUmapFilename;
				System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pstrUmapFilename);
				Module1.AssignAnsiString((NativeHandle *) ((int)m_psSWFData + 420), (sbyte *) intPtr.ToPointer());
				System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
			}
		}
		
		/// <summary>
		/// Sets the count at offset 0 to the array length and writes each port into the first int
		/// of its 48-byte record, leaving the other record fields as they were. The mirror's
		/// asModemInfoList must already hold at least as many entries as the list.
		/// </summary>
		public void _SetSWFPortList(int[] aiPortList)
		{
			unsafe
			{
				*(int *) m_psSWFData = aiPortList.Length;
				_m_psSWFData.iNumOfModems = aiPortList.Length;
				int num = 0;
				while (num < aiPortList.Length)
				{
					_m_psSWFData.asModemInfoList[num].iGDLPortNumber = aiPortList[num];
					*(int *) ((int)m_psSWFData + 4 + num * 48) = aiPortList[num];
					num = num + 1;
				}
			}
		}
		
		public void _SetGDLWaitInterval(int iGDLWaitInterval)
		{
			m_iGDLWaitInterval = iGDLWaitInterval;
		}
		
		/// <summary>
		/// Reads the modem type at offset 36 of the first record whose present flag is set. If
		/// record 1 is the first present one, the read is at 4 + 48 + 36 = 88. With no present
		/// modem it falls back to record 0.
		/// </summary>
		public int _GetSWFDetectedModemType()
		{
			unsafe
			{
				return *(int *) ((int)m_psSWFData + 4 + GetFirstDetectedModemIndex() * 48 + 36);
			}
		}
		
		public void _SetForce(int bForce)
		{
			unsafe
			{
				_m_psSWFData.bForce = bForce;
				*(int *) ((int)m_psSWFData + 440) = bForce;
			}
		}
		
		/// <summary>
		/// Scans the records in order and returns the index of the first one with a non-zero
		/// present flag at record offset 44. It returns 0 when no flag is set or the count is zero,
		/// so callers cannot tell that case apart from a real match at index 0.
		/// </summary>
		private int GetFirstDetectedModemIndex()
		{
			unsafe
			{
				for (int i = 0; i < *(int *) ((int)m_psSWFData); i = i + 1)
				{
					if (*(int *) ((int)m_psSWFData + 4 + i * 48 + 44) != 0)
					{
						return i;
					}
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Frees native memory only on the explicit disposing path. Clearing the pointer afterwards
		/// leaves the field null instead of pointing at released memory.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				FreePaths();
				unsafe
				{
					Module1.FreeNative(m_psSWFData);
					m_psSWFData = null;
				}
			}
		}
		
		/// <summary>
		/// Public disposal entry point. It suppresses finalization because the native resources
		/// have already been released.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
