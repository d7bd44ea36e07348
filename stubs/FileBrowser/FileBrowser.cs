// Stand-in di PygmyMonkey File Browser (PygmyMonkey.FileBrowser.FileBrowser): la finestra di scelta del file.
// Il percorso scelto è la riga seguente dell'input dell'host; una riga vuota (o la fine dell'input) annulla.
using System;
using System.IO;

namespace PygmyMonkey.FileBrowser
{
    public static class FileBrowser
    {
        /// <summary>Da dove si legge il percorso scelto (l'host lo imposta sul proprio input)</summary>
        public static TextReader Ingresso { get; set; } = Console.In;

        /// <summary>Sceglie dove salvare; la callback riceve (annullato, percorso)</summary>
        public static void SaveFilePanel(string title, string message, string defaultPath, string defaultName,
            string[] extensions, object nonUsato, Action<bool, string> onFinish)
        {
            Scegli(title + " (" + Path.Combine(defaultPath, defaultName) + ")", onFinish);
        }

        /// <summary>Sceglie il file da aprire; la callback riceve (annullato, percorso)</summary>
        public static void OpenFilePanel(string title, string defaultPath, string[] extensions, object nonUsato,
            Action<bool, string> onFinish)
        {
            Scegli(title + " (" + defaultPath + ")", onFinish);
        }

        private static void Scegli(string titolo, Action<bool, string> onFinish)
        {
            Console.WriteLine(titolo + ": file path? (empty line cancels)");
            string riga = (Ingresso.ReadLine() ?? "").Trim();
            onFinish(riga == "", riga == "" ? null : riga);
        }
    }
}
