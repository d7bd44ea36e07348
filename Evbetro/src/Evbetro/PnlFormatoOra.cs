/*
 * Reads the device's clock format into a toggle when the panel is shown, and writes the toggle
 * back to the device on save. Both coroutines run on the shared CoRoutinePro taken from
 * IRDAManager. Each one yields an IRDA operation and then inspects CoRoutine.ReturnVal, which may
 * hold an Exception, the expected IrdaResult type or something else. The toggle is on for 12-hour
 * and off for 24-hour. Neither path touches the device unless Globals.InterfaceFound and
 * Globals.DeviceFound are both true; otherwise it writes a localized connect-device message to
 * StatusText.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using Dalsavex.Data;
using UnityEngine;
using UnityEngine.UI;


namespace Evbetro
{
    public class PnlFormatoOra : MonoBehaviour
    {
        public GameObject ToggleFormatoOra;
        public GUIManager GuiManager;
        private IRDAManager irda;
        /// <summary>
        /// Field initializer, so IRDAManager.CoRoutine is read once when this component is created;
        /// a later change to that static is not seen here.
        /// </summary>
        private CoRoutinePro CoRoutine = IRDAManager.CoRoutine;

        void OnEnable()
        {
            Globals.PollingCounter = 0;
            // irda is set only here, so SaveDataCR relies on the panel having been enabled first.
            irda = IRDAManager.Instance;
            CoRoutine.StartCoRoutine(CrtRead());
        }

        IEnumerator CrtRead()
        {
            // Starts as a GenericError result and is yielded as it stands on the failure paths.
            var Result = new IrdaResult<TimeFormatType>(ErrorCodeType.GenericError);

            if (Globals.InterfaceFound && Globals.DeviceFound)
            {
                yield return irda.ReadTimeFormat();
                // An Exception means the read failed: the message is logged, the status asks to
                // connect a device, and the coroutine ends after yielding the GenericError result.
                if (CoRoutine.ReturnVal is Exception)
                {
                    Debug.Log((CoRoutine.ReturnVal as Exception).Message + " Impossibile leggere formato data");
                    GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
                    yield return Result;
                    yield break;
                }

                if (CoRoutine.ReturnVal is IrdaResult<TimeFormatType>)
                {
                    Result = (IrdaResult<TimeFormatType>)CoRoutine.ReturnVal;

                    var current_TF = Result.Data;
                    // H24 turns the toggle off; every other format turns it on, e.g. H12 gives on.
                    ToggleFormatoOra.GetComponent<Toggle>().isOn = ((current_TF == TimeFormatType.H24) ? false : true);
                    if (Globals.isDebug) Debug.Log("---- LETTURA TIME FORMAT DISPOSITIVO " + current_TF);
                }

                else
                {
                    // A ReturnVal of any other type is handled like a failure, with the same
                    // status text and result.
                    Debug.Log("unhandled value");
                    GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
                    yield return Result;
                    yield break;
                }
                yield return null;
            }
            else
            {
                // Without interface and device no read is attempted, and the toggle keeps its
                // current state.
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
            }

        }

        /// <summary>
        /// Only starts the coroutine; the outcome reaches the user through StatusText and
        /// PanelConferma.
        /// </summary>
        public void SaveData()
        {
            Globals.PollingCounter = 0;
            CoRoutine.StartCoRoutine(SaveDataCR());
        }

        public IEnumerator SaveDataCR()
        {
            var Result = new IrdaResult<bool>(false);

            if (Globals.InterfaceFound && Globals.DeviceFound)
            {
                // Inverse of the mapping in CrtRead: toggle on writes H12, off writes H24.
                var newTF = ToggleFormatoOra.GetComponent<Toggle>().isOn ? TimeFormatType.H12 : TimeFormatType.H24;
                yield return irda.WriteTimeFormat(newTF);
                if (CoRoutine.ReturnVal is Exception)
                {
                    Debug.Log((CoRoutine.ReturnVal as Exception).Message + " Impossibile scrivere formato data");
                    yield return new IrdaResult<bool>(ErrorCodeType.GenericError);
                    yield break;
                }

                if (CoRoutine.ReturnVal is IrdaResult<bool>)
                {
                    Result = (IrdaResult<bool>)CoRoutine.ReturnVal;

                    // A true Result means the device accepted the new format; the message is
                    // picked by the stored language id.
                    if (Result.Result == true)
                    {   
                        // Ids 1 to 5 get their own text; any other id, including 6, which
                        // PnlImpostaLingua.setLingua also accepts, falls back to the same text as
                        // id 1.
                        switch(Globals.ApplicationPreference.mnID_Lingua)
                        {
                            case 1:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Impostato formato ora corrente sul dispositivo";
                            break;

                            case 2:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Setting time format done!";
                            break;

                            case 3:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Définition du format de l'heure";
                            break;

                            case 4:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Einstellen des Zeitformats";
                            break;

                            case 5:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Ajuste del formato de tiempo hecho";
                            break;

                            default:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Impostato formato ora corrente sul dispositivo";
                            break;
                        }
                        // The confirmation panel is shown only on success.
                        GuiManager.PanelConferma.SetActive(true);
                    }
                    else
                    {
                        switch(Globals.ApplicationPreference.mnID_Lingua)
                        {
                            case 1:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                            break;

                            case 2:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Failed while setting time format";
                            break;

                            case 3:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Échec de la définition du format d'heure";
                            break;

                            case 4:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Zeiteinstellung fehlgeschlagen";
                            break;

                            case 5:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Error al configurar el formato de hora";
                            break;

                            default:
                            GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                            break;
                        }
                        // Execution continues after this yield: the debug line below still runs,
                        // and the final yield returns Result, whose Result is false.
                        yield return new IrdaResult<bool>(ErrorCodeType.GenericError);
                    }

                    if (Globals.isDebug) Debug.Log("SALVATAGGIO TIME FORMAT SU DEVICE -> newTF= " + newTF);
                }

                else
                {
                    Debug.Log("unhandled value");
                }

            }
            else
            {
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
            }
            // Yields the device result, or the initial false result when no device was present or
            // ReturnVal had an unexpected type.
            yield return Result;
        }
    }
}
