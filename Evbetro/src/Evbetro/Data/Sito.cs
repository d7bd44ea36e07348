/*
 * Maps a row of the Siti table to an object through BaseObject, holding a name, a locality ID, and
 * a latitude and longitude kept as text. FromRecToObject and FromObjToRec copy the same five
 * columns in opposite directions, and Clear resets them. fillSiti loads every site into the shared
 * Globals.DtSiti, and GetFirst returns the site with the highest positive ID.
 */
using System;
using Dalsavex.Data;
using UnityEngine;

namespace Evbetro.Data
{
    public class Sito : Dalsavex.Data.BaseObject
    {
        private int pnID;
        private int pnID_Localita;
        private string psnome_sito;
        /// <summary>
        /// Latitude and longitude are stored and copied as strings, and nothing in this class
        /// parses them as numbers.
        /// </summary>
        private string pslatitudine;
        private string pslongitudine;

        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }
        public int mnID_Localita
        {
            get { return pnID_Localita; }
            set { pnID_Localita = value; }
        }
        public string msnome_sito
        {
            get { return psnome_sito; }
            set { psnome_sito = value; }
        }
        public string mslatitudine
        {
            get { return pslatitudine; }
            set { pslatitudine = value; }
        }
        public string mslongitudine
        {
            get { return pslongitudine; }
            set { pslongitudine = value; }
        }

    
        public Sito(Dalsavex.Data.DB db) : base(db)
        {
        }
        public Sito(int Id, Dalsavex.Data.DB db) : base("ID=" + Id, db)
        {
        }
        public Sito(Dalsavex.Data.DataRow dr, Dalsavex.Data.DB db) : base(dr, db)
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
        /// ObjectName and Tablename are both "Siti", the table that fillScubaDive joins on
        /// ScubaDive.ID_Sito.
        /// </summary>
        public override string ObjectName
        {
            get { return "Siti"; }
        }

        public override string Tablekey
        {
            get { return "ID"; }
        }

        public override string Tablename
        {
            get { return "Siti"; }
        }

        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ID_Localita"], ref pnID_Localita);
            DB.GetDbValue(moRiga["nome_sito"], ref psnome_sito);
            DB.GetDbValue(moRiga["latitudine"], ref pslatitudine);
            DB.GetDbValue(moRiga["longitudine"], ref pslongitudine);
        }
        public override void FromObjToRec()
        {
            // These column names mirror FromRecToObject, so a renamed column needs both methods
            // changed.
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ID_Localita"] = DB.SetDbValue(mnID_Localita, false);
            moRiga["nome_sito"] = DB.SetDbValue(msnome_sito);
            moRiga["latitudine"] = DB.SetDbValue(mslatitudine);
            moRiga["longitudine"] = DB.SetDbValue(mslongitudine);
        }
        public override void Clear()
        {
            // Unlike in ScubaDive, the locality ID is also reset to int.MinValue rather than 0.
            pnID = int.MinValue;
            pnID_Localita = int.MinValue;
            psnome_sito = "";
            pslatitudine = "";
            pslongitudine = "";
        }
        public override bool Validate() // Metodo virtual per la Validazione 
        {
            return true;
        }

        /// <summary> Riempimento Tabella Siti </summary>
        public static void fillSiti()
        {
            Globals.Db.Open();
            // Loads all sites sorted by nome_sito, and the result replaces Globals.DtSiti.
            Globals.DtSiti = Globals.Db.GetDataTable("SELECT ID, ID_Localita, nome_sito, latitudine, longitudine FROM Siti ORDER BY nome_sito");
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
        public static Sito GetFirst(DB db)
        {
            // ID>0 skips rows with zero or negative IDs, so a site stored with ID 0 is never
            // returned; the result is null when no positive ID exists or on any error.
            String sSQL = "SELECT ID FROM Siti WHERE ID>0 ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;
            try
            {
                db.Open();
                dr = db.GetDataRow(sSQL);
                // The connection is closed before the Sito is built from the ID.
                db.Close();
                if (dr == null || (object)dr == DBNull.Value)
                    return null;
                else
                    return new Sito(Convert.ToInt32(dr["ID"]), db);
            }
            catch (Exception)
            {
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
