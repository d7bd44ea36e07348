/*
 * Represents one hardware unit as a row of the Device table, with identity, firmware, serial, sync
 * and diver text fields, plus three in-memory tables of Scuba, Free and Gauge dives. Each static
 * lookup opens the shared DB, runs one query and closes it. GetFirst takes the highest ID, and
 * GetBySerialNumber matches serial number and model type and also stores the match in
 * Globals.ConnectedDevice. Every constructor starts the dive tables empty; they are filled from
 * outside, for instance by FreeDive.fillFreeDive, and ProgressiveNumberDiveCollection reads them.
 */
using Dalsavex.Data;
using System;
using System.Collections.Generic;
using System.Resources;
using UnityEngine;

namespace Evbetro.Data
{
    /// <summary>
    /// L'hardware su cui lavorano Scuba, Free ed il Gauge 
    /// </summary>
    public class Device : BaseObject
    {
        #region Property

        private int pnID;
        private string psname;
        private int pnmodel_type;
        private string psfw_version;
        private string psserial_number;
        private string psultima_sincronizzazione;
        private string psNomeSub;

        private string psDan_ID;
        private string psDan_Password;

        public int mnID { get { return pnID; } set { pnID = value; } }
        public string msname { get { return psname; } set { psname = value; } }
        public int mnmodel_type { get { return pnmodel_type; } set { pnmodel_type = value; } }
        public string msfw_version { get { return psfw_version; } set { psfw_version = value; } }
        public string msserial_number { get { return psserial_number; } set { psserial_number = value; } }
        public string msultima_sincronizzazione { get { return psultima_sincronizzazione; } set { psultima_sincronizzazione = value; } }
        public string msNomeSub { get { return psNomeSub; } set { psNomeSub = value; } }

        public string msDan_ID { get { return psDan_ID; } set { psDan_ID = value; } }
        public string msDan_Password { get { return psDan_Password; } set { psDan_Password = value; } }

        /// <summary>
        /// ProgressiveNumberDiveCollection expects a ProgressiveNumber column in each of these
        /// tables.
        /// </summary>
        public DataTable DtScuba { get; set; }
        public DataTable DtFree { get; set; }
        public DataTable DtGauge { get; set; }
        #endregion

        #region Colostruttori

        /// <summary>
        /// All three constructors create empty dive tables, so readers see empty tables rather than
        /// null unless a caller sets one to null.
        /// </summary>
        public Device(DB db) : base(db)
        {
            DtFree = new DataTable();
            DtGauge = new DataTable();
            DtScuba = new DataTable();
        }
        public Device(int Id, DB db)
            : base("ID=" + Id, db)
        {
            DtFree = new DataTable();
            DtGauge = new DataTable();
            DtScuba = new DataTable();
        }

        public Device(DataRow dr, DB db)
            : base(dr, db)
        {
            DtFree = new DataTable();
            DtGauge = new DataTable();
            DtScuba = new DataTable();
        }
        #endregion

        #region Abstract methods - BaseObject

        public override string Key { get { return mnID.ToString(); } }
        protected override bool isPkIdentity { get { return true; } }
        public override string ObjectName { get { return "Device"; } }
        public override string Tablekey { get { return "ID"; } }
        public override string Tablename { get { return "Device"; } }

        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["name"], ref psname);
            DB.GetDbValue(moRiga["model_type"], ref pnmodel_type);
            DB.GetDbValue(moRiga["fw_version"], ref psfw_version);
            DB.GetDbValue(moRiga["serial_number"], ref psserial_number);
            DB.GetDbValue(moRiga["ultima_sincronizzazione"], ref psultima_sincronizzazione);
            DB.GetDbValue(moRiga["NomeSub"], ref psNomeSub);
            DB.GetDbValue(moRiga["Dan_ID"], ref psDan_ID);
            DB.GetDbValue(moRiga["Dan_Password"], ref psDan_Password);
        }

        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["name"] = DB.SetDbValue(msname, true);
            moRiga["model_type"] = DB.SetDbValue(mnmodel_type, false);
            moRiga["fw_version"] = DB.SetDbValue(msfw_version, true);
            moRiga["serial_number"] = DB.SetDbValue(msserial_number, true);
            moRiga["ultima_sincronizzazione"] = DB.SetDbValue(msultima_sincronizzazione, true);
            moRiga["NomeSub"] = DB.SetDbValue(msNomeSub, true);
            moRiga["Dan_ID"] = DB.SetDbValue(msDan_ID, true);
            moRiga["Dan_Password"] = DB.SetDbValue(msDan_Password, true);
        }

        public override void Clear()
        {
            // Both the ID and the model type default to Int32.MinValue, so an unset device gives
            // Key "-2147483648". The text fields default to empty strings.
            pnID = Int32.MinValue;
            psname = "";
            pnmodel_type = Int32.MinValue;
            psfw_version = "";
            psserial_number = "";
            psultima_sincronizzazione = "";
            psNomeSub = "";

            psDan_ID = "";
            psDan_Password = "";
        }

        public override bool Validate()
        {
            return true;
        }

        #endregion

        #region Static methods

        //Torna true se risulta utilizzato, false se non è utilizzato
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
        /// Despite the name, the query sorts by ID descending and takes one row. It therefore
        /// returns the device with the highest ID, or null when the table is empty or the query
        /// throws.
        /// </summary>
        public static Device GetFirst(DB db)
        {
            string sql = "SELECT ID FROM Device ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;
            try
            {
                db.Open();
                dr = db.GetDataRow(sql);
                db.Close();

                if (dr != null && (object)dr != DBNull.Value)
                {
                    return new Device(Convert.ToInt32(dr["ID"]), db);
                }
                return null;
            }
            catch (Exception)
            {
                // Closing here covers a failure in Open or GetDataRow, where the Close inside the
                // try was not reached.
                db.Close();
                return null;
            }
        }

        /// <summary>
        /// Matches serial number and model type, orders by ID and uses only the first, lowest-ID
        /// row. SN is formatted with TextToDb and MT with NumToDb before being spliced into the
        /// SQL. On a match it sets Globals.ConnectedDevice and returns a separate instance for the
        /// same ID. With no match it sets that global to null. On an exception it leaves the global
        /// unchanged, returns null and logs only when Globals.isDebug is set.
        /// </summary>
        public static Device GetBySerialNumber(DB db, string SN, int MT)
        {
            string sql = "SELECT ID FROM Device WHERE serial_number=" + db.DBFormat.TextToDb(SN) + " AND model_type=" + db.DBFormat.NumToDb(MT) + " ORDER BY ID";
            DataTable dt = null;
            try
            {
                db.Open();
                dt = db.GetDataTable(sql);
                db.Close();

                if (dt != null && (object)dt != DBNull.Value && dt.Rows.Count > 0)
                {
                    Globals.ConnectedDevice = new Device(Convert.ToInt32(dt[0]["ID"]), db);
                    return new Device(Convert.ToInt32(dt[0]["ID"]), db);
                }
                Globals.ConnectedDevice = null;
                return null;
            }
            catch (Exception ex)
            {
                if (Globals.isDebug)
                {
                    Debug.LogError(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Uses the same filter as GetBySerialNumber but returns the NomeSub text of the lowest-ID
        /// match. With no match it returns an empty string and also sets Globals.ConnectedDevice to
        /// null. On an exception it returns an empty string and leaves that global as it was.
        /// </summary>
        public static string GetSubByDeviceSN(DB db, string SN, int MT)
        {
            string sql = "SELECT NomeSub FROM Device WHERE serial_number=" + db.DBFormat.TextToDb(SN) + " AND model_type=" + db.DBFormat.NumToDb( MT ) + " ORDER BY ID";
            DataTable dt = null;
            try
            {
                db.Open();
                dt = db.GetDataTable(sql);
                db.Close();

                if (dt != null && (object)dt != DBNull.Value && dt.Rows.Count > 0)
                {
                    return dt[0]["NomeSub"].ToString();
                }
                Globals.ConnectedDevice = null;
                return "";
            }
            catch (Exception ex)
            {
                if (Globals.isDebug)
                {
                    Debug.LogError(ex);
                }
                return "";
            }
        }

        #endregion

        /// <summary>
        /// Collects the ProgressiveNumber of every row, Scuba rows first, then Free, then Gauge,
        /// keeping duplicates and table order. For example, two Scuba rows with 5 and 4 and one
        /// Free row with 5 give [5, 4, 5]. A null or empty table is skipped. A value whose text is
        /// not an integer makes int.Parse throw, and the getter fails.
        /// </summary>
        public List<int> ProgressiveNumberDiveCollection
        {
            get
            {
                List<int> proNumCollection = new List<int>();
                if (DtScuba != null && DtScuba.Rows.Count > 0)
                {
                    foreach (DataRow dr in DtScuba.Rows)
                    {
                        proNumCollection.Add(int.Parse(dr["ProgressiveNumber"].ToString()));
                    }
                }
                if (DtFree != null && DtFree.Rows.Count > 0)
                {
                    foreach (DataRow dr in DtFree.Rows)
                    {
                        proNumCollection.Add(int.Parse(dr["ProgressiveNumber"].ToString()));
                    }
                }
                if (DtGauge != null && DtGauge.Rows.Count > 0)
                {
                    foreach (DataRow dr in DtGauge.Rows)
                    {
                        proNumCollection.Add(int.Parse(dr["ProgressiveNumber"].ToString()));
                    }
                }
                return proNumCollection;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
