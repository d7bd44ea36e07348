/*
 * Reads the device's unit system into a pair of toggles and writes the chosen one back. On enable,
 * CrtRead asks the device through IRDAManager and maps the reply to _um, where 0 is metric and 1
 * is imperial. setUM lets the UI overwrite _um, and SaveDataCR turns it back into UMSystemType and
 * writes it. Both coroutines run on the shared CoRoutinePro and read the outcome of each yielded
 * call from its ReturnVal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using Evbetro.Data;
using UnityEngine;
using UnityEngine.UI;


namespace Evbetro
{
    public class PnlImpostaUMDevice : MonoBehaviour
    {
        public GameObject ToggleMetriche;
        public GameObject ToggleImperiali;
        public GUIManager GuiManager;
        /// <summary>
        /// 0 means metric; any other value is written as imperial.
        /// </summary>
        int _um;
        private IRDAManager irda;
		private CoRoutinePro CoRoutine = IRDAManager.CoRoutine;

        void OnEnable()
        {
            Globals.PollingCounter = 0;
            CoRoutine.StartCoRoutine(CrtRead());
        }

        IEnumerator CrtRead()
        {
            
            // Unlike SaveDataCR, the read does not check Globals.InterfaceFound or
            // Globals.DeviceFound before calling the device.
            irda = IRDAManager.Instance;
            var Result = new IrdaResult<UMSystemType>(ErrorCodeType.GenericError);

            yield return irda.ReadUMSystem();
            // On an exception the message is logged and the coroutine ends with _um and the
            // toggles untouched.
            if (CoRoutine.ReturnVal is Exception)
            {
                Debug.Log((CoRoutine.ReturnVal as Exception).Message + " Impossibile leggere data e ora");
                yield return null;
                yield break;
            }

            if (CoRoutine.ReturnVal is IrdaResult<UMSystemType>)
            {
                Result = (IrdaResult<UMSystemType>)CoRoutine.ReturnVal;

                var current_UM = Result.Data;
                if (Globals.isDebug) Debug.Log("---- LETTURA UM DISPOSITIVO " + current_UM);

                // Metric gives 0; every other device value gives 1, e.g. Imperial gives 1.
                _um = ((current_UM == UMSystemType.Metric) ? 0 : 1 );
                if (Globals.isDebug) Debug.Log("UM IMPOSTATA SU DISPOSITIVO " + _um);

                if (_um == 0)
                {
                    ToggleMetriche.GetComponent<Toggle>().isOn = true;
                    ToggleImperiali.GetComponent<Toggle>().isOn = false;
                }
                else
                {
                    ToggleMetriche.GetComponent<Toggle>().isOn = false;
                    ToggleImperiali.GetComponent<Toggle>().isOn = true;
                }
            }

            else
            {
               // Any other ReturnVal type leaves _um and the toggles unchanged.
               Debug.Log("unhandled value");
            }
        }

        /// <summary>
        /// Called by the toggles; it only stores the value, and nothing reaches the device until
        /// SaveData.
        /// </summary>
        public void setUM(int um)
        {
            _um = um;
        }

        public void SaveData()
        {

            Globals.PollingCounter = 0;
            CoRoutine.StartCoRoutine(SaveDataCR());
        }

        /// <summary>
        /// Yields no final result; the outcome goes only to StatusText and PanelConferma.
        /// </summary>
        IEnumerator SaveDataCR()
        {

            var Result = new IrdaResult<bool>(false);
            // irda is fetched again, so saving works even if CrtRead never ran.
            irda = IRDAManager.Instance;
            if (Globals.InterfaceFound && Globals.DeviceFound)
            {
                // Only 0 writes Metric; 1 or any other value writes Imperial.
                var newUm = (_um == 0) ? UMSystemType.Metric : UMSystemType.Imperial;
                yield return irda.writeUMSystem(newUm);
                if (CoRoutine.ReturnVal is Exception)
                {
                    Debug.Log((CoRoutine.ReturnVal as Exception).Message + " Impossibile scrivere formato data");
                    yield return null;
                    yield break;
                }

                if (CoRoutine.ReturnVal is IrdaResult<bool>)
                {
                    Result = (IrdaResult<bool>)CoRoutine.ReturnVal;

                    // On success the status text comes from a localization key; on failure it is
                    // picked by mnID_Lingua, with ids 1 to 5 getting their own text and any other
                    // id falling back to the id-1 text.
                    if (Result.Result == true)
                    {
                        GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("UnitaImpostateDispositivo");
                        // PanelConferma is shown only when the write succeeded.
                        GuiManager.PanelConferma.SetActive(true);
                    }
                    else
                    {
                        switch (Globals.ApplicationPreference.mnID_Lingua)
                        {
                            case 1:
                                GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                                break;

                            case 2:
                                GameObject.Find("StatusText").GetComponent<Text>().text = "Communication problems with the device";
                                break;

                            case 3:
                                GameObject.Find("StatusText").GetComponent<Text>().text = "problèmes de communication avec le dispositif";
                                break;

                            case 4:
                                GameObject.Find("StatusText").GetComponent<Text>().text = "Kommunikationsprobleme mit dem Gerät";
                                break;

                            case 5:
                                GameObject.Find("StatusText").GetComponent<Text>().text = "problemas de comunicación con el dispositivo";
                                break;

                            default:
                                GameObject.Find("StatusText").GetComponent<Text>().text = "Problemi nell'impostare i dati sul dispositivo";
                                break;
                        }
                    }

                    if (Globals.isDebug) Debug.Log("SALVATAGGIO UM SU DEVICE -> newUm= " + newUm);
                }

                else
                {
                    Debug.Log("unhandled value");
                }
            }
        
            else
            {
                // Without interface and device no write is attempted.
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
            }
        }
    }
}
