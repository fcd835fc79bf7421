/*
 * Initializes the flash library, sets PRI path, CDMA SKU, ports and IMSI through setters, changes
 * GUI mode and log path on a fetched copy of the common data and writes it back, then prints the
 * re-read block.
 */
using System;
using SWFlashLib;

// Sets a few flash parameters as the GUI does, hands them to the engine, and reads the shared block back.
using (CSWFlashLib flash = new CSWFlashLib())
{
	flash._SWFlashLibInit();
	_CFlashCommonData data = flash._SWFlashGetCommonData();
	flash._SetSWFPRIPath("/opt/flash/pri/gsm.pri");
	flash._SetSWFCDMASKU("SKU-1042");
	flash._SetSWFPortList(new int[] { 3, 5 });
	flash._SetSWFIMSIMode((int)IMSI_MODE.IMSI_NUMBER, "310150123456789");
	data.bGuiMode = 1;
	data.strLogFilePath = "/tmp/swflash.log";
	flash._SWFlashSetCommonData(data);

	// Fetched again so the printout shows what the engine now holds.
	data = flash._SWFlashGetCommonData();
	Console.WriteLine("PRI path:  " + data.strPRIPath);
	Console.WriteLine("CDMA SKU:  " + data.strSKU);
	// The cast back to IMSI_MODE prints the mode by name.
	Console.WriteLine("IMSI:      " + data.strIMSIData + " (mode " + (IMSI_MODE)data.eIMSIMode + ")");
	Console.WriteLine("GUI mode:  " + data.bGuiMode);
	Console.WriteLine("Log file:  " + data.strLogFilePath);
	Console.Write("Modems:    " + data.iNumOfModems + ", ports");
	foreach (_CFlashCommonData.ModemInfo modem in data.asModemInfoList)
	{
		Console.Write(" " + modem.iGDLPortNumber);
	}
	Console.WriteLine();
}
