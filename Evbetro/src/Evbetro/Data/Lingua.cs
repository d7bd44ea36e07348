/*
 * Maps rows of the Lingue table, each an ID with a language name, and also supplies a fixed
 * language list. fillLingue builds that list in memory without touching the database and stores it
 * in Globals.DtLingue. GetFirst reads the Lingue table itself, so the two sources are separate and
 * nothing here keeps them in step.
 */
using System;
using System.Collections.Generic;

using Dalsavex.Data;

namespace Evbetro.Data
{
    public class Lingua : BaseObject
    {
        public Lingua(DB db) : base(db)
        {
        }

        public Lingua(int Id, DB db) : base("ID=" + Id, db)
        {
        }

        public Lingua(DataRow dr, DB db) : base(dr, db)
        {
        }

        public override string Key
        {
            get
            {
                return this.mnID.ToString();
            }
        }
        protected override bool isPkIdentity
        {
            get
            {
                return true;
            }
        }


        public override string ObjectName
        {
            get
            {
                return "Lingue";
            }
        }

        public override string Tablekey
        {
            get
            {
                return "ID";
            }
        }

        public override string Tablename
        {
            get
            {
                return "Lingue";
            }
        }

        public override void FromRecToObject()
        {
            DB.GetDbValue(this.moRiga["ID"], ref this.pnID);
            DB.GetDbValue(this.moRiga["lingua"], ref this.pslingua);
        }

        public override void FromObjToRec()
        {
            this.moRiga["ID"] = DB.SetDbValue(this.mnID, false);
            this.moRiga["lingua"] = DB.SetDbValue(this.mslingua, true);
        }

        public override void Clear()
        {
            this.pnID = int.MinValue;
            // Unlike the string fields of the gauge classes, the language name is cleared to null
            // rather than an empty string.
            this.pslingua = null;
        }

        public override bool Validate()
        {
            return true;
        }

        private int pnID;
        public int mnID
        {
            get
            {
                return this.pnID;
            }
            set
            {
                this.pnID = value;
            }
        }

        private string pslingua;
        public string mslingua
        {
            get
            {
                return this.pslingua;
            }
            set
            {
                this.pslingua = value;
            }
        }


        /// <summary>
        /// Replaces Globals.DtLingue with a new table on every call. The six rows are fixed, with
        /// IDs 1 to 6 in order; for example, ID 3 is Français.
        /// </summary>
        public static void fillLingue()
        {
            DataTable table = new DataTable();
            // The columns are set before any row is added, so each object array lines up as ID,
            // then lingua.
            table.Columns = new List<string>(new string[] { "ID", "lingua" });
            table.AddRow(new Object[] { 1, "Italiano" });
            table.AddRow(new Object[] { 2, "English" });
            table.AddRow(new Object[] { 3, "Français" });
            table.AddRow(new Object[] { 4, "Deutsch" });
            table.AddRow(new Object[] { 5, "Español" });
            table.AddRow(new Object[] { 6, "Chinese" });
            Globals.DtLingue = table;
        }


        /// <summary>
        /// Returns false for every ID; the catch branch would count the language as in use, so that
        /// it cannot be deleted.
        /// </summary>
        public static bool RisultaUtilizzato(DB db, int ID)
        {
            try
            {
                return false;
            }
            catch (Exception ex)
            {
                // Nel dubbio rendi non eliminabile
                return true;
            }

        }


        /// <summary>
        /// Reads the actual Lingue table rather than the in-memory list and returns the language
        /// with the highest ID. It returns null when no row comes back or on any error.
        /// </summary>
        public static Lingua GetFirst(DB db)
        {
            // Estrae i dati
            string sql = "SELECT ID FROM Lingue ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;

            try
            {
                db.Open();

                dr = db.GetDataRow(sql);

                db.Close();


                if (dr != null && (object)dr != DBNull.Value)
                {
                    return new Lingua(Convert.ToInt32(dr["ID"]), db);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Nel dubbio restituisce null
                db.Close();
                return null;
            }

        }


        /// <summary>
        /// Cleanup is left entirely to the base class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }


}
