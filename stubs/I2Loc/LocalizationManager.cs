// Stand-in di I2 Localization (I2.Loc.LocalizationManager): le traduzioni dei termini nella lingua corrente.
// I termini sono dati del progetto: si leggono da Resources/I2Languages.json accanto al programma
// ({"Lingue": [nomi completi], "Termini": {termine: [una traduzione per lingua, nell'ordine di "Lingue"]}}).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static FileLingue file;
        private static int corrente;

        /// <summary>
        /// Il nome completo della lingua corrente, p.es. "English (United Kingdom)"; impostare "English" sceglie la
        /// lingua il cui nome comincia con quella parola (un nome sconosciuto lascia la lingua com'è)
        /// </summary>
        public static string CurrentLanguage
        {
            get { return Dati.Lingue[corrente]; }
            set
            {
                int i = Array.FindIndex(Dati.Lingue, l => l.StartsWith(value, StringComparison.Ordinal));
                if (i >= 0)
                    corrente = i;
            }
        }

        /// <summary>La traduzione del termine nella lingua corrente; un termine sconosciuto dà il termine stesso</summary>
        public static string GetTranslation(string Term)
        {
            string[] traduzioni;
            return Dati.Termini.TryGetValue(Term, out traduzioni) ? traduzioni[corrente] : Term;
        }

        private static FileLingue Dati
        {
            get
            {
                if (file == null)
                    file = JsonSerializer.Deserialize<FileLingue>(File.ReadAllText(
                        Path.Combine(AppContext.BaseDirectory, "Resources", "I2Languages.json")));
                return file;
            }
        }

        private sealed class FileLingue
        {
            public string[] Lingue { get; set; }
            public Dictionary<string, string[]> Termini { get; set; }
        }
    }
}
