/*
 * Downloads the dive logs from the connected device and shows progress while the download runs.
 * When a device is known, OnEnable starts readLog on the shared CoRoutinePro and sets
 * Globals.IsSynching; otherwise it swaps to the start instructions. While IsSynching is true,
 * Update copies Globals.Progress into the loading bar. readLog reads the log headers and then the
 * logs, ending with OK on the button and a status message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Evbetro
{
    public class PnlSincronizzaLogbook : MonoBehaviour
    {
        public GameObject btnPulsante;
        public GameObject PanelIstruzioniAvvio;
        private IRDAManager irdaManager;
        private IrdaResult<uint> resultReadSN;
        private CoRoutinePro CoRoutine = IRDAManager.CoRoutine;

        void OnEnable()
        {
            Globals.PollingCounter = 0;
            if (Globals.DeviceFound)
            {
                Globals.Progress = 0.0f;
                // The button reads as an interrupt action during the sync; it is set to OK on
                // every readLog ending except a failed header read.
                btnPulsante.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("InterrompiSincronizzazione");
                GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount = 0f;
                CoRoutine.StartCoRoutine(readLog());
                Globals.IsSynching = true;
            }
            else
            {
                // GameObject.Find only returns active objects, so PanelSincronizza must be active
                // here.
                GameObject.Find("PanelSincronizza").SetActive(false);
                PanelIstruzioniAvvio.SetActive(true);
            }
        }

        void Update()
        {

            // A progress of 0 is skipped, so the bar stays at the 0 set in OnEnable until progress
            // starts.
            if (Globals.IsSynching && Globals.Progress > 0.0f)
            {
                GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount = Globals.Progress;
            }

        }

        IEnumerator readLog()
        {
            irdaManager = IRDAManager.Instance;
            var Result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);

            // The Catch handler returns each exception unchanged; readLog then looks for an
            // Exception in ReturnVal.
            CoRoutine.Catch = e =>
            {
                return e;
            };

            yield return irdaManager.ReadLogHeaders();
            if (CoRoutine.ReturnVal is Exception)
            {
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
            }
            else if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<HeaderMiniRaw>>)
            {
                Result = (IrdaResult<IEnumerable<HeaderMiniRaw>>)CoRoutine.ReturnVal;

                // A null or empty header list counts as finished, and nothing is downloaded.
                if (Result.Data != null && Result.Data.Count() > 0)
                {
                    if (Globals.isDebug) Debug.Log("Trovati " + Result.Data.Count() + " headers da scaricare");

                    yield return irdaManager.ReadLog(Result.Data.ToList());
                    // Anything other than a bool true from ReadLog, including an Exception, is
                    // treated as an interrupted sync.
                    if (!(CoRoutine.ReturnVal is bool) || (bool)CoRoutine.ReturnVal == false)
                    {
                        // Problemi nella sincronizzazione
                        if (Globals.isDebug) Debug.LogError("Problemi durante la sincronizzazione. Probabilmente è stata interrotta");
                        btnPulsante.GetComponentInChildren<Text>().text = "OK";
                        GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("SincronizzazioneInterrotta");
                        // The bar is filled to 1, but IsSynching is not cleared on this path,
                        // unlike the two finished paths.
                        GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount = 1f;
                    }
                    else
                    {
                        // Sincronizzazione terminata
                        btnPulsante.GetComponentInChildren<Text>().text = "OK";
                        GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("SincronizzazioneTerminata");
                        GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount = 1f;
                        Globals.IsSynching = false;
                    }
                }
                else
                {
                    btnPulsante.GetComponentInChildren<Text>().text = "OK";
                    GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("SincronizzazioneTerminata");
                    GameObject.Find("LoadingBar").GetComponent<Image>().fillAmount = 1f;
                    Globals.IsSynching = false;
                }
            }
        }

    }
}
