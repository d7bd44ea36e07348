/*
 * Bootstraps the app on its first frame. On a first run it replaces the local database with the
 * bundled copy and writes a base configuration whose language follows the system language. On
 * every run it then opens the database, applies pending updates, loads preferences, sets the UI
 * language, fills the shared caches in Globals and hands control to GM. The first-run block sets
 * flag_SetupOK itself, so on a first launch both blocks run in the same Start call. Caches are
 * filled only after the database is open and updated, and GM.Inizializza runs last so it sees them
 * populated.
 */
using System;
using System.IO;
using Evbetro.Data;
using Dalsavex.Data;
using UnityEngine;

namespace Evbetro
{
    
    public class Main : MonoBehaviour
    {
        public GameManager GM;

        private string sql = "";

        private void Start()
        {
            // With vSync off, targetFrameRate takes effect and caps rendering at 15 frames per
            // second.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 15;

            // Any device text file left in the destination folder by a previous run is removed
            // before initialization starts.
            string debugfile = System.IO.Path.Combine(Globals.DestFolder, Globals.DeviceTxtFile);
                if (System.IO.File.Exists(debugfile))
                    File.Delete(debugfile);


            SystemInit.Initialize();

            // flag_SetupOK is read right after this check; when it is false, the first-run branch
            // below rebuilds the database and the configuration.
            Installazione.CheckInstallazione();

            // Questo codice si esegue solo la prima volta, quando l'app non troove alcuna installazione
            if (!Globals.flag_SetupOK)
            {
                // Delete the database file.
                if (System.IO.File.Exists(Path.Combine(Globals.LocalFolder, Globals.DBName)))
                    File.Delete(System.IO.Path.Combine(Globals.LocalFolder, Globals.DBName));

                // File.Copy without the overwrite flag throws when the target exists, which is why
                // any old local database is deleted first.
                File.Copy(System.IO.Path.Combine(GetStreamingAssetsPath(), Globals.DBName), Path.Combine(Globals.LocalFolder, Globals.DBName));
                Globals.dbPath = Path.Combine(Globals.LocalFolder, Globals.DBName);
                Globals.Db = new DB(Globals.LocalFolder + Globals.DBName);

                // Configurazione base dell'applicazione
                ConfigEvbetroUCI ConfigUci = new ConfigEvbetroUCI(1, Globals.Db);


                // Maps the device language to a language ID: Italian 1, English 2, French 3,
                // German 4, Spanish 5 and Simplified Chinese 6. Any other language gets 2, the
                // same as English. The switch further down must map these IDs back the same way.
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.Italian:
                        ConfigUci.mnID_Lingua = 1;
                        break;
                    case SystemLanguage.English:
                        ConfigUci.mnID_Lingua = 2;
                        break;
                    case SystemLanguage.French:
                        ConfigUci.mnID_Lingua = 3;
                        break;
                    case SystemLanguage.German:
                        ConfigUci.mnID_Lingua = 4;
                        break;
                    case SystemLanguage.Spanish:
                        ConfigUci.mnID_Lingua = 5;
                        break;
                    case SystemLanguage.ChineseSimplified:
                        ConfigUci.mnID_Lingua = 6;
                        break;
                    default:
                        ConfigUci.mnID_Lingua = 2;
                        break;
                }

                // Saving here persists the chosen language before the normal startup path below
                // reloads it into ApplicationPreference.
                ConfigUci.Save();

                // Il setup è finito
                Globals.flag_SetupOK = true;
            }

            if (Globals.flag_SetupOK)
            {
                try
                {
                    // A failure to open is logged and rethrown, so Start stops and nothing below
                    // runs, including GM.Inizializza.
                    Globals.Db = new DB(Globals.LocalFolder + Globals.DBName);
                }
                catch(Exception e)
                {
                    Debug.LogError("Impossibile aprire il database");
                    Debug.LogError(e.Message);
                    throw;
                }
                

                Installazione.UpdateDatabase();

                // Inizializzazione variabili globali
                
                Globals.ApplicationPreference = new ConfigEvbetroUCI(Globals.Db);

                // Turns the stored language ID into the I2 language name, so ID 6 becomes
                // "Chinese"; an unknown ID leaves the current language unchanged.
                switch (Globals.ApplicationPreference.mnID_Lingua)
                {
                    case 1: //"ITALIAN":
                        I2.Loc.LocalizationManager.CurrentLanguage = "Italian";
                        break;
                    case 2:
                        I2.Loc.LocalizationManager.CurrentLanguage = "English";
                        break;
                    case 3:
                        I2.Loc.LocalizationManager.CurrentLanguage = "French";
                        break;
                    case 4:
                        I2.Loc.LocalizationManager.CurrentLanguage = "German";
                        break;
                    case 5:
                        I2.Loc.LocalizationManager.CurrentLanguage = "Spanish";
                        break;
                    case 6:
                        I2.Loc.LocalizationManager.CurrentLanguage = "Chinese";
                        break;
                    default:
                        break;
                }

                // The connection is opened only around this query and closed right after it.
                Globals.Db.Open();
                Globals.DtNazioni = Globals.Db.GetDataTable("SELECT ID, Nazione, Continente FROM nazioni ORDER BY ID");
                Globals.Db.Close();

                Data.Subacqueo.fillSubacquei();
                Data.Sito.fillSiti();
                Data.Lingua.fillLingue();
                
                // Dive caches are filled only when a device record exists; without one they are
                // left as they were.
                Globals.ConnectedDevice = Device.GetFirst(Globals.Db);
                if (Globals.ConnectedDevice != null)
                {
                    Data.FreeDive.fillFreeDive();
                    Data.GaugeDive.fillGaugeDive();
                    Data.ScubaDive.fillScubaDive();
                }


                // Clears any earlier logbook selection so GM starts with nothing selected.
                Globals.LogbookDataSelected = null;
                GM.Inizializza();
            }


        }
        // Update is called once per frame
        private void Update()
        {
        }

        private string GetStreamingAssetsPath()
        {
            return Application.streamingAssetsPath;
        }
    }
}
