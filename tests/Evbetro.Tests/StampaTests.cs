/*
 * Checks PDF printing end to end. It restores the test backup, then prints with no dive selected
 * and expects no file, even after switching to imperial units and back. It then selects a dive,
 * types the air temperature under en-US, and prints while standard error is captured. Finally it
 * reads the PDF back with the external pdftotext tool and checks the expected values and the chart
 * image.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using static Evbetro.Tests.Programma;

namespace Evbetro.Tests
{
    public class StampaTests
    {
        [Fact]
        public void StampaDellImmersioneSceltaInPdf()
        {
            Avvia();
            Ripristina();
            string cartella = Path.Combine(Globals.LocalFolder, "pdf");
            // nessuna immersione scelta: niente stampa (in unità imperiali, poi di nuovo metriche)
            Esegui("AppManager GUIManager.OpenPopup PanelImpostaUM", "PanelImpostaUM PnlImpostaUM.setUM 1", "SaveUM SaveUM.saveDataUm", "PrintScreen PrintScreen.print",
                "AppManager GUIManager.OpenPopup PanelImpostaUM", "PanelImpostaUM PnlImpostaUM.setUM 0", "SaveUM SaveUM.saveDataUm");
            Host.Scena.Attendi(1);
            // With no dive selected, the print command must not write any file into the pdf
            // folder.
            Assert.Empty(Directory.GetFiles(cartella));

            // il PDF scritto si apre col visore del sistema (xdg-open), senza eccezioni
            TextWriter stderr = Console.Error;
            // Standard error is captured so that exceptions raised while printing or opening the
            // viewer can be detected. The original writer is put back once printing is done.
            var errori = new StringWriter();
            Console.SetError(errori);
            Esegui("AppManager GameManager.changeTAB Tab1", "PanelLeft/DropdownDevices = 0", "ScrollerController ScrollerController.Seleziona 1");
            // la temperatura dell'aria nel formato del sistema, qui col punto decimale
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Esegui("pnlPuntoImmersione/InputFieldTempAria = 21.5", "PrintScreen PrintScreen.print");
            Host.Scena.Attendi(1.5);
            CultureInfo.CurrentCulture = new CultureInfo("it-IT");
            Console.SetError(stderr);
            Assert.DoesNotContain("Exception", errori.ToString());
            // Single asserts that exactly one PDF was written.
            string pdf = Directory.GetFiles(cartella).Single();
            // The "-" argument makes pdftotext write the extracted text to standard output, which
            // is read here.
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { RedirectStandardOutput = true });
            string testo = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            foreach (string valore in new[] { "DIVING REPORT", "Nitrox", "Relitto", "02/06/2024 10:00", "40,0 m", "Mario Rossi", "Sereno", "Buona", "Debole", "100% / 1,6", "21.5 °C" })
                Assert.Contains(valore, testo);
            Assert.True(System.IO.File.Exists(Path.Combine(Globals.LocalFolder, "img", "grafico.jpg")));
        }
    }
}
