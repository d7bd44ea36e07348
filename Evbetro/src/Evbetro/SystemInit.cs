using System.IO;
using UnityEngine;

namespace Evbetro
{
    /// <summary>
    /// Inizializzazione del sistema all'avvio
    /// </summary>
    public static class SystemInit
    {
        /// <summary>
        /// Imposta la cartella dei dati del programma (termina col separatore)
        /// </summary>
        public static void Initialize()
        {
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Application.persistentDataPath);
            // The trailing separator matters, because callers append names such as "pdf/"
            // directly.
            Globals.LocalFolder = Application.persistentDataPath + Path.DirectorySeparatorChar;
        }
    }
}
