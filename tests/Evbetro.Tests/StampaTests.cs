using System;
using System.Diagnostics;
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
            // nessuna immersione scelta: niente stampa
            Esegui("PrintScreen PrintScreen.print");
            Host.Scena.Attendi(1);
            Assert.Empty(Directory.GetFiles(cartella));

            // il PDF scritto si apre col visore del sistema (xdg-open), senza eccezioni
            TextWriter stderr = Console.Error;
            var errori = new StringWriter();
            Console.SetError(errori);
            Esegui("AppManager GameManager.changeTAB Tab1", "PanelLeft/DropdownDevices = 0", "ScrollerController ScrollerController.Seleziona 1",
                "PrintScreen PrintScreen.print");
            Host.Scena.Attendi(1.5);
            Console.SetError(stderr);
            Assert.DoesNotContain("Exception", errori.ToString());
            string pdf = Directory.GetFiles(cartella).Single();
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { RedirectStandardOutput = true });
            string testo = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            foreach (string valore in new[] { "DIVING REPORT", "Nitrox", "Relitto", "02/06/2024 10:00", "40,0 m", "Mario Rossi", "Sereno", "Buona", "Debole", "100% / 1,6" })
                Assert.Contains(valore, testo);
            Assert.True(System.IO.File.Exists(Path.Combine(Globals.LocalFolder, "img", "grafico.jpg")));
        }
    }
}
