/*
 * Tests CSWFlashLib through its managed getters and setters and, where no getter field is checked,
 * by reading its native block at fixed byte offsets. Each test builds a freshly initialized
 * library inside a using block, so that library is disposed when the test ends.
 */
using System;
using SWFlashLib;
using Xunit;

public unsafe class CSWFlashLibTests
{
	/// <summary>
	/// Every test gets its library here, so each one starts from its own newly initialized block.
	/// </summary>
	private static CSWFlashLib NewLibrary()
	{
		CSWFlashLib flash = new CSWFlashLib();
		flash._SWFlashLibInit();
		return flash;
	}

	// The engine's view of a string slot: a 4-byte address of ANSI text.
	private static string NativeString(CSWFlashLib flash, int offset)
	{
		// A null sbyte pointer yields an empty string, so an empty slot reads as "".
		return new string((sbyte *) *(int *) ((byte *) flash.GetSWFDataPtr() + offset));
	}

	[Fact]
	public void NewLibraryReadsEightEmptyModems()
	{
		using (CSWFlashLib flash = NewLibrary())
		{
			_CFlashCommonData data = flash._SWFlashGetCommonData();

			Assert.Equal(8, data.iNumOfModems);
			Assert.Equal(8, data.asModemInfoList.Length);
			// Construction counts eight modem records but leaves every string slot empty, and the
			// getter reports those slots as "" rather than null.
			Assert.All(data.asModemInfoList, m => Assert.Equal("", m.strESN));
			Assert.All(data.asModemInfoList, m => Assert.Equal(0, m.bModemPresent));
			Assert.Equal("", data.strIMEI);
			Assert.Equal("", data.strIMSIData);
			Assert.Equal(0, data.bForce);
			Assert.Equal(0, data.bGuiMode);
			Assert.Equal(IntPtr.Zero, data.hGuiWnd);
		}
	}

	[Fact]
	public void SetCommonDataHandsGuiSettingsToTheEngine()
	{
		using (CSWFlashLib flash = NewLibrary())
		{
			_CFlashCommonData c = new _CFlashCommonData();
			c.bGuiMode = 1;
			c.hGuiWnd = new IntPtr(0x1234);
			c.nErrorCode = 17;
			c.strLogFilePath = "/var/log/swflash.log";
			c.strCommandLine = "-port 3 -force";
			flash._SWFlashSetCommonData(c);

			_CFlashCommonData data = flash._SWFlashGetCommonData();
			Assert.Equal(1, data.bGuiMode);
			Assert.Equal(new IntPtr(0x1234), data.hGuiWnd);
			Assert.Equal(17, data.nErrorCode);
			Assert.Equal("/var/log/swflash.log", data.strLogFilePath);
			// The command line is read straight from the block at offset 532 instead of from the
			// returned data.
			Assert.Equal("-port 3 -force", NativeString(flash, 532));

			// Setting a null path empties the slot, and reading it back gives "" again.
			c.strLogFilePath = null;
			flash._SWFlashSetCommonData(c);
			Assert.Equal("", flash._SWFlashGetCommonData().strLogFilePath);
		}
	}

	[Fact]
	public void FlashParametersReadBack()
	{
		using (CSWFlashLib flash = NewLibrary())
		{
			flash._SetSWFPRIPath("/pri/gsm.pri");
			flash._SetSWFPRIName("GSM Europe");
			flash._SetSWFPRIType(2);
			// Non-ASCII characters must come back unchanged after being stored as native text and
			// read back.
			flash._SetSWFCDMASKU("SKU-Größe-é");
			flash._SetOutputFilesDirPath("/out");
			flash._SetCDMAValidate(1);
			flash._SetForce(1);
			flash._SetSWFSetDetectPort("COM7");
			flash._SetSWFUmapFilename("umap.bin");

			_CFlashCommonData data = flash._SWFlashGetCommonData();
			Assert.Equal("/pri/gsm.pri", data.strPRIPath);
			Assert.Equal("GSM Europe", NativeString(flash, 460));
			Assert.Equal(2, data.ePRIType);
			Assert.Equal("SKU-Größe-é", data.strSKU);
			Assert.Equal("/out", data.strOutputFilesDirPath);
			Assert.Equal(1, data.bCDMAValidate);
			Assert.Equal(1, data.bForce);
			Assert.Equal("COM7", data.strCurrentScanCOM);
			Assert.Equal("umap.bin", data.strUmapFilename);
		}
	}

	[Fact]
	public void ImsiModeChoosesWhereTheTextGoes()
	{
		using (CSWFlashLib flash = NewLibrary())
		{
			// Each mode writes its text to its own field, so setting the file mode leaves the
			// number stored just before it in place.
			flash._SetSWFIMSIMode((int)IMSI_MODE.IMSI_NUMBER, "310150123456789");
			flash._SetSWFIMSIMode((int)IMSI_MODE.IMSI_FILE, "/imsi/list.txt");
			_CFlashCommonData data = flash._SWFlashGetCommonData();
			Assert.Equal((int)IMSI_MODE.IMSI_FILE, data.eIMSIMode);
			Assert.Equal("310150123456789", data.strIMSIData);
			Assert.Equal("/imsi/list.txt", data.strIMSIdataFile);

			// IMSI_NONE changes only the mode, and its text is ignored.
			flash._SetSWFIMSIMode((int)IMSI_MODE.IMSI_NONE, "ignored");
			data = flash._SWFlashGetCommonData();
			Assert.Equal((int)IMSI_MODE.IMSI_NONE, data.eIMSIMode);
			Assert.Equal("310150123456789", data.strIMSIData);
			Assert.Equal("/imsi/list.txt", data.strIMSIdataFile);
		}
	}

	[Fact]
	public void PortListStoresEachPortInItsSlot()
	{
		using (CSWFlashLib flash = NewLibrary())
		{
			flash._SWFlashGetCommonData();
			// Two ports set the modem count to 2, so the returned record list shrinks to two
			// entries.
			flash._SetSWFPortList(new int[] { 3, 5 });

			_CFlashCommonData data = flash._SWFlashGetCommonData();
			Assert.Equal(2, data.iNumOfModems);
			Assert.Equal(new int[] { 3, 5 }, Array.ConvertAll(data.asModemInfoList, m => m.iGDLPortNumber));
		}
	}

	[Fact]
	public void DetectedModemTypeComesFromTheFirstPresentSlot()
	{
		using (CSWFlashLib flash = NewLibrary())
		{
			// Modem records start 4 bytes into the block and are 48 bytes apart, with the type at
			// +36 and the present flag at +44.
			byte * block = (byte *) flash.GetSWFDataPtr();
			*(int *) (block + 4 + 36) = (int)MODEM_TYPE.CDMA_MODEM;
			// With no record flagged present, the type in record 0 is reported.
			Assert.Equal((int)MODEM_TYPE.CDMA_MODEM, flash._GetSWFDetectedModemType());

			*(int *) (block + 4 + 48 + 36) = (int)MODEM_TYPE.GSM_MODEM;
			*(int *) (block + 4 + 48 + 44) = 1;
			// Once record 1 is flagged present, its type is reported instead.
			Assert.Equal((int)MODEM_TYPE.GSM_MODEM, flash._GetSWFDetectedModemType());
		}
	}
}
