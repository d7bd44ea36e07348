using Dalsavex.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evbetro
{
	/// <summary>
	/// Because the class is static, its field initializers run once, in textual order, when the
	/// type is first accessed. That is also when the GameObject lookup below runs.
	/// </summary>
	public static class Globals
	{
		/// <summary>
		/// Defaults to false, and no code in this class reads it.
		/// </summary>
		public static bool isDebug = false;
		/// <summary>
		/// GameObject.Find runs only once, during static initialization. It returns null if no
		/// active object named AppManager exists in the scene at that moment. The lookup is never
		/// repeated, so the field stays null unless it is reassigned.
		/// </summary>
		public static GameObject mainGameObject = GameObject.Find("AppManager");
		/// <summary>
		/// Starts empty and stays empty until a caller assigns a folder.
		/// </summary>
		public static string LocalFolder = "";
		/// <summary>
		/// Display form of the version. VersionNumber below carries the same digits as an integer,
		/// so 1.0.3 corresponds to 103, and the two have to be changed together.
		/// </summary>
		public static string Versione = "1.0.3";
		/// <summary>
		/// Integer form of the version string above, which allows numeric comparison, such as
		/// checking whether 103 is greater than another build's number.
		/// </summary>
		public static int VersionNumber = 103;
		/// <summary>
		/// Stays false until setup code sets it, so readers can check it to see whether
		/// initialization has finished.
		/// </summary>
		public static bool flag_SetupOK = false;
		/// <summary>
		/// Null until a caller assigns a DB instance. Any member access on it before then throws a
		/// NullReferenceException.
		/// </summary>
		public static DB Db = null;
		/// <summary>
		/// Holds only the file name. The location is kept separately in dbPath, which starts empty.
		/// </summary>
		public static string DBName = "dati.db";
		public static string dbPath = "";
		/// <summary>
		/// Has no initializer, so it is null until a caller stores a canvas object in it.
		/// </summary>
		public static GameObject MainCanvas;
		/// <summary>
		/// The first of two server host names. Host2 below is kept alongside it as a separate
		/// field.
		/// </summary>
		public static string Host = "server1.divelog.example";
		public static string Host2 = "server2.divelog.example";
		/// <summary>
		/// These credentials are static strings, so any code in the process can read them or
		/// replace them by assignment.
		/// </summary>
		public static string login = "x";
		public static string password = "x";
		/// <summary>
		/// Declared nullable, so callers can set it to null to mean no value. It starts with a
		/// fixed date, not the current time.
		/// </summary>
		public static DateTime? UltimoAggiornamento = new DateTime(2016, 8, 30);
		/// <summary>
		/// Absolute path in Windows form. The backslash is escaped in the literal, so the value at
		/// runtime contains a single backslash.
		/// </summary>
		public static string DestFolder = "C:\\Evbetro";
		/// <summary>
		/// Holds a bare file name with no folder. The same applies to DeviceTxtFile, so the
		/// directory they are combined with depends on the code that uses them.
		/// </summary>
		public static string BatFile = "listDevice.bat";
		public static string DeviceTxtFile = "device.txt";

		/// <summary>
		/// Fully qualified with the Evbetro.Data namespace, although Dalsavex.Data is the namespace
		/// imported at the top. Null until assigned.
		/// </summary>
		public static Evbetro.Data.ConfigEvbetroUCI ApplicationPreference;
		/// <summary>
		/// Holds the currently selected logbook entry, shared by every reader. It is null until one
		/// is assigned.
		/// </summary>
		public static LogbookData LogbookDataSelected;
		//STATO
		public static float Progress = 0f;
		/// <summary>
		/// These flags start false and Progress starts at 0. They record the state of the current
		/// connection attempt and keep their last values until code overwrites them.
		/// </summary>
		public static bool InterfaceFound = false;
		public static bool DeviceFound = false;
		/// <summary>
		/// Kept apart from DeviceFound, so the two flags can differ, for example when a device is
		/// found that is not new.
		/// </summary>
		public static bool NewDeviceFound = false;

		/// <summary>
		/// Marks that a synchronization is running. It is independent of StopSynch: setting one
		/// never changes the other, because they are plain fields.
		/// </summary>
		public static bool IsSynching = false;
		/// <summary>
		/// A request to stop synchronization. It only takes effect if the synchronizing code checks
		/// it, and it stays true until some code clears it.
		/// </summary>
		public static bool StopSynch = false;

		/// <summary>
		/// Null whenever no device is assigned, so readers have to check for null before using it.
		/// </summary>
		public static Evbetro.Data.Device ConnectedDevice = null;

		//DataSet & DataTable
		public static DataTable DtSubacquei;
		/// <summary>
		/// Like DtSubacquei above, these tables are null until they are loaded and assigned. Every
		/// reader then shares the same instance, so a change made through one reader is seen by all
		/// of them.
		/// </summary>
		public static DataTable DtNazioni;
		public static DataTable DtSiti;
		public static DataTable DtLingue;

		//DEVICE
		public static List<DeviceCompatibility> DeviceCompatibilityList = new List<DeviceCompatibility>
		{
			new DeviceCompatibility { FirmwareVersion = 161, Model = 1, Hardware = 0, RevApi = 0 },
			new DeviceCompatibility { FirmwareVersion = 161, Model = 2, Hardware = 0, RevApi = 0 },
			new DeviceCompatibility { FirmwareVersion = 163, Model = 1, Hardware = 0, RevApi = 0 },
			new DeviceCompatibility { FirmwareVersion = 163, Model = 2, Hardware = 0, RevApi = 0 },
			new DeviceCompatibility { FirmwareVersion = 165, Model = 1, Hardware = 0, RevApi = 0 },
			new DeviceCompatibility { FirmwareVersion = 165, Model = 2, Hardware = 0, RevApi = 0 },
			new DeviceCompatibility { FirmwareVersion = 166, Model = 1, Hardware = 0, RevApi = 1 },
			new DeviceCompatibility { FirmwareVersion = 166, Model = 2, Hardware = 0, RevApi = 1 },
			new DeviceCompatibility { FirmwareVersion = 167, Model = 1, Hardware = 0, RevApi = 1 },
			new DeviceCompatibility { FirmwareVersion = 167, Model = 2, Hardware = 0, RevApi = 1 },
			new DeviceCompatibility { FirmwareVersion = 168, Model = 1, Hardware = 0, RevApi = 1 },
			new DeviceCompatibility { FirmwareVersion = 168, Model = 2, Hardware = 0, RevApi = 1 },
			new DeviceCompatibility { FirmwareVersion = 169, Model = 1, Hardware = 0, RevApi = 1 },
			new DeviceCompatibility { FirmwareVersion = 169, Model = 2, Hardware = 0, RevApi = 1 },
			new DeviceCompatibility { FirmwareVersion = 170, Model = 1, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 170, Model = 2, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 170, Model = 9, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 171, Model = 1, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 171, Model = 2, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 171, Model = 9, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 172, Model = 1, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 172, Model = 2, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 172, Model = 9, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 173, Model = 1, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 173, Model = 2, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 173, Model = 9, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 174, Model = 1, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 174, Model = 2, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 174, Model = 9, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 175, Model = 1, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 175, Model = 2, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 175, Model = 9, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 176, Model = 1, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 176, Model = 2, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 176, Model = 9, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 177, Model = 1, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 177, Model = 2, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 177, Model = 9, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 178, Model = 1, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 178, Model = 2, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 178, Model = 9, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 179, Model = 1, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 179, Model = 2, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 179, Model = 9, Hardware = 0, RevApi = 2 },
			new DeviceCompatibility { FirmwareVersion = 200, Model = 1, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 200, Model = 2, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 200, Model = 9, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 201, Model = 1, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 201, Model = 2, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 201, Model = 9, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 202, Model = 1, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 202, Model = 2, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 202, Model = 9, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 203, Model = 1, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 203, Model = 2, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 203, Model = 9, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 204, Model = 1, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 204, Model = 2, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 204, Model = 9, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 205, Model = 1, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 205, Model = 2, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 205, Model = 9, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 100, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 100, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 100, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 100, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 100, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 100, Model = 8, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 101, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 101, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 101, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 101, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 101, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 101, Model = 8, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 102, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 102, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 102, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 102, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 102, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 102, Model = 8, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 103, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 103, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 103, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 103, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 103, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 103, Model = 8, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 104, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 104, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 104, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 104, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 104, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 104, Model = 8, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 105, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 105, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 105, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 105, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 105, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 105, Model = 8, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 106, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 106, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 106, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 106, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 106, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 106, Model = 8, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 107, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 107, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 107, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 107, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 107, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 107, Model = 8, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 108, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 108, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 108, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 108, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 108, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 108, Model = 8, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 109, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 109, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 109, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 109, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 109, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 109, Model = 8, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 110, Model = 3, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 110, Model = 4, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 110, Model = 5, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 110, Model = 6, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 110, Model = 7, Hardware = 0, RevApi = 3 },
			new DeviceCompatibility { FirmwareVersion = 110, Model = 8, Hardware = 0, RevApi = 3 },
		};

		
		/// <summary>
		/// Declared after the compatibility list, so it is initialized after that list during
		/// static initialization. Its value only has meaning through the code that increments or
		/// resets it.
		/// </summary>
		public static int PollingCounter = 0;
	}
}
