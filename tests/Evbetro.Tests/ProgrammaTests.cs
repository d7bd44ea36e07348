/*
 * Drives the program the way a user would, through the Programma helpers: each test calls Avvia
 * for a fresh temporary HOME in Italian, sends command lines to Scena (either "object
 * Component.method args" or "field = value"), then checks the Globals tables, which objects are
 * active and the StatusText label. Globals is static state shared by every test. Avvia resets part
 * of it, and the assembly turns off parallel test runs, so no two tests touch it at once.
 */
using System;
using System.IO;
using System.Linq;
using Evbetro.Data;
using Evbetro.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Evbetro.Tests.Programma;

namespace Evbetro.Tests
{
    // I lavori del programma dall'avvio, con i comandi dell'host, come li farebbe un utente
    public class ProgrammaTests
    {
        /// <summary>
        /// The first start must create dati.db under the new HOME and take the system language, ID
        /// 1, Italian. A diver saved then must still be there after a restart.
        /// </summary>
        [Fact]
        public void PrimoAvvioCreaIlDatabaseNellaLinguaDelSistemaEPoiLoRiapre()
        {
            Avvia();
            Assert.True(System.IO.File.Exists(Path.Combine(Home, ".config/unity3d/Evbetro/Evbetro/dati.db")));
            Assert.Equal(1, Globals.ApplicationPreference.mnID_Lingua);
            Assert.StartsWith("Italian", I2.Loc.LocalizationManager.CurrentLanguage);
            Esegui("AppManager GUIManager.OpenPopup PanelListaSubacquei", "AppManager GUIManager.OpenPopup PanelAggiungiSub",
                "InputFieldNomeSub = Mario", "SaveSub SaveSub.saveDataSub");

            // Esci followed by Avvia(Home) reuses the same folder, so the second start opens the
            // existing database instead of building a new one.
            Scena.Esci();
            Avvia(Home);
            // The version stored in the database must match the running program's version once the
            // database is reopened.
            Assert.Equal(Globals.VersionNumber, new ConfigEvbetroUCI(Globals.Db).mnVersionNumber);
            Assert.Contains(Globals.DtSubacquei.Rows, r => r["nome"].ToString() == "Mario");
        }

        [Fact]
        public void NavigazioneTraSchedePannelliFiltriEPopup()
        {
            Avvia();
            Esegui("AppManager GameManager.changeTAB Tab2");
            Assert.True(Attivo("SchedaDevice"));
            Assert.False(Attivo("SchedaLogbook"));
            Esegui("AppManager GameManager.changeTAB Tab1", "AppManager GameManager.changeBottomNav btnNote");
            Assert.True(Attivo("pnlNote"));
            Assert.False(Attivo("pnlGenerale"));
            Esegui("AppManager GUIManager.OpenCloseFilter btnApriFiltri");
            Assert.True(Attivo("PnlFiltriAperto"));
            Assert.False(Attivo("PnlFiltriChiuso"));

            Esegui("AppManager GUIManager.OpenPopup PanelListaSiti");
            Assert.True(Attivo("PanelListaSiti") && Attivo("PanelBkg1"));
            Esegui("AppManager GUIManager.ClosePopup PanelListaSiti");
            Assert.False(Attivo("PanelListaSiti") || Attivo("PanelBkg1"));

            // senza dispositivo i popup del dispositivo non si aprono
            Esegui("AppManager GUIManager.OpenPopup PanelDataOra");
            Assert.False(Attivo("PanelDataOra"));
            Assert.Equal("Collegare un dispositivo", Testo("StatusText"));
        }

        [Fact]
        public void SubacqueiAggiuntaModificaECancellazione()
        {
            Avvia();
            Esegui("AppManager GUIManager.OpenPopup PanelListaSubacquei");
            foreach (string nome in new[] { "Mario", "Anna" })
                Esegui("AppManager GUIManager.OpenPopup PanelAggiungiSub", "InputFieldNomeSub = " + nome,
                    "InputFieldCognomeSub = Rossi", "SaveSub SaveSub.saveDataSub");
            // Only the rows after the first are compared. Anna comes before Mario even though
            // Mario was saved first, so the list is sorted by name.
            Assert.Equal(new[] { "Anna", "Mario" }, Globals.DtSubacquei.Rows.Skip(1).Select(r => r["nome"].ToString()));

            // clic sul nome: modifica; clic sul cestino: cancella
            Esegui("GrigliaSub Table.SetSelected 0 2", "InputFieldNomeSub = Marco", "SaveSub SaveSub.saveDataSub");
            Assert.Equal(new[] { "Anna", "Marco" }, Globals.DtSubacquei.Rows.Skip(1).Select(r => r["nome"].ToString()));
            // The list popup is reopened before the second selection, which deletes Anna and
            // leaves only Marco.
            Esegui("AppManager GUIManager.OpenPopup PanelListaSubacquei", "GrigliaSub Table.SetSelected 1 1");
            Assert.Equal(new[] { "Marco" }, Globals.DtSubacquei.Rows.Skip(1).Select(r => r["nome"].ToString()));
        }

        [Fact]
        public void SitiConControlloDelleCoordinate()
        {
            Avvia();
            Esegui("AppManager GUIManager.OpenPopup PanelListaSiti", "AppManager GUIManager.OpenPopup PanelAggiungiSito",
                "InputFieldNomeSito = Secca", "InputDataLatitudine = 43N", "InputDataLongitudine = 10.2",
                "SaveSito SaveSito.SaveDataSito");
            // latitudine non valida: il sito non si salva e il campo diventa rosso
            Assert.True(Attivo("PanelAggiungiSito"));
            // The label colour arrives as floats from 0 to 1. Convert scales it to bytes, so a red
            // channel of 1.0 gives 255, which marks the field red.
            Assert.Equal(255, ((Color32)Convert(GameObject.Cerca("InputDataLatitudineText", false).GetComponent<Text>().color)).r);
            Assert.Single(Globals.DtSiti.Rows);

            // The same still-open panel is saved again with a valid latitude, and a second site is
            // added after it.
            Esegui("InputDataLatitudine = 43.5", "SaveSito SaveSito.SaveDataSito",
                "AppManager GUIManager.OpenPopup PanelAggiungiSito", "InputFieldNomeSito = Relitto", "SaveSito SaveSito.SaveDataSito");
            Assert.Equal(new[] { "Relitto", "Secca" }, Globals.DtSiti.Rows.Skip(1).Select(r => r["nome_sito"].ToString()));
            // The value typed as 43.5 is read back as "43,5", because the stored number is turned
            // into text with the it-IT culture set by Avvia.
            Assert.Equal("43,5", Globals.DtSiti.Rows.Single(r => r["nome_sito"].ToString() == "Secca")["latitudine"].ToString());

            // The first selection edits Secca into Secca Grande. After the list is reopened, the
            // second selection deletes Relitto, the other row.
            Esegui("GrigliaSiti Table.SetSelected 0 1", "InputFieldNomeSito = Secca Grande", "SaveSito SaveSito.SaveDataSito",
                "AppManager GUIManager.OpenPopup PanelListaSiti", "GrigliaSiti Table.SetSelected 1 0");
            Assert.Equal(new[] { "Secca Grande" }, Globals.DtSiti.Rows.Skip(1).Select(r => r["nome_sito"].ToString()));
        }

        private static Color32 Convert(Color c)
        {
            // The casts truncate, not round: 0.5 * 255 = 127.5 becomes 127.
            return new Color32((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(c.a * 255));
        }

        [Fact]
        public void LocalitaAggiunta()
        {
            Avvia();
            Esegui("AppManager GUIManager.OpenPopup PanelAggiungiLoc", "InputFieldNomeLocalita = Portofino", "SaveLocalita SaveLocalita.saveDataLocalita");
            // The database is opened just for this direct query and closed after it. ORDER BY ID
            // DESC LIMIT 1 reads the most recently inserted place.
            Globals.Db.Open();
            Assert.Equal("Portofino", Globals.Db.GetDataRow("SELECT nome_localita FROM Localita ORDER BY ID DESC LIMIT 1")["nome_localita"]);
            Globals.Db.Close();
            Assert.False(Attivo("PanelAggiungiLoc"));
        }

        [Fact]
        public void LinguaSceltaESalvata()
        {
            Avvia();
            Esegui("AppManager GUIManager.OpenPopup PanelImpostaLingua", "GrigliaLingue Table.SetSelected 0 1", "SaveLingua SaveLingua.saveDataLingua");
            // A fresh ConfigEvbetroUCI read from the database shows the chosen language ID, 2, was
            // saved.
            Assert.Equal(2, new ConfigEvbetroUCI(1, Globals.Db).mnID_Lingua);
            Esegui("AppManager GUIManager.OpenPopup PanelDataOra");
            // Without restarting, the status message now appears in English, so the new language
            // takes effect at once.
            Assert.Equal("Connect a device", Testo("StatusText"));
        }

        [Fact]
        public void UnitaDelPcImpostateESalvate()
        {
            Avvia();
            Esegui("AppManager GUIManager.OpenPopup PanelImpostaUM", "PanelImpostaUM/ToggleImperiali = true", "SaveUM SaveUM.saveDataUm");
            Assert.Equal(1, new ConfigEvbetroUCI(1, Globals.Db).mnUM);
            // The imperial setting has to reach both the stored configuration and the in-memory
            // preferences.
            Assert.Equal(1, Globals.ApplicationPreference.mnUM);
        }

        [Fact]
        public void ListaDelLogbookDopoIlRipristinoFiltriECambioDispositivo()
        {
            Avvia();
            // Ripristina loads backup.json from the test data folder and waits 1.5 seconds for the
            // restore to finish.
            Ripristina();
            // dopo il ripristino il dispositivo è l'ultimo registrato; si passa all'altro dalla tendina
            Assert.Equal(new[] { "01/09/2024 08:15:00 | Air | Anna Bianchi | Secca della Meloria" }, Lista());
            // Option 0 of the device dropdown selects the device with serial 123456, which has
            // four dives.
            Esegui("AppManager GameManager.changeTAB Tab1", "PanelLeft/DropdownDevices = 0");
            Assert.Equal("123456", Globals.ConnectedDevice.msserial_number);
            Assert.Equal(4, Lista().Length);
            Assert.Contains("15/07/2024 11:00:00 | Free dive | Mario Rossi | Secca della Meloria", Lista());

            // Turning off the air and nitrox type filters leaves 2 of the 4 dives.
            Esegui("AppManager GUIManager.OpenCloseFilter btnApriFiltri", "FlagTipoAria = false", "FlagTipoNitrox = false",
                "PnlFiltriAperto PnlFiltriApertoManager.ApplicaFiltriClick");
            Assert.Equal(2, Lista().Length);
            // The filter text "anna" is lowercase yet still matches Anna Bianchi. This dive has no
            // site, so its row ends in a bare separator.
            Esegui("nomeSubacqueo = anna", "PnlFiltriAperto PnlFiltriApertoManager.ApplicaFiltriClick");
            Assert.Equal(new[] { "20/08/2023 14:00:00 | Gauge | Anna Bianchi |" }, Lista());
            // RimuoviFiltri clears the earlier filters. The site and date filters then leave only
            // the July 2024 dive; the August 2023 dive drops out.
            Esegui("PnlFiltriAperto PnlFiltriApertoManager.RimuoviFiltriClick", "AppManager GUIManager.OpenCloseFilter btnApriFiltri",
                "DropdownPuntoImmersione = 2", "PnlFiltriAperto/Calendar = 2024-06-01", "PnlFiltriAperto PnlFiltriApertoManager.ApplicaFiltriClick");
            Assert.Equal(new[] { "15/07/2024 11:00:00 | Free dive | Mario Rossi | Secca della Meloria" }, Lista());
        }

        private static string[] Lista()
        {
            // The scroller's state text is split into lines. The first line is dropped and each
            // remaining row is trimmed, which is the form the assertions compare against.
            return Scena.Stato(GameObject.Cerca("ScrollerController", false)).Split('\n').Skip(1).Select(r => r.Trim()).ToArray();
        }

        [Fact]
        public void BackupERipristino()
        {
            Avvia();
            Ripristina();
            // virgolette e barra rovescia passano per il JSON
            Esegui("AppManager GUIManager.OpenPopup PanelListaSubacquei", "AppManager GUIManager.OpenPopup PanelAggiungiSub",
                "InputFieldNomeSub = Lu\"ca\\", "SaveSub SaveSub.saveDataSub");
            // un backup che non si può scrivere lo dice
            File("AppManager GUIManager.BackUp", Path.Combine(Home, "manca", "copia.json"));
            Assert.Equal("Backup danneggiato", Testo("StatusText"));
            string backup = Path.Combine(Home, "copia.json");
            File("AppManager GUIManager.BackUp", backup);
            Assert.True(System.IO.File.Exists(backup));

            // Avvia with no argument makes a new empty HOME, so the restore below fills a fresh
            // database from the backup just written.
            Avvia();
            Assert.Null(Globals.ConnectedDevice);
            File("AppManager GUIManager.Restore", backup);
            Scena.Attendi(1.5);
            Assert.Equal("Ripristino effettuato", Testo("StatusText"));
            Assert.Single(Lista());
            // The name with a quote and a backslash survives the JSON round trip, sorted between
            // Anna and Mario.
            Assert.Equal(new[] { "Anna", "Lu\"ca\\", "Mario" }, Globals.DtSubacquei.Rows.Skip(1).Select(r => r["nome"].ToString()));

            // un file che non è JSON non blocca il programma
            File("AppManager GUIManager.Restore", typeof(ProgrammaTests).Assembly.Location);
            Scena.Attendi(1.5);
            Assert.False(Attivo("PanelBlocker"));
        }
    }
}
