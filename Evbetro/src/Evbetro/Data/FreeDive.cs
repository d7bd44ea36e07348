/*
 * Maps one row of the FreeDive table: a dive's numbering, timing, conditions, and its diver, site
 * and device references. DiveLenght exposes the stored tick count as a TimeSpan. fillFreeDive
 * loads every free dive of Globals.ConnectedDevice, joined with site and device data, into that
 * device's DtFree table, which Device.ProgressiveNumberDiveCollection later reads. GetFirst loads
 * the row with the highest ID.
 */
using Dalsavex.Data;
using System;
using UnityEngine;

namespace Evbetro.Data
{
    public class FreeDive : BaseObject
    {

        #region Property
        private int pnID;
        private int pnProgressiveNumber;
        private int pnDiveType;
        private string psDiveStart;
        /// <summary>
        /// Duration in TimeSpan ticks of 100 ns each; DiveLenght converts to and from this value.
        /// </summary>
        private long pnDiveLenghtTicks;
        private int pnWeather;
        private float pnAirTemperature;
        private int pnCurrent;
        private int pnVisibility;
        private string psNote;
        private int pnID_Subacqueo;
        private int pnID_Sito;
        /// <summary>
        /// Text column: fillFreeDive matches it against the device's numeric ID written as text,
        /// for example "7" for device 7.
        /// </summary>
        private string psID_Device;
        private string psNomeSub;

        private int pnTotalElapsedSeconds;

        public int mnID { get { return pnID; } set { pnID = value; } }
        public int mnProgressiveNumber { get { return pnProgressiveNumber; } set { pnProgressiveNumber = value; } }
        public int mnDiveType { get { return pnDiveType; } set { pnDiveType = value; } }
        public string msDiveStart { get { return psDiveStart; } set { psDiveStart = value; } }
        public long mnDiveLenghtTicks { get { return pnDiveLenghtTicks; } set { pnDiveLenghtTicks = value; } }
        public int mnWeather { get { return pnWeather; } set { pnWeather = value; } }
        public float mnAirTemperature { get { return pnAirTemperature; } set { pnAirTemperature = value; } }
        public int mnCurrent { get { return pnCurrent; } set { pnCurrent = value; } }
        public int mnVisibility { get { return pnVisibility; } set { pnVisibility = value; } }
        public string msNote { get { return psNote; } set { psNote = value; } }
        public int mnID_Subacqueo { get { return pnID_Subacqueo; } set { pnID_Subacqueo = value; } }
        public int mnID_Sito { get { return pnID_Sito; } set { pnID_Sito = value; } }
        public string msID_Device { get { return psID_Device; } set { psID_Device = value; } }
        /// <summary>
        /// Round trip through ticks: 90 seconds become 900000000 ticks, and those ticks read back
        /// as 00:01:30.
        /// </summary>
        public TimeSpan DiveLenght
        {
            get
            {
                return TimeSpan.FromTicks(pnDiveLenghtTicks);
            }
            set
            {
                pnDiveLenghtTicks = value.Ticks;
            }
        }

        public string msNomeSub { get { return psNomeSub; } set { psNomeSub = value; } }
        public int mnTotalElapsedSeconds { get { return pnTotalElapsedSeconds; } set { pnTotalElapsedSeconds = value; } }
        #endregion

        #region Construttori

        public FreeDive(DB db) : base(db)
        {
        }

        public FreeDive(int Id, DB db) : base("ID=" + Id, db) { }

        public FreeDive(DataRow dr, DB db) : base(dr, db) { }
        #endregion

        #region Abstract methods - BaseObject

        public override string Key { get { return mnID.ToString(); } }
        protected override bool isPkIdentity { get { return true; } }
        public override string ObjectName { get { return "FreeDive"; } }
        public override string Tablekey { get { return "ID"; } }
        public override string Tablename { get { return "FreeDive"; } }

        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ProgressiveNumber"], ref pnProgressiveNumber);
            DB.GetDbValue(moRiga["DiveType"], ref pnDiveType);
            DB.GetDbValue(moRiga["DiveStart"], ref psDiveStart);
            DB.GetDbValue(moRiga["DiveLenghtTicks"], ref pnDiveLenghtTicks);
            DB.GetDbValue(moRiga["Weather"], ref pnWeather);
            DB.GetDbValue(moRiga["AirTemperature"], ref pnAirTemperature);
            DB.GetDbValue(moRiga["Current"], ref pnCurrent);
            DB.GetDbValue(moRiga["Visibility"], ref pnVisibility);
            DB.GetDbValue(moRiga["Note"], ref psNote);
            DB.GetDbValue(moRiga["ID_Subacqueo"], ref pnID_Subacqueo);
            DB.GetDbValue(moRiga["ID_Sito"], ref pnID_Sito);
            DB.GetDbValue(moRiga["ID_Device"], ref psID_Device);
            DB.GetDbValue(moRiga["NomeSub"], ref psNomeSub);
            DB.GetDbValue(moRiga["TotalElapsedSeconds"], ref pnTotalElapsedSeconds);
        }

        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ProgressiveNumber"] = DB.SetDbValue(mnProgressiveNumber, false);
            moRiga["DiveType"] = DB.SetDbValue(mnDiveType, true);
            moRiga["DiveStart"] = DB.SetDbValue(msDiveStart, true);
            moRiga["DiveLenghtTicks"] = DB.SetDbValue(mnDiveLenghtTicks, false);
            moRiga["Weather"] = DB.SetDbValue(mnWeather, true);
            moRiga["AirTemperature"] = DB.SetDbValue(mnAirTemperature, false);
            moRiga["Current"] = DB.SetDbValue(mnCurrent, false);
            moRiga["Visibility"] = DB.SetDbValue(mnVisibility, false);
            moRiga["Note"] = DB.SetDbValue(msNote, true);
            moRiga["ID_Subacqueo"] = DB.SetDbValue(mnID_Subacqueo, false);
            moRiga["ID_Sito"] = DB.SetDbValue(mnID_Sito, false);
            // ID_Device is written from the string field, which fits the text comparison in
            // fillFreeDive.
            moRiga["ID_Device"] = DB.SetDbValue(msID_Device, false);
            moRiga["NomeSub"] = DB.SetDbValue(msNomeSub, false);
            moRiga["TotalElapsedSeconds"] = DB.SetDbValue(mnTotalElapsedSeconds, false);
        }

        public override void Clear()
        {
            pnID = Int32.MinValue;
            pnProgressiveNumber = 0;
            pnDiveType = 0;
            psDiveStart = "";
            pnDiveLenghtTicks = 0;
            pnWeather = 0;
            pnAirTemperature = 0.0f;
            pnCurrent = 0;
            pnVisibility = 0;
            psNote = "";
            pnID_Subacqueo = 0;
            pnID_Sito = 0;
            // The device reference defaults to the text "0" rather than an empty string. The ID
            // gets Int32.MinValue, so Key reads "-2147483648".
            psID_Device = "0";
            psNomeSub = "";
            pnTotalElapsedSeconds = 0;
        }

        public override bool Validate()
        {
            return true;
        }

        #endregion

        #region Metodi Statici

        /// <summary>
        /// Does nothing when no device is connected. Otherwise it replaces
        /// Globals.ConnectedDevice.DtFree with the result of one query. The query takes every
        /// FreeDive row whose ID_Device equals the device ID as text, left-joined with Siti for
        /// site name and coordinates and with Device for its name, highest ProgressiveNumber first.
        /// The column list leaves out ID_Device and TotalElapsedSeconds, so rows in DtFree do not
        /// carry them. There is no try here, so exceptions from the query reach the caller.
        /// </summary>
        public static void fillFreeDive()
        {
            if (Globals.ConnectedDevice != null)
            {
                Globals.Db.Open();
                Globals.ConnectedDevice.DtFree = Globals.Db.GetDataTable("SELECT FreeDive.ID, ID_Sito, ID_Subacqueo, FreeDive.NomeSub, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, Current, Visibility, Note, Device.name, Siti.nome_sito, Siti.latitudine, Siti.longitudine FROM FreeDive LEFT JOIN Siti ON FreeDive.ID_Sito = Siti.ID LEFT JOIN Device ON FreeDive.ID_Device = Device.ID  WHERE FreeDive.ID_Device=" + Globals.Db.DBFormat.TextToDb(Globals.ConnectedDevice.mnID.ToString()) + " ORDER BY ProgressiveNumber DESC");
                Globals.Db.Close();
            }

            // Logs the row count only when Globals.isDebug is set and a device is connected, the
            // same condition under which DtFree was just refilled.
            if (Globals.isDebug && Globals.ConnectedDevice != null)
            {
                UnityEngine.Debug.Log("" + Globals.ConnectedDevice.DtFree.Rows.Count + " record Free Dive");
            }
        }

        public static bool RisultaUtilizzato(DB db, int ID)
        {
            try
            {
                return false;

            }
            catch (Exception)
            {
                return true;
            }
        }


        /// <summary>
        /// Returns the FreeDive with the highest ID, built through the ID constructor, or null when
        /// the table is empty or any step throws. The catch closes the connection because the Close
        /// in the try may not have run.
        /// </summary>
        public static FreeDive GetFirst(DB db)
        {
            string sql = "SELECT ID FROM FreeDive ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;
            try
            {
                db.Open();
                dr = db.GetDataRow(sql);
                db.Close();

                if (dr != null && (object)dr != DBNull.Value)
                {
                    return new FreeDive(Convert.ToInt32(dr["ID"]), db);
                }
                return null;
            }
            catch (Exception)
            {
                db.Close();
                return null;
            }
        }

        #endregion

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
