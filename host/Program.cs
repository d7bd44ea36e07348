using System;

namespace Evbetro.Host
{
    /// <summary>
    /// L'avvio del programma: crea e avvia la scena, poi esegue una riga di comando alla volta (vedi README).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scena.Avvia();
            string riga;
            while ((riga = Console.ReadLine()) != null && riga.Trim() != "quit")
            {
                try
                {
                    string risposta = Scena.Esegui(riga);
                    if (risposta != "")
                        Console.WriteLine(risposta);
                }
                catch (Exception e)
                {
                    Console.WriteLine("errore: " + e.Message);
                }
            }
            Scena.Esci();
            return 0;
        }
    }
}
