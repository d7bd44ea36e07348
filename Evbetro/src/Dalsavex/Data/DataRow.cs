using System;
using System.Collections.Generic;

namespace Dalsavex.Data
{
    /// <summary>
    /// Riga di una DataTable: nome colonna -> valore, nell'ordine delle colonne (backup e ripristino sono posizionali).
    /// I nomi delle colonne non distinguono maiuscole e minuscole, come in SQL.
    /// </summary>
    public class DataRow : Dictionary<string, object>
    {
        /// <summary>
        /// Column names match regardless of case, so "id" and "ID" are the same key.
        /// </summary>
        public DataRow() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary> Valore della colonna; null per una colonna che la riga non ha </summary>
        public new object this[string colonna]
        {
            get
            {
                object valore;
                // This lookup applies only through a DataRow reference. Through a Dictionary
                // reference, a missing column throws.
                return TryGetValue(colonna, out valore) ? valore : null;
            }
            set { base[colonna] = value; }
        }
    }
}
