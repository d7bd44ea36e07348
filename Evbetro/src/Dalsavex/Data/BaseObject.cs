using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dalsavex.Data
{
    /// <summary>
    /// Oggetto legato a un record di una tabella: lo carica (FromRecToObject), lo salva (INSERT se nuovo, UPDATE
    /// per chiave altrimenti) e lo cancella. Apre e chiude il database da sé.
    /// </summary>
    public abstract class BaseObject : IDisposable
    {
        protected DB moDB;
        protected DataRow moRiga;

        /// <summary> Nuovo record </summary>
        public BaseObject(DB db)
        {
            moDB = db;
            moRiga = new DataRow();
            // Clear is virtual and runs here, before the derived constructor body, so it must not
            // rely on fields that the derived constructor sets.
            Clear();
        }

        /// <summary> Record letto con SELECT * FROM Tablename WHERE where; senza righe resta un nuovo record </summary>
        public BaseObject(string where, DB db) : this(db)
        {
            DataTable dt;
            db.Open();
            try
            {
                dt = db.GetDataTable("SELECT * FROM " + Tablename + " WHERE " + where);
            }
            finally
            {
                db.Close();
            }
            // With no matching row the object keeps its Clear values, and its key still marks it
            // as new.
            if (dt.Rows.Count > 0)
            {
                moRiga = dt[0];
                FromRecToObject();
            }
        }

        /// <summary> Record già letto </summary>
        public BaseObject(DataRow dr, DB db) : this(db)
        {
            moRiga = dr;
            FromRecToObject();
        }

        public abstract string Key { get; }
        protected abstract bool isPkIdentity { get; }
        public abstract string ObjectName { get; }
        public abstract string Tablekey { get; }
        public abstract string Tablename { get; }

        public abstract void FromRecToObject();
        public abstract void FromObjToRec();
        public abstract void Clear();
        public abstract bool Validate();

        /// <summary>
        /// Salva l'oggetto: INSERT se la chiave è Int32.MinValue (senza la chiave identity, il cui nuovo valore
        /// torna nell'oggetto), altrimenti UPDATE per chiave. Scrive solo le colonne della tabella.
        /// </summary>
        public virtual void Save()
        {
            // Validation fails before anything is written or the connection is opened.
            if (!Validate())
                throw new Exception(ObjectName + ": dati non validi");
            FromObjToRec();

            // Clear sets the key to Int32.MinValue, so an object that was never saved compares
            // equal to "-2147483648" here and is inserted.
            bool nuovo = Key == Int32.MinValue.ToString();
            moDB.Open();
            try
            {
                List<string> colonne = new List<string>();
                List<string> valori = new List<string>();
                // LIMIT 0 returns only the column names, so a value in the row with no matching
                // table column is never written.
                foreach (string colonna in moDB.GetDataTable("SELECT * FROM " + Tablename + " LIMIT 0").Columns)
                {
                    // On insert the identity key is left out so that the database assigns it.
                    if (!moRiga.ContainsKey(colonna) || nuovo && isPkIdentity && string.Equals(colonna, Tablekey, StringComparison.OrdinalIgnoreCase))
                        continue;
                    colonne.Add(colonna);
                    valori.Add(ValoreDb(moRiga[colonna]));
                }

                if (nuovo)
                {
                    moDB.ExecuteNonQuery("INSERT INTO " + Tablename + " (" + string.Join(", ", colonne) + ") VALUES (" + string.Join(", ", valori) + ")");
                    if (isPkIdentity)
                    {
                        // The new rowid comes back as a long, and FromRecToObject converts it into
                        // the key field.
                        moRiga[Tablekey] = moDB.LastInsertRowId();
                        FromRecToObject();
                    }
                }
                else
                {
                    List<string> assegnazioni = new List<string>();
                    for (int i = 0; i < colonne.Count; i++)
                        assegnazioni.Add(colonne[i] + " = " + valori[i]);
                    moDB.ExecuteNonQuery("UPDATE " + Tablename + " SET " + string.Join(", ", assegnazioni) + " WHERE " + Tablekey + " = " + moDB.DBFormat.TextToDb(Key));
                }
            }
            finally
            {
                moDB.Close();
            }
        }

        /// <summary> Cancella il record dell'oggetto </summary>
        public virtual void Delete()
        {
            moDB.Open();
            try
            {
                moDB.ExecuteNonQuery("DELETE FROM " + Tablename + " WHERE " + Tablekey + " = " + moDB.DBFormat.TextToDb(Key));
            }
            finally
            {
                moDB.Close();
            }
            // Clear resets the key to Int32.MinValue, so a later Save inserts the record again.
            Clear();
        }

        /// <summary> Il valore in testo SQL secondo il suo tipo </summary>
        private string ValoreDb(object valore)
        {
            IDBComp formato = moDB.DBFormat;
            if (valore == null || valore == DBNull.Value)
                return "NULL";
            if (valore is string)
                return formato.TextToDb((string)valore);
            if (valore is int)
                return formato.NumToDb((int)valore);
            if (valore is long)
                return formato.NumToDb((long)valore);
            if (valore is float)
                return formato.NumToDb(double.Parse(((float)valore).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
            if (valore is double)
                return formato.NumToDb((double)valore);
            if (valore is bool)
                return formato.BoolToDb((bool)valore);
            // Any other type, DateTime included, is written as its ToString text.
            return formato.TextToDb(valore.ToString());
        }

        public virtual void Dispose()
        {
        }
    }
}
