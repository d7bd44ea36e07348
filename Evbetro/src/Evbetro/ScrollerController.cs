using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dalsavex.Data;
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

namespace Evbetro
{
    /// <summary>
    /// Lista del logbook nella parte sinistra: le immersioni del device collegato che passano i filtri
    /// di PnlFiltriApertoManager (periodo, subacqueo, sito, tipi di immersione)
    /// </summary>
    public class ScrollerController : MonoBehaviour
    {
        public PnlFiltriApertoManager Filtri;

        /// <summary>
        /// Elenco and _righe are parallel lists: the same index refers to the same dive. Reload
        /// replaces both together.
        /// </summary>
        public List<LogbookData> Elenco = new List<LogbookData>();
        private List<DataRow> _righe = new List<DataRow>();

        public void Reload()
        {
            var trovate = new List<KeyValuePair<LogbookData, DataRow>>();
            if (Globals.ConnectedDevice != null)
            {
                // -1 means scuba, where the type comes from each row's DiveType column.
                Aggiungi(trovate, Globals.ConnectedDevice.DtScuba, -1);
                Aggiungi(trovate, Globals.ConnectedDevice.DtFree, (int)DiveMemoryType.Free);
                Aggiungi(trovate, Globals.ConnectedDevice.DtGauge, (int)DiveMemoryType.Gauge);
            }
            // Newest dives come first. A start time that does not parse counts as
            // DateTime.MinValue and sorts last.
            trovate = trovate.OrderByDescending(t => DataImmersione(t.Value)).ToList();
            Elenco = trovate.Select(t => t.Key).ToList();
            _righe = trovate.Select(t => t.Value).ToList();
        }

        // tipo: 2 apnea, 3 gauge, -1 scuba (aria o nitrox dalla colonna DiveType)
        private void Aggiungi(List<KeyValuePair<LogbookData, DataRow>> trovate, DataTable dt, int tipo)
        {
            if (dt == null)
                return;
            foreach (DataRow r in dt.Rows)
            {
                // The type must be 0 to 3, since it indexes Filtri.diveTypes and the name array
                // below.
                int tipoImmersione = tipo >= 0 ? tipo : Convert.ToInt32(r["DiveType"]);
                string nomeSub = Convert.ToString(r["NomeSub"]);
                DateTime data = DataImmersione(r);

                if (!Filtri.diveTypes[tipoImmersione])
                    continue;
                // The date filters compare days only, and both bounds are inclusive.
                if (Filtri.data_da.HasValue && data.Date < Filtri.data_da.Value.Date)
                    continue;
                if (Filtri.data_a.HasValue && data.Date > Filtri.data_a.Value.Date)
                    continue;
                // The diver filter is a case-insensitive substring match.
                if (!string.IsNullOrEmpty(Filtri.nomeSubacqueo) && nomeSub.IndexOf(Filtri.nomeSubacqueo, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                // idSitoImmersione is a row index into DtSiti. The site's ID from that row is
                // compared with the dive's ID_Sito.
                if (Filtri.idSitoImmersione > 0 && Convert.ToString(Globals.DtSiti[Filtri.idSitoImmersione]["ID"]) != Convert.ToString(r["ID_Sito"]))
                    continue;

                LogbookData dato = new LogbookData();
                dato.DataImmersione = Convert.ToString(r["DiveStart"]);
                dato.NomeSubImmersione = nomeSub;
                dato.NomeSitoImmersione = Convert.ToString(r["nome_sito"]);
                dato.TipoImmersione = new[] { "Air", "Nitrox", "Free dive", "Gauge" }[tipoImmersione];
                dato.IDDive = Convert.ToInt32(r["ID"]);
                dato.IdDive = dato.IDDive;
                dato.DiveType = tipoImmersione;
                dato.Latitude = Convert.ToString(r["latitudine"]);
                dato.Longitude = Convert.ToString(r["longitudine"]);
                trovate.Add(new KeyValuePair<LogbookData, DataRow>(dato, r));
            }
        }

        private static DateTime DataImmersione(DataRow r)
        {
            DateTime data;
            // The start time must be in dd/MM/yyyy HH:mm:ss form.
            DateTime.TryParseExact(Convert.ToString(r["DiveStart"]), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out data);
            return data;
        }

        /// <summary>
        /// Click su una riga: la seleziona e mostra il dettaglio dell'immersione
        /// </summary>
        public void Seleziona(int indice)
        {
            // Only one row is selected at a time.
            foreach (LogbookData d in Elenco)
                d.Selected = false;
            LogbookData dato = Elenco[indice];
            dato.Selected = true;
            Globals.LogbookDataSelected = dato;

            GameObject.Find("SelectedDiveID").GetComponent<Text>().text = dato.IdDive.ToString();
            GameObject.Find("SelectedDiveType").GetComponent<Text>().text = dato.DiveType.ToString();
            // _righe[indice] is the same dive as Elenco[indice].
            GameObject.Find("SelectedPuntoImmersione").GetComponent<Text>().text = Convert.ToString(_righe[indice]["ID_Sito"]);
            GameObject.Find("SelectedSubacqueo").GetComponent<Text>().text = Convert.ToString(_righe[indice]["ID_Subacqueo"]);

            GameObject grafico = GameObject.Find("PanelGrafico");
            // The graph is pointed at the new dive before it is asked to reload its table and
            // data.
            grafico.GetComponent<GraficoManager>().changeSelectedDive(dato.DiveType, dato.IdDive);
            grafico.SendMessage("FillDtable");
            grafico.SendMessage("StartFillData");
        }
    }
}
