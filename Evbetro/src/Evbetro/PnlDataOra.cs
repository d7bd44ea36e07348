/*
 * Sets the connected device's clock to the computer's clock each time the panel is enabled, then
 * reports the outcome in the status and sync text fields in the language chosen in the
 * preferences. The infrared calls run as coroutines through the CoRoutinePro shared with
 * IRDAManager. After each yielded call the code inspects CoRoutine.ReturnVal, which holds either
 * an Exception or an IrdaResult carrying the data. CrtRead follows the same pattern to read the
 * device's date and time and logs it in debug mode.
 */
using Evbetro.IrdaApi;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable CS0162

namespace Evbetro
{
public class PnlDataOra : MonoBehaviour
{
    public GameObject btnPulsante;

    public GameObject PanelBkg1;
    public GameObject PanelBkg2;

    /// <summary>
    /// Set to IRDAManager.Instance when a coroutine runs.
    /// </summary>
    IRDAManager irda;

    /// <summary>
    /// Shared with IRDAManager, so ReturnVal reflects the last call run through it.
    /// </summary>
    CoRoutinePro CoRoutine = IRDAManager.CoRoutine;

    private void OnEnable()
    {
        // Resets the global polling counter before the write starts.
        Globals.PollingCounter = 0;

        // Each enable starts a new write, so reopening the panel syncs the clock again.
        CoRoutine.StartCoRoutine(CrtWrite(), null, 0.025f, true);
        return;
    }


    IEnumerator CrtRead()
    {
        // Both an interface and a device must have been found; otherwise only the connect-a-device
        // message is shown.
        if (Globals.InterfaceFound && Globals.DeviceFound)
        {
            irda = IRDAManager.Instance;

            // Starts at DateTime.MinValue and is replaced only when the call returns an
            // IrdaResult<DateTime>.
            IrdaResult<DateTime> Result = new IrdaResult<DateTime>(DateTime.MinValue);
            yield return irda.ReadDataTime();
            // An exception from the call is logged and the coroutine ends without touching the UI.
            if (CoRoutine.ReturnVal is System.Exception)
            {
                Debug.Log((CoRoutine.ReturnVal as System.Exception).Message + " Impossibile leggere data e ora");
                yield return null;
                yield break;
            }
            else if (CoRoutine.ReturnVal is IrdaResult<DateTime>)
            {
                Result = (IrdaResult<DateTime>)CoRoutine.ReturnVal;
                if (Globals.isDebug)
                    Debug.Log("---- LETTURA DATA e ORA DEL DISPOSITIVO " + Result.Data);
            }
            else
            {
                Debug.Log("unhandled value");
            }
            yield return null;
        }
        else
        {
            GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
        }
    }


    IEnumerator CrtWrite()
    {
        // Stays false unless the device answers with an IrdaResult<bool>. It is yielded as the
        // coroutine's last value on every path except the exception one.
        IrdaResult<bool> Result = new IrdaResult<bool>(false);
        if (Globals.InterfaceFound && Globals.DeviceFound)
        {
            // Risincronizzare data e ora
            irda = IRDAManager.Instance;
            // Sends the local time at the moment of the call.
            yield return irda.WriteDateTime(System.DateTime.Now);
            // On an exception the error is logged, the user is asked to connect a device and the
            // coroutine stops.
            if (CoRoutine.ReturnVal is System.Exception)
            {
                Debug.Log((CoRoutine.ReturnVal as System.Exception).Message + " Impossibile scrivere data e ora");
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
                yield return null;
                yield break;
            }
            else if (CoRoutine.ReturnVal is IrdaResult<bool>)
            {
                Result = (IrdaResult<bool>)CoRoutine.ReturnVal;
                // A true result means the device accepted the time, and the success messages below
                // are chosen by language ID.
                if (Result.Result)
                {
                    // IDs 1 to 5 have their own texts; any other ID, including 6, gets the Italian
                    // texts of case 1.
                    switch (Globals.ApplicationPreference.mnID_Lingua)
                    {
                        case 1:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Impostata ora corrente sul dispositivo";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Sincronizzazione effettuata";
                            break;
                        case 2:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Time set correctly";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "synchronization done";
                            break;
                        case 3:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Temps réglé correctement";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "synchronisation effectuée";
                            break;
                        case 4:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Zeit richtig eingestellt";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Synchronisation getan";
                            break;
                        case 5:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Tiempo ajustado correctamente";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "sincronización de hecho";
                            break;
                        default:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Impostata ora corrente sul dispositivo";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Sincronizzazione effettuata";
                            break;
                    }                    
                    // The button caption becomes "OK" whether the write succeeded or not.
                    btnPulsante.GetComponentInChildren<Text>().text = "OK";
                }
                else
                {
                    // The failure messages use the same language choice, with the same Italian
                    // fallback.
                    switch (Globals.ApplicationPreference.mnID_Lingua)
                    {
                        case 1:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Sincronizzazione interrotta";
                            break;
                        case 2:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Communication problems with the device";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "synchronization interrupted";
                            break;
                        case 3:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "problèmes de communication avec le dispositif";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "synchronisation interrompue";
                            break;
                        case 4:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Kommunikationsprobleme mit dem Gerät";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Synchronisation unterbrochen";
                            break;
                        case 5:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "problemas de comunicación con el dispositivo";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "sincronización interrumpida";
                            break;
                        default:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                            GameObject.Find("TextSyncDataOra").GetComponent<Text>().text = "Sincronizzazione interrotta";
                            break;
                    }
                    
                    btnPulsante.GetComponentInChildren<Text>().text = "OK";
                }
                yield return Result;
            }
            else
            {
                // Any other return value is logged and shown to the user like a missing device.
                Debug.Log("unhandled value");
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
                yield return Result;
            }
        }
        else
        {
            GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
            yield return Result;
        }
    }

}
}
