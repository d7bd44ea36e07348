using System.Collections.Generic;

namespace Dalsavex.Data
{
    /// <summary>
    /// Risultato di una query: i nomi delle colonne e le righe. Non è una collezione, così passa per JSON
    /// (JsonConvert) come oggetto con Columns e Rows.
    /// </summary>
    public class DataTable
    {
        public List<string> Columns { get; set; } = new List<string>();

        public List<DataRow> Rows { get; set; } = new List<DataRow>();

        public DataRow this[int indice]
        {
            // Throws for an index outside Rows.
            get { return Rows[indice]; }
        }

        /// <summary> Aggiunge una riga copiando i valori, nell'ordine delle colonne </summary>
        public void AddRow(object[] valori)
        {
            DataRow riga = new DataRow();
            // valori needs at least Columns.Count entries, and extra ones are ignored. A column
            // name repeated in another case overwrites the earlier value.
            for (int i = 0; i < Columns.Count; i++)
            {
                riga[Columns[i]] = valori[i];
            }
            Rows.Add(riga);
        }
    }
}
