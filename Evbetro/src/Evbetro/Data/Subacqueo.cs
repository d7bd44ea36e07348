/*
 * Maps a row of the Subacquei table to an object through BaseObject, holding the nome and cognome
 * text fields plus two Dan_ text fields. FromRecToObject and FromObjToRec copy the same five
 * columns in opposite directions, and Clear resets them to int.MinValue and empty strings.
 * fillSubacquei loads all rows into the shared Globals.DtSubacquei, and GetFirst returns the row
 * with the highest ID.
 */
using System;
using Dalsavex.Data;
using UnityEngine;

namespace Evbetro.Data
{
    public class Subacqueo : Dalsavex.Data.BaseObject
    {
        private int pnID;
        private string psnome;
        private string pscognome;
        private string psDan_ID;
        private string psDan_Password;

        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }
        public String msnome
        {
            get { return psnome; }
            set { psnome = value; }
        }
        public String mscognome
        {
            get { return pscognome; }
            set { pscognome = value; }
        }
        public String msDan_ID
        {
            get { return psDan_ID; }
            set { psDan_ID = value; }
        }
        public String msDan_Password
        {
            get { return psDan_Password; }
            set { psDan_Password = value; }
        }

  
        public Subacqueo(DB db) : base(db)
        {
        }
        public Subacqueo(int Id, DB db) : base("ID=" + Id, db)
        {
        }
        public Subacqueo(DataRow dr, DB db) : base(dr, db)
        {
        }

        /// <summary>
        /// After Clear the key text is "-2147483648".
        /// </summary>
        public override string Key { get { return mnID.ToString(); } }

        protected override bool isPkIdentity
        {
            get { return true; }
        }

        /// <summary>
        /// "Subacquei" is the table that fillSubacquei reads and whose rows DtSubacquei holds.
        /// </summary>
        public override string ObjectName
        {
            get { return "Subacquei"; }
        }

        public override string Tablekey
        {
            get { return "ID"; }
        }

        public override string Tablename
        {
            get { return "Subacquei"; }
        }

        public override void FromRecToObject()
        {
            // These column names must match the ones FromObjToRec writes and the ones
            // fillSubacquei selects.
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["nome"], ref psnome);
            DB.GetDbValue(moRiga["cognome"], ref pscognome);
            DB.GetDbValue(moRiga["Dan_ID"], ref psDan_ID);
            DB.GetDbValue(moRiga["Dan_Password"], ref psDan_Password);
        }
        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["nome"] = DB.SetDbValue(msnome);
            moRiga["cognome"] = DB.SetDbValue(mscognome);
            moRiga["Dan_ID"] = DB.SetDbValue(msDan_ID);
            moRiga["Dan_Password"] = DB.SetDbValue(msDan_Password);
        }
        public override void Clear()
        {
            // The ID goes to int.MinValue and every text field to "", the same empty values a new
            // record starts from.
            pnID = int.MinValue;
            psnome = "";
            pscognome = "";
            psDan_ID = "";
            psDan_Password = "";
        }
        public override bool Validate() // Metodo virtual per la Validazione 
        {
            return true;
        }
        /// <summary> Riempimento Tabella Subacquei </summary>
        public static void fillSubacquei()
        {
            Globals.Db.Open();
            // Rows are sorted by nome only, so rows with an equal nome come back in no set order.
            Globals.DtSubacquei = Globals.Db.GetDataTable("SELECT ID, nome, cognome, Dan_ID, Dan_Password FROM Subacquei ORDER BY nome");
            Globals.Db.Close();
        }
        /// <summary> Ritorna se il risultato è utilizzato da altre tabelle </summary>
        public static bool RisultaUtilizzato(DB db, int ID)
        {
            try
            {
                // Returns false for any ID.
                bool bRis = false;
                return bRis;
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary> Ritorna l'ultimo risultato disponibile </summary>
        public static Subacqueo GetFirst(DB db)
        {
            // Takes the highest ID with no filter, unlike Sito.GetFirst, which skips IDs of zero
            // or below.
            String sSQL = "SELECT ID FROM Subacquei ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;
            try
            {
                db.Open();
                dr = db.GetDataRow(sSQL);
                db.Close();
                // The result is null when the table has no rows.
                if (dr == null || (object)dr == DBNull.Value)
                    return null;
                else
                {
                    // The connection was closed above, so the ID constructor runs with db closed.
                    return new Subacqueo(Convert.ToInt32(dr["ID"]), db);
                }
            }
            catch (Exception)
            {
                // Any error closes db and returns null, the same result as an empty table.
                db.Close();
                return null;
            }
        }
        ///<summary>Implementazione IDIsposable</summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
