using System.Globalization;
using System.Linq;
using Evbetro.Host;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using Xunit;
using static Evbetro.Tests.Programma;

namespace Evbetro.Tests
{
    // Il dettaglio di un'immersione scelta nel logbook: pannelli, grafico, replay dell'algoritmo, pannelli in basso
    public class DettaglioTests
    {
        // Righe della lista del dispositivo 123456: 0 apnea, 1 nitrox, 2 aria, 3 gauge
        private static void AvviaConImmersioni()
        {
            Avvia();
            Ripristina();
            // After the restore, the logbook tab shows the first device, 123456.
            Esegui("AppManager GameManager.changeTAB Tab1", "PanelLeft/DropdownDevices = 0");
        }

        private static string UltimaChiamata(string browser)
        {
            return GameObject.Cerca(browser, false).GetComponent<Browser>().Chiamate.Last().ToString();
        }

        [Fact]
        public void SceltaDiUnImmersioneMostraPannelloGeneraleImpostazioniEGrafico()
        {
            AvviaConImmersioni();
            Globals.Db.Open();
            // Non-default levels, so the panel shows values read from the row and not defaults.
            Globals.Db.ExecuteNonQuery("UPDATE ScubaDive SET LvlAltitudine = 3, LvlSafetyFactor = 2 WHERE ID = 2");
            Globals.Db.Close();
            // Row 1, the nitrox dive, is the dive with ID 2.
            Esegui("ScrollerController ScrollerController.Seleziona 1");
            Assert.Equal("2", Testo("SelectedDiveID"));
            Assert.Equal("Level3", Testo("Altitudine"));
            Assert.Equal("Level2", Testo("SafetyFactor"));
            Assert.Equal("1", Testo("SelectedDiveType"));
            // Depth uses one decimal and the Italian comma.
            Assert.Equal("40,0 m", Testo("ProfonditaMax"));
            Assert.Equal("Mario Rossi", Testo("pnlGenerale/txtSubacqueo"));
            // All three gases of the dive, each as percentage and maximum ppO2.
            Assert.Equal(new[] { "32% - 1,4 PPO2", "50% - 1,6 PPO2", "100% - 1,6 PPO2" }, new[] { Testo("Gas_1"), Testo("Gas_2"), Testo("Gas_3") });
            Assert.StartsWith("BrowserGUI.impostaDati(\"[{\\\"lineColor\\\"", UltimaChiamata("BrowserGUI"));
            // Date and site of the dive go to the chart with the data.
            Assert.Contains("\"02/06/2024 10:00\", \"Relitto\"", UltimaChiamata("BrowserGUI"));

            // in unità imperiali
            Esegui("AppManager GUIManager.OpenPopup PanelImpostaUM", "PanelImpostaUM PnlImpostaUM.setUM 1", "SaveUM SaveUM.saveDataUm",
                "ScrollerController ScrollerController.Seleziona 1");
            // 40 m divided by 0.3048 is 131.23 ft, shown as 131,2.
            Assert.Equal("131,2 ft", Testo("ProfonditaMax"));
            Assert.EndsWith("°F", Testo("TemperaturaMin"));
        }

        [Fact]
        public void PuntoDelGraficoConIlReplayDellAlgoritmo()
        {
            AvviaConImmersioni();
            // fillDetails takes a point index on the chart. At point 100 decompression stops are
            // due, so the title reads total time.
            Esegui("ScrollerController ScrollerController.Seleziona 1", "BrowserGUI Browser.Chiama fillDetails 100");
            Assert.Equal("28,0 m", Testo("_lblProfondita"));
            Assert.Equal("Tempo totale", Testo("_titTempoNDL"));
            Assert.Equal("3 m - 2 min.", Testo("_lblProssimaSosta"));
            Assert.Equal("21 m - 2 min.", Testo("_lblProssimaSostaProfonda"));
            Assert.StartsWith("BrowserGUI2.aggiornaDatiGrafico2(\"{\\\"maxtissuevalue\\\"", UltimaChiamata("BrowserGUI2"));

            Esegui("BrowserGUI Browser.Chiama fillDetails 110");
            // At point 110 no stop is due any more and the title goes back to NDL time.
            Assert.Equal("Tempo NDL", Testo("_titTempoNDL"));
            Assert.Equal("100%", Testo("_lblPercentO2"));
            Assert.False(Attivo("pnlErroreAlgoritmo"));

            // un gas che l'immersione non ha: l'algoritmo si ferma e compare il pannello d'errore
            Globals.Db.Open();
            // Points of dive 1 are set to use gas 1. Row 2 is expected to show dive 1.
            Globals.Db.ExecuteNonQuery("UPDATE ScubaProfilePoint SET GasInUse = 1 WHERE ID_ScubaDive = 1");
            Globals.Db.Close();
            Esegui("ScrollerController ScrollerController.Seleziona 2");
            Assert.True(Attivo("pnlErroreAlgoritmo"));
            // The error names the start of the dive.
            Assert.True(Attivo("ErrInizioImmersione"));
        }

        [Fact]
        public void SessioneDiApneaDivisaInTuffiConZoom()
        {
            AvviaConImmersioni();
            Esegui("ScrollerController ScrollerController.Seleziona 0");
            // The apnea session is split into three dives, each with its own maximum depth.
            Assert.Equal("1/3", Testo("NumeroTuffo"));
            Assert.Equal("10,0 m", Testo("_lblProfonditaMax"));
            Esegui("PanelGrafico GraficoManager.scorriTuffo 1");
            Assert.Equal("2/3", Testo("NumeroTuffo"));
            Assert.Equal("14,0 m", Testo("_lblProfonditaMax"));
            // Two steps forward from 2/3 stop at 3/3: the index does not go past the last dive.
            Esegui("PanelGrafico GraficoManager.scorriTuffo 1", "PanelGrafico GraficoManager.scorriTuffo 1");
            Assert.Equal("3/3", Testo("NumeroTuffo"));
            Esegui("PanelGrafico GraficoManager.scorriTuffo -1");
            Assert.Equal("2/3", Testo("NumeroTuffo"));

            // Split yields one more piece than there are "date" fields, so this counts points plus
            // one.
            int punti = UltimaChiamata("BrowserGUI").Split("\\\"date\\\"").Length;
            // Zooming to 10..40 sends fewer points and shows the reset button.
            Esegui("BrowserGUI Browser.Chiama getZoomedDive 10 40");
            Assert.True(Attivo("BtnReset"));
            Assert.True(UltimaChiamata("BrowserGUI").Split("\\\"date\\\"").Length < punti);
            Esegui("PanelGrafico GraficoManager.resetZoom");
            Assert.False(Attivo("BtnReset"));
            // Reset sends the full point set again.
            Assert.Equal(punti, UltimaChiamata("BrowserGUI").Split("\\\"date\\\"").Length);
        }

        [Fact]
        public void PannelliInBassoSalvanoSubacqueoSitoCondizioniENote()
        {
            AvviaConImmersioni();
            // Sets diver row 1 and a new start time on dive 2. The list checks both below.
            Esegui("ScrollerController ScrollerController.Seleziona 2", "PanelBottom PnlBottom.OpenListaSub", "GrigliaSub Table.SetSelected 0 1",
                "OraInizio = 2024-05-10 14:35", "PanelBottom PnlBottom.SaveData");
            // le coordinate salvate con la virgola vanno sulla mappa anche se il sistema usa il punto;
            // alla prima apertura del pannello le tendine mostrano le condizioni dell'immersione
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The first opening of the panel loads the dive's visibility into the dropdown.
            Esegui("AppManager GameManager.changeBottomNav btnPuntoImmersione");
            Assert.Equal(3, GameObject.Cerca("pnlPuntoImmersione/DropdownVisibilita", false).GetComponent<UnityEngine.UI.Dropdown>().value);
            // The map shows coordinates stored with a decimal comma even under the invariant
            // culture.
            Assert.Equal("position (10.22, 43.55) zoom 7 markers: Secca della Meloria (10.22, 43.55)", GameObject.Cerca("Map", false).GetComponent<OnlineMaps>().ToString());
            Esegui("PanelBottom PnlBottom.OpenListaSiti", "GrigliaSiti Table.SetSelected 0 2");
            Assert.Equal("position (10.22, 43.55) zoom 7 markers: Secca della Meloria (10.22, 43.55)", GameObject.Cerca("Map", false).GetComponent<OnlineMaps>().ToString());
            // Restores the Italian culture that the other texts of the test expect.
            CultureInfo.CurrentCulture = new CultureInfo("it-IT");
            Esegui("PanelBottom PnlBottom.OpenListaSiti", "GrigliaSiti Table.SetSelected 0 1");
            // Site row 1 has no coordinates, so the map has no marker.
            Assert.Contains("Sito non impostato", GameObject.Cerca("Map", false).GetComponent<OnlineMaps>().ToString());
            Esegui("pnlPuntoImmersione/DropdownMeteo = 3", "pnlPuntoImmersione/InputFieldTempAria = 21,5", "PanelBottom PnlBottom.SaveData",
                "AppManager GameManager.changeBottomNav btnNote", "pnlNote/InputNote = Visto un polpo", "PanelBottom PnlBottom.SaveData");

            // Reselecting the dive reloads every panel from the database.
            Esegui("AppManager GameManager.changeBottomNav btnGenerale", "ScrollerController ScrollerController.Seleziona 2");
            Assert.Equal("Anna Bianchi", Testo("pnlGenerale/txtSubacqueo"));
            Assert.Equal("Relitto", Testo("pnlPuntoImmersione/txtPuntoImmersione"));
            Assert.Equal("21,5", Testo("pnlPuntoImmersione/InputFieldTempAria"));
            Assert.Equal("Visto un polpo", Testo("pnlNote/InputNote"));
            Assert.Equal(3, GameObject.Cerca("pnlPuntoImmersione/DropdownMeteo", false).GetComponent<UnityEngine.UI.Dropdown>().value);
            Assert.Equal(3, GameObject.Cerca("pnlPuntoImmersione/DropdownVisibilita", false).GetComponent<UnityEngine.UI.Dropdown>().value);
            Assert.Equal("10/05/2024 14:35:00 | Air | Anna Bianchi | Relitto", Scena.Stato(GameObject.Cerca("ScrollerController", false)).Split('\n')[3].Trim(' ', '*'));
        }
    }
}
