using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Evbetro.Tests.Programma;

namespace Evbetro.Tests
{
    // I lavori col computer subacqueo: lo stand-in su pseudo-terminale e il programma come lo unisce l'host
    public class DispositivoTests
    {
        // Immersioni e punti del profilo per tipo, come li conta il database del programma
        private const string Profili = "SELECT (SELECT COUNT(*) FROM ScubaDive), (SELECT COUNT(*) FROM ScubaProfilePoint), (SELECT COUNT(*) FROM FreeDive), "
            + "(SELECT COUNT(*) FROM FreeProfilePoint), (SELECT COUNT(*) FROM GaugeDive), (SELECT COUNT(*) FROM GaugeProfilePoint)";

        /// <summary>
        /// Firmware and model select the API version. "Off" means the dive has only two gases.
        /// </summary>
        [Theory]
        [InlineData(161, 2, "Off")]             // API V0
        [InlineData(169, 1, "Off")]             // V1
        [InlineData(170, 9, "Off")]             // V2
        [InlineData(900, 1, "80% - 1,6 PPO2")]  // V3 dal firmware 900, con il terzo gas
        public void TrovatoRegistratoEScaricatoSenzaDoppioni(int firmware, int modello, string gas3)
        {
            // The third gas is added only when the case expects it.
            using var c = new Collegamento(7001, modello, firmware, gas3 != "Off");
            c.Attendi(() => c.Attivo("PanelConfermaSynch"));
            Assert.Equal("Dispositivo 7001 collegato", c.Testo("StatusText"));
            Assert.True(c.Attivo("PanelCambiaNome"));
            // The device is registered before any download, with its model, firmware and serial.
            Assert.Equal(new[] { $"{modello}|{firmware}|7001" }, c.Query("SELECT model_type, fw_version, serial_number FROM Device"));

            c.Esegui("AppManager GUIManager.CommitSynch");
            c.Attendi(() => c.Testo("StatusText") == "Sincronizzazione terminata");
            // Counts: 2 scuba dives with 23 points, 1 free dive with 14, 1 gauge dive with 7.
            Assert.Equal(new[] { "2|23|1|14|1|7" }, c.Query(Profili));
            // il secondo scaricamento non chiede e non salva niente di nuovo
            c.Esegui("AppManager GUIManager.ClosePopup PanelSincronizza", "AppManager GUIManager.OpenPopup PanelSincronizza");
            c.Attendi(() => c.Testo("PanelSincronizza/btnPulsante") == "OK");
            // The second download leaves every count as it was.
            Assert.Equal(new[] { "2|23|1|14|1|7" }, c.Query(Profili));
            // Four 0x22 commands over both downloads: the second one must add none.
            Assert.Equal(4, Regex.Matches(c.Log, "comando 0x22").Count);

            // le immersioni scaricate nella lista e nel grafico: il nitrox, con il cambio di gas
            string lista = c.Esegui("AppManager GUIManager.ClosePopup PanelSincronizza", "AppManager GameManager.changeTAB Tab1", "ScrollerController ?");
            Assert.Contains("31/05/2025 16:00:00 | Gauge", lista);
            Assert.Contains("31/05/2025 10:00:00 | Free dive", lista);
            Assert.Contains("30/05/2025 09:00:00 | Air", lista);
            // Row 2 is the nitrox dive. Point 7 falls after the switch to the 50% gas.
            c.Esegui("ScrollerController ScrollerController.Seleziona 2", "BrowserGUI Browser.Chiama fillDetails 7");
            Assert.Equal(new[] { "30,5 m", "50% - 1,6 PPO2", gas3, "9,0 m", "50%" },
                new[] { "ProfonditaMax", "Gas_2", "Gas_3", "_lblProfondita", "_lblPercentO2" }.Select(c.Testo));
        }

        [Fact]
        public void ScaricamentoInterrottoERipresoSoloPerLeImmersioniMancanti()
        {
            using var c = new Collegamento(7002, 1, 165);  // V0
            c.Attendi(() => c.Attivo("PanelConfermaSynch"));
            c.Esegui("AppManager GUIManager.CommitSynch");
            // The short step catches the first 0x22 request before the download ends, so closing
            // the popup interrupts it.
            c.Attendi(() => c.Log.Contains("0x22 [01-00]"), "wait 0.05");
            c.Esegui("AppManager GUIManager.ClosePopup PanelSincronizza");
            c.Attendi(() => c.Testo("StatusText") == "Sincronizzazione interrotta");
            // Only the first dive, with its 11 points, was stored before the interruption.
            Assert.Equal(new[] { "1|11|0|0|0|0" }, c.Query(Profili));

            c.Esegui("AppManager GUIManager.OpenPopup PanelSincronizza");
            c.Attendi(() => c.Testo("StatusText") == "Sincronizzazione terminata");
            Assert.Equal(new[] { "2|23|1|14|1|7" }, c.Query(Profili));
            // The resumed download never asks for dive 01-00 again.
            Assert.Single(Regex.Matches(c.Log, @"0x22 \[01-00\]"));
        }

        // Riapre il pannello, che legge il dispositivo, finché l'interruttore mostra il valore atteso: una lettura può
        // incrociarsi col controllo periodico della connessione, che usa un'altra istanza dell'API sulla stessa porta
        private static void Letto(Collegamento c, string pannello, string interruttore, bool atteso)
        {
            // Fails after the 40 s limit of Attendi if the switch never shows the expected value.
            c.Attendi(() => c.Esegui("AppManager GUIManager.ClosePopup " + pannello, "AppManager GUIManager.OpenPopup " + pannello, "wait 0.3",
                pannello + "/" + interruttore + " ?").Contains("attivato=" + atteso));
        }

        [Fact]
        public void ImpostazioniDelDispositivo()
        {
            using var c = new Collegamento(7003, 2, 168);  // V1
            c.Attendi(() => c.Attivo("PanelCambiaNome"));
            c.Esegui("if_nomeDev = Il mio GOA", "if_nomeSub = Anna Bianchi", "PanelCambiaNome SaveNomeDevice.saveData");
            // Device name and diver name are stored together in the Device row.
            Assert.Equal(new[] { "Il mio GOA|Anna Bianchi" }, c.Query("SELECT name, NomeSub FROM Device"));
            // riaperto, il popup mostra i nomi nuovi: cambiato solo il subacqueo, il nome resta
            c.Esegui("AppManager GUIManager.OpenCambiaNome");
            Assert.Equal("Il mio GOA", c.Testo("if_nomeDev"));
            // Changing only the diver keeps the device name.
            c.Esegui("if_nomeSub = Sara Viola", "PanelCambiaNome SaveNomeDevice.saveData");
            Assert.Equal(new[] { "Il mio GOA|Sara Viola" }, c.Query("SELECT name, NomeSub FROM Device"));

            // l'orologio: aprire il pannello scrive l'ora del PC
            DateTime ora = DateTime.Now;
            c.Esegui("AppManager GameManager.changeTAB Tab2", "AppManager GUIManager.OpenPopup PanelDataOra");
            c.Attendi(() => c.Testo("StatusText") == "Impostata ora corrente sul dispositivo");
            // The payload starts with the year, low byte first, then month and day.
            Assert.Contains("0x13 [" + BitConverter.ToString(new[] { (byte)ora.Year, (byte)(ora.Year >> 8), (byte)ora.Month, (byte)ora.Day }), c.Log);

            // formato dell'ora e unità: il pannello legge il dispositivo, il salvataggio lo scrive
            Letto(c, "PanelFormatoOra", "ToggleFormatoOra", false);
            c.Esegui("PanelFormatoOra/ToggleFormatoOra = true", "SaveFormatoOra SaveFormatoOra.saveData");
            c.Attendi(() => c.Log.Contains("0x14 [FF] -> ACK"));
            Letto(c, "PanelFormatoOra", "ToggleFormatoOra", true);
            c.Esegui("AppManager GUIManager.ClosePopup PanelFormatoOra");
            Letto(c, "PanelImpostaUMDevice", "ToggleMetriche", true);
            c.Esegui("PanelImpostaUMDevice/ToggleImperiali = true", "SaveUMDevice SaveUMDevice.saveDataUm");
            c.Attendi(() => c.Log.Contains("0x10 [FF] -> ACK"));
            c.Attendi(() => c.Testo("StatusText") == "Impostate le unità di misura sul dispositivo");
            Letto(c, "PanelImpostaUMDevice", "ToggleImperiali", true);

            c.Esegui("AppManager GUIManager.ClosePopup PanelImpostaUMDevice", "AppManager GUIManager.OpenPopup PanelSosteProfonde",
                "SaveSosteProfonde SaveSosteProfonde.saveData");
            Assert.False(c.Attivo("PanelSosteProfonde"));
            // Saving deep stops closes its panel and opens the confirmation.
            Assert.True(c.Attivo("PanelConferma"));
        }

        [Fact]
        public void SenzaDispositivoLeImpostazioniChiedonoDiCollegarlo()
        {
            Avvia();
            Text stato = GameObject.Find("StatusText").GetComponent<Text>();
            foreach (string popup in new[] { "PanelDataOra", "PanelFormatoOra", "PanelImpostaUMDevice", "PanelCambiaNome", "PanelSosteProfonde", "PanelSincronizza" })
            {
                // Cleared, so each popup must write its own message.
                stato.text = "";
                Esegui("AppManager GUIManager.OpenPopup " + popup);
                // No popup opens without a device.
                Assert.False(Attivo(popup));
                Assert.Equal("Collegare un dispositivo", stato.text);
            }
            Esegui("PanelCambiaNome SaveNomeDevice.saveData");
            // Saving the name without a device gives a different message.
            Assert.Equal("ATTENZIONE: Collegare un dispositivo!", stato.text);

            // un dispositivo noto ma non collegato: l'orologio non si imposta, lo scaricamento mostra le istruzioni
            Ripristina();
            // After the restore the device is known but not connected.
            stato.text = "";
            Esegui("AppManager GUIManager.OpenPopup PanelDataOra");
            Assert.Equal("Collegare un dispositivo", stato.text);
            Esegui("AppManager GUIManager.OpenPopup PanelSincronizza");
            Assert.False(Attivo("PanelSincronizza"));
            // Download shows the start instructions instead of its panel.
            Assert.True(Attivo("PanelIstruzioniAvvio"));
        }

        [Fact]
        public void DispositivoStaccatoRicollegatoEInterfacciaRimossa()
        {
            using var c = new Collegamento(7004, 1, 205);  // V3
            c.Attendi(() => c.Testo("StatusText") == "Dispositivo 7004 collegato");
            // When connected: OK icon and safe removal button, with no blocker.
            Assert.True(c.Attivo("IconaConnessioneOK") && c.Attivo("BtnRimozioneSicura") && !c.Attivo("PanelBlockerDevice"));

            // staccato durante lo scaricamento: il pannello finisce con OK
            c.Attendi(() => c.Attivo("PanelConfermaSynch"));
            c.Esegui("AppManager GUIManager.CommitSynch");
            c.Attendi(() => c.Log.Contains("comando 0x22"), "wait 0.05");
            c.FermaDispositivo();
            // The download panel must end with OK. The status must ask for the USB interface.
            c.Attendi(() => c.Testo("PanelSincronizza/btnPulsante") == "OK" && c.Testo("StatusText") == "Collegare l'interfaccia USB");
            c.Attendi(() => c.Attivo("IconaConnessioneKO"));
            Assert.Equal("Collegare l'interfaccia USB", c.Testo("StatusText"));
            Assert.True(c.Attivo("PanelBlockerDevice") && !c.Attivo("IconaConnessioneOK") && !c.Attivo("BtnRimozioneSicura"));

            // ricollegato: ritrovato, non registrato di nuovo
            c.AvviaDispositivo(7004, 1, 205);
            c.Attendi(() => c.Testo("StatusText") == "Dispositivo 7004 collegato");
            // The same serial is found again and is not added as a second Device row.
            Assert.Single(c.Query("SELECT ID FROM Device"));

            // Gives the host 2.5 s to run the removal.
            c.Esegui("AppManager IRDAManager.DisconnectInterface PanelRimozioneSicura", "wait 2.5");
            Assert.True(c.Attivo("PanelRimozioneSicura") && !c.Attivo("BtnRimozioneSicura") && c.Attivo("PanelBlockerDevice"));
            Assert.Equal("Collegare l'interfaccia USB", c.Testo("StatusText"));
        }

        [Fact]
        public void FirmwareSconosciutoPerIlModelloApreLeIstruzioniDiAggiornamento()
        {
            using var c = new Collegamento(7005, 3, 170);  // il firmware 170 è dei modelli 1, 2 e 9
            c.Attendi(() => c.Attivo("PanelIstruzioniAggiornamento"));
            // An unknown model and firmware pair registers nothing and blocks device functions.
            Assert.Empty(c.Query("SELECT ID FROM Device"));
            Assert.True(c.Attivo("PanelBlockerDevice"));
        }

        [Fact]
        public void UnAltroDispositivoNellaListaTornaQuelloCollegatoConLaVersioneDelSuoFirmware()
        {
            using var c = new Collegamento(7006, 1, 900, true);
            // The backup adds other devices and their dives.
            c.Esegui("AppManager GUIManager.Restore", Dati("backup.json"), "wait 1.5");
            c.Attendi(() => c.Attivo("PanelConfermaSynch"));
            // si guarda il logbook di un dispositivo del backup: il controllo periodico torna a quello collegato (V3)
            c.Esegui("AppManager GUIManager.ClosePopup PanelConfermaSynch", "AppManager GameManager.changeTAB Tab1", "PanelLeft/DropdownDevices = 1");
            Assert.Contains("15/07/2024 11:00:00 | Free dive", c.Stato("ScrollerController"));
            // The periodic check switches back to the connected device and offers its download
            // again.
            c.Attendi(() => c.Attivo("PanelConfermaSynch"));
            Assert.True(c.Attivo("IconaDeviceConnesso") && !c.Attivo("IconaDeviceDisconnesso"));
            // Three Device rows are expected after the restore.
            Assert.Equal(3, c.Query("SELECT ID FROM Device").Length);
            c.Esegui("AppManager GUIManager.CommitSynch");
            c.Attendi(() => c.Testo("StatusText") == "Sincronizzazione terminata");
            c.Esegui("AppManager GUIManager.ClosePopup PanelSincronizza", "ScrollerController ScrollerController.Seleziona 2");
            // The third gas comes from the V3 firmware 900 of the connected device.
            Assert.Equal("80% - 1,6 PPO2", c.Testo("Gas_3"));
        }
    }
}
