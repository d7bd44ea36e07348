/*
 * Detects whether the local database file is present and upgrades an existing database in place.
 * CheckInstallazione only sets a setup flag when the file exists. UpdateDatabase runs a fixed
 * sequence: add the version columns if missing, read the stored version number, run data rewrites
 * gated on that number, add a language row and Chinese label columns, then stamp the current
 * version. Each SQL statement opens and closes Globals.Db around itself. The data rewrites, the
 * language insert and the final stamp each catch and log their own errors, so a failure there does
 * not stop later steps.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using Dalsavex.Data;
using UnityEngine.SceneManagement;
using System.Globalization;
namespace Evbetro
{
	public class Installazione:MonoBehaviour
	{
		
		/// <summary>
		/// Only ever sets the flag to true; when the file is missing the flag keeps whatever value
		/// it already had. The path is a plain concatenation, so LocalFolder must already end with
		/// a separator.
		/// </summary>
		public static void CheckInstallazione()
		{
			
			if (System.IO.File.Exists (Globals.LocalFolder + Globals.DBName)) 
			{
				Globals.flag_SetupOK = true;
			} 
		
				
			
		}

		/// <summary>
		/// Turns a value into text that can sit inside a single-quoted SQL literal: null becomes an
		/// empty string, and each quote is doubled, so it's becomes it''s.
		/// </summary>
		private static string SqlText(object value)
		{
			return value == null ? "" : value.ToString().Replace("'", "''");
		}

		
		/// <summary>
		/// Order matters: the version columns must exist before the version is read, the gated
		/// steps must see the old number, and the new version is stamped last.
		/// </summary>
		public static void UpdateDatabase()
		{
			string sql;
			int vn;

			//TABELLA CONFIG  
			try
			{

				// Any failure of this probe is taken to mean the Versione column is missing.
				sql="SELECT Versione FROM ConfigEvbetroUCI";
				Globals.Db.Open();
				Globals.Db.GetDataTable(sql);
				Globals.Db.Close();



			}
			catch
			{
				Debug.Log("campo versione non esiste");

				// This catch block is not itself guarded: if an ALTER fails, the exception leaves
				// UpdateDatabase and no later step runs.
				sql = "ALTER TABLE ConfigEvbetroUCI ADD COLUMN Versione TEXT;";
				Globals.Db.Open();
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();
				

				sql = "ALTER TABLE ConfigEvbetroUCI ADD COLUMN VersionNumber NUMERIC;";
				Globals.Db.Open();
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				// A database that lacked the columns is treated as version 100, so the vn == 100
				// rewrite below runs on it.
				sql = "UPDATE ConfigEvbetroUCI SET Versione ='1.0.0', VersionNumber=100" ;

				Globals.Db.Open();
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();
			}

			
			sql="SELECT VersionNumber FROM ConfigEvbetroUCI";
			Globals.Db.Open();
			DataRow dr =Globals.Db.GetDataRow (sql);
			Globals.Db.Close();

			vn = 0;
			// With no config row, vn stays 0. Stored text that is not an integer makes Int32.Parse
			// throw, and that exception is not caught here.
			if (dr.Values.Count > 0) 
			{
				vn = Int32.Parse(dr ["VersionNumber"].ToString ());
			}



			//TABELLA SCUBADIVE
			//aggiornamento immersioni SCUBA

			try
			{
				// Runs only for exactly 100; a database with no config row (vn 0) skips it.
				if (vn == 100) {
					sql = "SELECT ID, PTissueStartSerialize FROM ScubaDive";
					Globals.Db.Open ();
					DataTable dt = Globals.Db.GetDataTable (sql);
					Globals.Db.Close ();
					foreach (DataRow idr in dt.Rows) {
						string pstring = idr ["PTissueStartSerialize"].ToString ();
						string[] pstringarray = pstring.Split (';');
						Collection<double> mp = new Collection<double> ();
						for (int i = 0; i < pstringarray.Length; i++) {
							// Commas become dots and parsing is culture-invariant, so "0,5" and
							// "0.5" both read as 0.5; times 2^14 (16384) that gives 8192. An empty
							// column splits into one empty element, which fails to parse and ends
							// the loop in the catch, leaving earlier rows already rewritten.
							double d = double.Parse (pstringarray [i].Replace (",", "."), CultureInfo.InvariantCulture);
							d = d * Math.Pow (2, 14);
							mp.Add (d);
						}

						// p.ToString() uses the current culture, so the decimal separator written
						// back depends on the device settings.
						string ps = string.Join (";", mp.ToArray ().Select (p => p.ToString ()).ToArray ());

						sql = "UPDATE ScubaDive SET PTissueStartSerialize ='" + SqlText (ps) + "' WHERE ID='" + SqlText (idr ["ID"]) + "'";
						Globals.Db.Open ();
						Globals.Db.ExecuteNonQuery (sql);
						Globals.Db.Close ();



					
					}
				}
			}
			catch
			{
				Debug.LogError("errore aggiornamento immersioni SCUBA");
			}







			//aggiorna serial number in ID in Device e FreeDive
			try
			{
				// Also runs for vn 0 and 100. For each device, rows in FreeDive, ScubaDive and
				// GaugeDive whose ID_Device holds the serial number are repointed to the device's
				// ID.
				if (vn <= 101) {
					sql = "SELECT ID, serial_number FROM Device";
					Globals.Db.Open ();
					DataTable dt = Globals.Db.GetDataTable (sql);
					Globals.Db.Close ();
					foreach (DataRow idr in dt.Rows) {
						sql = "UPDATE FreeDive SET ID_Device ='" + SqlText (idr ["ID"]) + "' WHERE ID_Device='" + SqlText (idr ["serial_number"]) + "'";
						Globals.Db.Open ();
						Globals.Db.ExecuteNonQuery (sql);
						Globals.Db.Close ();
						sql = "UPDATE ScubaDive SET ID_Device ='" + SqlText (idr ["ID"]) + "' WHERE ID_Device='" + SqlText (idr ["serial_number"]) + "'";
						Globals.Db.Open ();
						Globals.Db.ExecuteNonQuery (sql);
						Globals.Db.Close ();
						sql = "UPDATE GaugeDive SET ID_Device ='" + SqlText (idr ["ID"]) + "' WHERE ID_Device='" + SqlText (idr ["serial_number"]) + "'";
						Globals.Db.Open ();
						Globals.Db.ExecuteNonQuery (sql);
						Globals.Db.Close ();

					}
				}
			}
			catch 
			{
				Debug.LogError("errore aggiornamento serial number in immersioni");
			}

			//TABELLA Lingue
			//aggiorna lingua cinese in Lingue
			try {

				// The row is inserted only when ID 6 is absent, so repeated runs add no duplicate.
				sql = "SELECT lingua FROM Lingue WHERE ID=6";
				Globals.Db.Open ();
				DataTable dt = Globals.Db.GetDataTable (sql);
				Globals.Db.Close ();
				if (dt.Rows.Count == 0) {
					Debug.Log ("campo Chinese in Lingue non esiste");

					sql = "INSERT INTO Lingue (ID,lingua) VALUES (6,'Chinese');";
					Globals.Db.Open ();
					Globals.Db.ExecuteNonQuery (sql);
					Globals.Db.Close ();
				}
			
			}
			catch 
			{
				Debug.Log("problemi nel gestire lingua cinese in Lingue");
			}

			//TABELLA CurrentCondition

			try
			{
							
				// Labels are written only in the catch, right after the column is added, so later
				// runs leave existing Chinese text untouched.
				sql="SELECT Chinese FROM CurrentCondition";
				Globals.Db.Open();
				Globals.Db.GetDataTable(sql);
				Globals.Db.Close();



			}
			catch
			{
				Debug.Log("campo Chinese in CurrentCondition non esiste");

				sql = "ALTER TABLE CurrentCondition ADD COLUMN Chinese TEXT;";
				Globals.Db.Open();
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE CurrentCondition SET Chinese ='' WHERE ID=0";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE CurrentCondition SET Chinese ='毫不' WHERE ID=1";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE CurrentCondition SET Chinese ='轻' WHERE ID=2";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE CurrentCondition SET Chinese ='中等' WHERE ID=3";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE CurrentCondition SET Chinese ='长处' WHERE ID=4";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();
			}


			//TABELLA VisibilityCondition

			try
			{
				
				sql="SELECT Chinese FROM VisibilityCondition";
				Globals.Db.Open();
				Globals.Db.GetDataTable(sql);
				Globals.Db.Close();



			}
			catch
			{
				Debug.Log("campo Chinese in VisibilityCondition non esiste");

				sql = "ALTER TABLE VisibilityCondition ADD COLUMN Chinese TEXT;";
				Globals.Db.Open();
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE VisibilityCondition SET Chinese ='' WHERE ID=0";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE VisibilityCondition SET Chinese ='毫不' WHERE ID=1";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE VisibilityCondition SET Chinese ='差' WHERE ID=2";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE VisibilityCondition SET Chinese ='好' WHERE ID=3";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();



				Globals.Db.Open();
				sql = "UPDATE VisibilityCondition SET Chinese ='佳' WHERE ID=4";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();
			}



			//TABELLA WeatherCondition

			try
			{

				

				// Unlike the two tables above, this one gets labels for IDs 0 through 5.
				sql="SELECT Chinese FROM WeatherCondition";
				Globals.Db.Open();
				Globals.Db.GetDataTable(sql);
				Globals.Db.Close();



			}
			catch
			{
				Debug.Log("campo Chinese in WeatherCondition non esiste");

				sql = "ALTER TABLE WeatherCondition ADD COLUMN Chinese TEXT;";
				Globals.Db.Open();
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE WeatherCondition SET Chinese ='' WHERE ID=0";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE WeatherCondition SET Chinese ='晴朗' WHERE ID=1";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE WeatherCondition SET Chinese ='阴天' WHERE ID=2";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();

				Globals.Db.Open();
				sql = "UPDATE WeatherCondition SET Chinese ='雨天' WHERE ID=3";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();



				Globals.Db.Open();
				sql = "UPDATE WeatherCondition SET Chinese ='有雾' WHERE ID=4";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();


				Globals.Db.Open();
				sql = "UPDATE WeatherCondition SET Chinese ='晚' WHERE ID=5";
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();
			}

			


			//update in ConfigEvbetroUCI	
			try
			{
				// There is no WHERE clause, so every config row is stamped. VersionNumber is
				// placed unquoted in the SQL. Once the stored number exceeds 101, neither gated
				// rewrite runs again.
				sql = "UPDATE ConfigEvbetroUCI SET Versione ='" + SqlText(Globals.Versione) + "', VersionNumber=" + Globals.VersionNumber;
				Globals.Db.Open();
				Globals.Db.ExecuteNonQuery(sql);
				Globals.Db.Close();
			}
			catch
			{
				Debug.LogError("errore aggiornamento versione");
			}

		}

	}

}
