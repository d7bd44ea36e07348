using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Evbetro.Host;
using PygmyMonkey.FileBrowser;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evbetro.Tests
{
    /// <summary>
    /// Il programma come lo unisce l'host, su una cartella dati nuova (HOME temporanea), in italiano
    /// </summary>
    internal static class Programma
    {
        public static string Home;

        public static string Dati(string file)
        {
            return Path.Combine(AppContext.BaseDirectory, "Dati", file);
        }

        public static void Avvia(string home = null)
        {
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("it-IT");
            Home = home ?? Directory.CreateTempSubdirectory("evbetro").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("LANG", "it_IT.UTF-8");
            Globals.flag_SetupOK = false;
            Globals.ConnectedDevice = null;
            Globals.LogbookDataSelected = null;
            Scena.Avvia();
        }

        /// <summary>Esegue le righe come se fossero digitate; una riga che apre un file dialog prende il percorso dato</summary>
        public static string Esegui(params string[] righe)
        {
            return string.Join("\n", righe.Select(Scena.Esegui));
        }

        public static string File(string riga, string percorso)
        {
            FileBrowser.Ingresso = new StringReader(percorso + "\n");
            return Scena.Esegui(riga);
        }

        /// <summary>Ripristina il backup di prova (GUIManager.Restore) e aspetta la fine</summary>
        public static void Ripristina(string file = "backup.json")
        {
            File("AppManager GUIManager.Restore", Dati(file));
            Scena.Attendi(1.5);
        }

        public static string Testo(string oggetto)
        {
            return GameObject.Cerca(oggetto, false).GetComponent<Text>().text;
        }

        public static bool Attivo(string oggetto)
        {
            return GameObject.Cerca(oggetto, false).activeInHierarchy;
        }
    }
}
