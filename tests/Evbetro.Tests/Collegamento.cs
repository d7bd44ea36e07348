using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Dalsavex.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evbetro.Tests
{
    /// <summary>
    /// Il computer subacqueo di prova (lo stand-in DiveComputer su pseudo-terminale, da Dati/dispositivo.json) e il
    /// programma come lo unisce l'host, in un processo figlio con lo shim delle linee del modem (LD_PRELOAD), una HOME
    /// nuova, in italiano. Le righe vanno allo standard input dell'host; la sua uscita si legge fino alla risposta
    /// a una riga segnaposto.
    /// </summary>
    internal sealed class Collegamento : IDisposable
    {
        private const string Link = "/dev/cu.usbserial-evbetro", Segnaposto = "errore: oggetto inesistente: --";

        [DllImport("libc")] private static extern int kill(int pid, int segnale);

        private readonly Process programma;
        private Process standIn;
        /// <summary>
        /// Filled from the output event thread and drained by Esegui with a timeout.
        /// </summary>
        private readonly BlockingCollection<string> uscita = new BlockingCollection<string>();
        private readonly StringBuilder log = new StringBuilder();
        /// <summary>
        /// A field initializer runs before the constructor body, so AvviaDispositivo can already
        /// write into Home.
        /// </summary>
        public readonly string Home = Directory.CreateTempSubdirectory("evbetro").FullName;

        public Collegamento(uint serie, int modello, int firmware, bool terzoGas = false)
        {
            AvviaDispositivo(serie, modello, firmware, terzoGas);
            var psi = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Evbetro.Host.dll") })
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            psi.Environment["LD_PRELOAD"] = Path.Combine(AppContext.BaseDirectory, "ptyshim.so");
            // A fresh HOME gives the host an empty configuration folder, where Query finds its
            // database. Dispose deletes the folder.
            psi.Environment["HOME"] = Home;
            // The tests compare Italian texts and numbers with a decimal comma.
            psi.Environment["LANG"] = "it_IT.UTF-8";
            programma = Process.Start(psi);
            // A null line marks the end of the stream and is not queued.
            programma.OutputDataReceived += (s, e) => { if (e.Data != null) uscita.Add(e.Data); };
            programma.BeginOutputReadLine();
        }

        /// <summary>Quello che lo stand-in ha ricevuto e risposto (una riga a comando)</summary>
        public string Log
        {
            get { lock (log) return log.ToString(); }
        }

        /// <summary>Avvia lo stand-in con numero di serie, modello e firmware dati (un terzo gas nel nitrox solo per V3)</summary>
        public void AvviaDispositivo(uint serie, int modello, int firmware, bool terzoGas = false)
        {
            JObject d = JObject.Parse(File.ReadAllText(Programma.Dati("dispositivo.json")));
            d["serialNumber"] = serie;
            d["model"] = modello;
            d["firmware"] = firmware;
            // Dive 1 gets a third gas of 80% at ppO2 1.6, which the tests expect as "80% - 1,6
            // PPO2".
            if (terzoGas)
                ((JArray)d["dives"][1]["gases"]).Add(new JObject { ["o2"] = 80, ["ppO2"] = 1.6 });
            // Written under Home, so a reconnect overwrites it and Dispose removes it.
            string json = Path.Combine(Home, "dispositivo.json");
            File.WriteAllText(json, d.ToString());

            var psi = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "DiveComputer.dll"), json })
            {
                RedirectStandardError = true,
            };
            standIn = Process.Start(psi);
            standIn.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            standIn.BeginErrorReadLine();
            // The null step makes Attendi sleep instead of sending lines to the host. In the
            // constructor the host is not started yet.
            Attendi(() => Log.Contains(Link + " ->") || standIn.HasExited, null);
            Assert.False(standIn.HasExited, Log);
        }

        /// <summary>Ferma lo stand-in (SIGTERM: toglie il collegamento), come staccare l'interfaccia</summary>
        public void FermaDispositivo()
        {
            // 15 is SIGTERM. After 10 s without exit the process is killed.
            kill(standIn.Id, 15);
            if (!standIn.WaitForExit(10000))
                standIn.Kill();
            File.Delete(Link);
        }

        /// <summary>Esegue le righe come se fossero digitate e restituisce quello che il programma ha scritto</summary>
        public string Esegui(params string[] righe)
        {
            foreach (string riga in righe.Append("-- ?"))
                programma.StandardInput.WriteLine(riga);
            var sb = new StringBuilder();
            string letta;
            // Each line may take up to 60 s. A timeout leaves letta different from Segnaposto.
            while (uscita.TryTake(out letta, TimeSpan.FromSeconds(60)) && letta != Segnaposto)
                sb.AppendLine(letta);
            Assert.True(letta == Segnaposto, "il programma non risponde: " + sb);
            return sb.ToString();
        }

        public string Stato(string oggetto)
        {
            return Esegui(oggetto + " ?");
        }

        public string Testo(string oggetto)
        {
            // Greedy match up to the last quote on the line. With no match this returns an empty
            // string.
            return Regex.Match(Stato(oggetto), "testo=\"(.*)\"").Groups[1].Value;
        }

        public bool Attivo(string oggetto)
        {
            return Stato(oggetto).Contains(oggetto + " attivo");
        }

        /// <summary>Lascia andare il programma finché la condizione non è vera (al più 40 s)</summary>
        public void Attendi(Func<bool> condizione, string passo = "wait 0.2")
        {
            var orologio = Stopwatch.StartNew();
            while (!condizione())
            {
                Assert.True(orologio.Elapsed.TotalSeconds < 40, "attesa scaduta; stand-in:\n" + Log);
                if (passo == null)
                    System.Threading.Thread.Sleep(100);
                else
                    Esegui(passo);
            }
        }

        /// <summary>Le righe della query sul database del programma, i campi separati da |</summary>
        public string[] Query(string sql)
        {
            var db = new DB(Path.Combine(Home, ".config/unity3d/Evbetro/Evbetro/dati.db"));
            db.Open();
            try
            {
                // One string per row, for example "2|23|1|14|1|7".
                return db.GetDataTable(sql).Rows.Select(r => string.Join("|", r.Values)).ToArray();
            }
            finally
            {
                db.Close();
            }
        }

        public void Dispose()
        {
            // Closing standard input ends the host's input. After 10 s it is killed.
            programma.StandardInput.Close();
            if (!programma.WaitForExit(10000))
                programma.Kill();
            // The device is stopped only after the host has gone.
            FermaDispositivo();
            Directory.Delete(Home, true);
        }
    }
}
