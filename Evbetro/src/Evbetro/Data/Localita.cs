/*
 * Maps one row of the Localita table, keyed by an identity ID, onto three fields that BaseObject
 * loads, saves and deletes. FromRecToObject copies columns into fields, and FromObjToRec copies
 * them back before Save builds its SQL. Clear sets the ID to int.MinValue, which Key turns into
 * the string that makes Save run an INSERT without the ID and then read back the new one.
 */
using System;
using Dalsavex.Data;

namespace Evbetro.Data
{
    public class Localita : Dalsavex.Data.BaseObject
    {
        private int pnID;
        private int pnID_Nazione;
        private string psnome_localita;

        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }
        public int mnID_Nazione
        {
            get { return pnID_Nazione; }
            set { pnID_Nazione = value; }
        }
        public string msnome_localita
        {
            get { return psnome_localita; }
            set { psnome_localita = value; }
        }

        public Localita(DB db) : base(db)
        {
        }
        /// <summary>
        /// Loads the row with WHERE ID=&lt;Id&gt;; if no row matches, the object keeps the values
        /// set by Clear in the base constructor.
        /// </summary>
        public Localita(int Id, DB db) : base("ID=" + Id, db)
        {
        }

        public override string Key { get { return mnID.ToString(); } }

        protected override bool isPkIdentity
        {
            get { return true; }
        }

        public override string ObjectName
        {
            get { return "Localita"; }
        }

        public override string Tablekey
        {
            get { return "ID"; }
        }

        public override string Tablename
        {
            get { return "Localita"; }
        }

        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ID_Nazione"], ref pnID_Nazione);
            DB.GetDbValue(moRiga["nome_localita"], ref psnome_localita);
        }
        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ID_Nazione"] = DB.SetDbValue(mnID_Nazione, false);
            moRiga["nome_localita"] = DB.SetDbValue(msnome_localita);
        }
        public override void Clear()
        {
            pnID = int.MinValue;
            pnID_Nazione = 0;
            psnome_localita = "";
        }
        /// <summary>
        /// Always true, so Save never rejects the object as invalid.
        /// </summary>
        public override bool Validate()
        {
            return true;
        }
    }
}
