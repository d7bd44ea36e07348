/*
 * Maps one row of the ConfigEvbetroUCI table to an object holding a language ID, a UM value and
 * two version values. The DB-only constructor loads the row with the highest ID by building a
 * second instance from that ID and copying its fields. The other constructors pass either an ID
 * filter or a ready row to the base. FromRecToObject and FromObjToRec copy the fields between the
 * object and the row held in moRiga.
 */
using Dalsavex.Data;
using System;

namespace Evbetro.Data
{
    public class ConfigEvbetroUCI : BaseObject
    {
        #region Property

        private int pnID;
        private int pnID_Lingua;
        private int pnUM;
        private string psVersione;
        private int pnVersionNumber;

        public int mnID { get { return pnID; } set { pnID = value; } }
        public int mnID_Lingua { get { return pnID_Lingua; } set { pnID_Lingua = value; } }
        public int mnUM { get { return pnUM; } set { pnUM = value; } }
        public string msVersione { get { return psVersione; } set { psVersione = value; } }
        public int mnVersionNumber { get { return pnVersionNumber; } set { pnVersionNumber = value; } }
        #endregion

        #region Colostruttori

        /// <summary>
        /// Picks the row with the largest ID, builds a second instance through the ID constructor
        /// and copies its five fields into this one. With an empty table nothing is copied. Any
        /// exception is caught and dropped, so the object keeps the values it had after base(db).
        /// </summary>
        public ConfigEvbetroUCI(DB db)
            : base(db)
        {

            // Istanzio l'ultimo parametro
            string sql = "SELECT ID FROM ConfigEvbetroUCI ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;
            try
            {
                db.Open();
                dr = db.GetDataRow(sql);
                db.Close();

                // The cast to object makes this a reference check against the DBNull singleton
                // rather than a value comparison.
                if (dr != null && (object)dr != DBNull.Value)
                {
                    ConfigEvbetroUCI config = new ConfigEvbetroUCI(Convert.ToInt32(dr["ID"]), db);
                    this.mnID = config.mnID;
                    this.mnID_Lingua = config.mnID_Lingua;
                    this.mnUM = config.mnUM;
                    this.mnVersionNumber = config.mnVersionNumber;
                    this.msVersione = config.msVersione;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hands the base the filter text "ID=&lt;Id&gt;", for example "ID=3" for Id 3.
        /// </summary>
        public ConfigEvbetroUCI(int Id, DB db)
            : base("ID=" + Id, db) { }

        public ConfigEvbetroUCI(DataRow dr, DB db)
            : base(dr, db) { }

        #endregion

        #region Abstract methods - BaseObject

        public override string Key { get { return mnID.ToString(); } }
        protected override bool isPkIdentity { get { return true; } }
        public override string ObjectName { get { return "ConfigEvbetroUCI"; } }
        public override string Tablekey { get { return "ID"; } }
        public override string Tablename { get { return "ConfigEvbetroUCI"; } }

        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ID_Lingua"], ref pnID_Lingua);
            DB.GetDbValue(moRiga["UM"], ref pnUM);
            DB.GetDbValue(moRiga["Versione"], ref psVersione);
            DB.GetDbValue(moRiga["VersionNumber"], ref pnVersionNumber);
        }

        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ID_Lingua"] = DB.SetDbValue(mnID_Lingua, false);
            moRiga["UM"] = DB.SetDbValue(mnUM, false);
            moRiga["Versione"] = DB.SetDbValue(msVersione, false);
            moRiga["VersionNumber"] = DB.SetDbValue(mnVersionNumber, false);
        }

        public override void Clear()
        {
            // With this value Key reads "-2147483648". The version defaults are the string "1.0.0"
            // and the number 100.
            pnID = Int32.MinValue;
            pnID_Lingua = 0;
            pnUM = 0;
            psVersione = "1.0.0";
            pnVersionNumber = 100;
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

        #endregion

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
