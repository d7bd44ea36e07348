/*
 * Drives the main window's UI. Tabs and bottom-navigation panels are switched by the name of the
 * clicked GameObject, popups open and close over two shared background panels, and a
 * device-blocker panel tracks Globals.DeviceFound every frame. The class also backs up the whole
 * database to one JSON file and restores it: BackUp and Restore open file dialogs whose callbacks
 * call DBToJson or JsonToDB. DBToJson writes one named array per table with ConfigEvbetroUCI
 * first, and the restore coroutine accepts a file only when that key comes first, then empties the
 * tables and re-inserts the rows in batches. State is shared through the static Globals, and other
 * components are driven by SendMessage on objects found by name or hierarchy path.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Net.NetworkInformation;
using Evbetro.BLE;
using Evbetro.Data;
using Dalsavex.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IO = System.IO;
using ZF;
using PygmyMonkey.FileBrowser;
using UnityNameSpace;

namespace Evbetro
{
    /// <summary>
    /// MonoBehaviour whose public methods are wired to UI buttons. Most of them take the clicked
    /// GameObject and branch on its name, so renaming a tab, button or popup in the scene changes
    /// which branch runs.
    /// </summary>
    public class GUIManager : MonoBehaviour
    {
        //POPUP
        public GameObject PanelConferma;
        /// <summary>
        /// Shown by OpenConfermaSynch and replaced by PanelSincronizza in CommitSynch, so a sync
        /// starts only after this confirmation.
        /// </summary>
        public GameObject PanelConfermaSynch;
        public GameObject PanelDeviceDisconnesso;
        /// <summary>
        /// PanelBkg1 and PanelBkg2 are the backdrop behind every popup; they are turned on by the
        /// openers and off by ClosePopup.
        /// </summary>
        public GameObject PanelBkg1;
        public GameObject PanelBkg2;
        /// <summary>
        /// PanelBlocker and TextBlocker cover the UI while a backup or restore runs; they are
        /// turned off again when the work ends or fails.
        /// </summary>
        public GameObject PanelBlocker;
        public GameObject TextBlocker;
        /// <summary>
        /// Its Image.fillAmount is the restore progress, from 0 to 1.
        /// </summary>
        public GameObject LoadingBar;
        /// <summary>
        /// Toggled every frame by Update, so calling SetActive on it from anywhere else is
        /// overwritten on the next frame.
        /// </summary>
        public GameObject PanelBlockerDevice;

        //SCHEDE
        public Sprite TabSpenta;
        /// <summary>
        /// Sprite and fill amount mark the selected tab: TabAccesa with fill 1 for the selected
        /// one, TabSpenta with fill 0.915 for all others.
        /// </summary>
        public Sprite TabAccesa;
        public GameObject SchedaLogbook;
        public GameObject SchedaDevice;
        public GameObject SchedaPcSetup;

        //PANNELLI
        public GameObject MainCanvas;
        public GameObject PnlGenerale;
        public GameObject PnlPuntoImmersione;
        public GameObject PnlImpostazioni;
        public GameObject PnlNote;
        public GameObject PnlFiltriAperto;
        public GameObject PnlFiltriChiuso;
        public GameObject PanelSincronizza;
        public GameObject PanelDataOra;
        public GameObject PanelCambiaNome;
        public GameObject PanelFormatoOra;
        public GameObject PanelImpostaUM;
        public GameObject PanelSosteProfonde;
        public GameObject PanelImpostaUMImperiali;
        public GameObject PanelListaSubacquei;
        public GameObject PanelAggiungiSub;
        public GameObject PanelListaSiti;
        public GameObject PanelAggiungiSito;
        public GameObject TextDebug;
        public GameObject PanelErroreImmersione;

        //ATTIVI
        GameObject _activeTAB;
        GameObject _activeBottomNav;
        /// <summary>
        /// Reassigned on each Fill_DropDownDevice call, so it refers to the last dropdown found
        /// rather than to one cached at startup.
        /// </summary>
        DropdownDeviceManager _ddm;

        /// <summary>
        /// Runs every frame so the device blocker appears or disappears as soon as
        /// Globals.DeviceFound changes, without any event from the connection code.
        /// </summary>
        void Update()
        {
            if (Globals.DeviceFound)
                UpdateDeviceBlocker(false);
            else
                UpdateDeviceBlocker(true);
        }

        /// <summary>
        /// Resets every tab to its unselected look and hides every scheda, then lights only GO and
        /// shows the scheda that matches its name. Passing null leaves everything off.
        /// </summary>
        public void SetTabActive(GameObject GO)
        {
            // FindGameObjectsWithTag returns only active objects. A scheda that is already hidden
            // is skipped here, which is fine because it is already off.
            GameObject[] tabAttive = GameObject.FindGameObjectsWithTag("tabs");
            GameObject[] scheme = GameObject.FindGameObjectsWithTag("schede");

            foreach (GameObject g in tabAttive)
            {
                g.GetComponent<Button>().image.fillAmount = (float)0.915;
                g.GetComponent<Image>().sprite = TabSpenta;
            }

            foreach (GameObject g in scheme)
            {
                g.SetActive(false);
            }

            if (GO != null)
            {
                GO.GetComponent<Button>().image.fillAmount = (float)1;
                GO.GetComponent<Image>().sprite = TabAccesa;            
                // Any tab name other than Tab2 or Tab3 falls to the logbook. For example, Tab1
                // shows SchedaLogbook, then refreshes the device dropdown and tells PanelGrafico
                // to rebuild its table and data.
                switch (GO.name)
                {
                    case ("Tab2"):
                        SchedaDevice.SetActive(true);
                        break;
                    case ("Tab3"):
                        SchedaPcSetup.SetActive(true);
                        break;
                    default:
                        SchedaLogbook.SetActive(true);
                        Fill_DropDownDevice();
                        // SendMessage calls the method at once, so FillDtable finishes before
                        // StartFillData runs.
                        GameObject.Find("PanelGrafico").SendMessage("FillDtable");
                        GameObject.Find("PanelGrafico").SendMessage("StartFillData");
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the device dropdown. When a device is connected, it then selects that device's
        /// entry. Nothing happens if the dropdown is not active, because GameObject.Find skips
        /// inactive objects.
        /// </summary>
        public void Fill_DropDownDevice()
        {
            if ((GameObject.Find("PanelLeft/DropdownDevices")) != null)
            {
                if (Globals.ConnectedDevice != null)
                {
                    Globals.Db.Open();
                    // Devices are read in name order. The index found below matches the dropdown
                    // only if FillDropdownDevices lists them in this same order.
                    DataTable dt = Globals.Db.GetDataTable("SELECT ID, serial_number || ' - ' || name as dev, serial_number FROM Device ORDER BY name");
                    Globals.Db.Close();
                    // Stays 0, the first entry, when no row has the connected device's serial
                    // number. For example, with rows A, B, C and the connected serial on B, the
                    // value becomes 1.
                    int selectedDevice = 0;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt[i]["serial_number"].ToString() == Globals.ConnectedDevice.msserial_number)
                        {
                            selectedDevice = i;
                            break;
                        }
                    }

                    _ddm = GameObject.Find("PanelLeft/DropdownDevices").GetComponent<DropdownDeviceManager>();
                    // The dropdown is filled synchronously through SendMessage before its value is
                    // set below. Setting the value first would be cleared or out of range.
                    _ddm.SendMessage("FillDropdownDevices");
                    GameObject.Find("PanelLeft/DropdownDevices").GetComponent<Dropdown>().value = selectedDevice;
                }
                else
                {
                    _ddm = GameObject.Find("PanelLeft/DropdownDevices").GetComponent<DropdownDeviceManager>();
                    _ddm.SendMessage("FillDropdownDevices");
                }


            }
        }

        /// <summary>
        /// Makes every bottom-nav button clickable and hides every bottom panel, then disables GO's
        /// button so the current page cannot be clicked again, and shows the panel that matches
        /// GO's name.
        /// </summary>
        public void SetBottomNavActive(GameObject GO)
        {
            GameObject[] btnActive = GameObject.FindGameObjectsWithTag("BottomNav");
            GameObject[] pnlActive = GameObject.FindGameObjectsWithTag("BottomPanel");


            foreach (GameObject g in btnActive)
            {
                g.GetComponent<Button>().interactable = true;
            }

            foreach (GameObject g in pnlActive)
            {
                g.SetActive(false);
            }

            if (GO != null)
            {
                GO.GetComponent<Button>().interactable = false;
                switch (GO.name.ToString())
                {
                    case ("btnPuntoImmersione"):
                        PnlPuntoImmersione.SetActive(true);
                        if (Globals.LogbookDataSelected != null)
                        {
                            // Coordinates are stored as strings. Only when both are non-empty and
                            // parse does the map centre on the site; every other case shows a
                            // marker at 0,0 labelled that the site is not set.
                            if (Globals.LogbookDataSelected.Latitude != "" && Globals.LogbookDataSelected.Longitude != "")
                            {
                                float lat = 0;
                                float lon = 0;
                                // Commas are turned into dots and parsing uses the invariant
                                // culture, so "44,1" and "44.1" both give 44.1 whatever the
                                // machine's locale.
                                bool ok_lon = float.TryParse(Globals.LogbookDataSelected.Longitude.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out lon);
                                bool ok_lat = float.TryParse(Globals.LogbookDataSelected.Latitude.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out lat);
                                if (ok_lon && ok_lat)//converte le stringhe lat e long in float
                                {
                                    GameObject.Find("Map").GetComponent<OnlineMaps>().RemoveAllMarkers();
                                    // Zoom is set only on a successful parse; the 0,0 fallback
                                    // keeps the map's current zoom.
                                    GameObject.Find("Map").GetComponent<OnlineMaps>().zoom = 7;
                                    // Vector2 takes longitude as x and latitude as y, so the order
                                    // is (lon, lat) and not (lat, lon).
                                    GameObject.Find("Map").GetComponent<OnlineMaps>().position = new Vector2(lon, lat);
                                    GameObject.Find("Map").GetComponent<OnlineMaps>().AddMarker(new Vector2(lon, lat), Globals.LogbookDataSelected.NomeSitoImmersione.ToString());
                                }
                                else
                                {
                                    GameObject.Find("Map").GetComponent<OnlineMaps>().RemoveAllMarkers();
                                    GameObject.Find("Map").GetComponent<OnlineMaps>().position = new Vector2(0, 0);
                                    GameObject.Find("Map").GetComponent<OnlineMaps>().AddMarker(new Vector2(0, 0), "Sito non impostato");
                                }
                            }
                            else
                            {
                                GameObject.Find("Map").GetComponent<OnlineMaps>().RemoveAllMarkers();
                                GameObject.Find("Map").GetComponent<OnlineMaps>().position = new Vector2(0, 0);
                                GameObject.Find("Map").GetComponent<OnlineMaps>().AddMarker(new Vector2(0, 0), "Sito non impostato");
                            }
                        }
                        else
                        {
                            GameObject.Find("Map").GetComponent<OnlineMaps>().RemoveAllMarkers();
                            GameObject.Find("Map").GetComponent<OnlineMaps>().position = new Vector2(0, 0);
                            GameObject.Find("Map").GetComponent<OnlineMaps>().AddMarker(new Vector2(0, 0), "Sito non impostato");
                        }
                        break;
                    case ("btnImpostazioni"):
                        PnlImpostazioni.SetActive(true);
                        break;
                    case ("btnNote"):
                        PnlNote.SetActive(true);
                        break;
                    // Any other button name, including the general tab, shows PnlGenerale and
                    // refreshes the chart the same way as the logbook tab.
                    default:
                        PnlGenerale.SetActive(true);
                        GameObject.Find("PanelGrafico").SendMessage("FillDtable");
                        GameObject.Find("PanelGrafico").SendMessage("StartFillData");
                        break;
                }
            }
        }

        /// <summary>
        /// Swaps the open and closed filter panels by button name. Only btnApriFiltri opens them;
        /// any other name closes them. Opening also asks the open panel to fill its dropdowns.
        /// </summary>
        public void OpenCloseFilter(GameObject GO)
        {
            if (GO.name == "btnApriFiltri")
            {
                PnlFiltriAperto.SetActive(true);
                PnlFiltriChiuso.SetActive(false);
                PnlFiltriAperto.SendMessage("fillDropdown");
            }
            else
            {
                PnlFiltriAperto.SetActive(false);
                PnlFiltriChiuso.SetActive(true);
            }
        }

        /// <summary>
        /// The backdrop and the popup are shown first, then the popup is prepared by name. Each
        /// list popup receives its data table as a JSON string, because SendMessage passes a single
        /// argument.
        /// </summary>
        public void OpenPopup(GameObject GO)
        {
            PanelBkg1.SetActive(true);
            PanelBkg2.SetActive(true);
            GO.SetActive(true);

            if (GO.name == "PanelImpostaLingua")
            {
                GameObject.Find("AppManager").SendMessage("SetupTableLingue", JsonConvert.SerializeObject(Globals.DtLingue));
            }
            else if (GO.name == "PanelListaSubacquei")
            {
                GameObject.Find("AppManager").SendMessage("SetupTableSub", JsonConvert.SerializeObject(Globals.DtSubacquei));
            }
            else if (GO.name == "PanelListaSiti")
            {
                GameObject.Find("AppManager").SendMessage("SetupTableSiti", JsonConvert.SerializeObject(Globals.DtSiti));
            }
            else if (GO.name == "PanelAggiungiSub")
            {
                // The add-diver form is emptied on every open, and the list's SelectedID text is
                // set to "0", so values from a previous edit do not carry over.
                GameObject.Find("InputFieldNomeSub").GetComponent<InputField>().text = "";
                GameObject.Find("InputFieldCognomeSub").GetComponent<InputField>().text = "";
                GameObject.Find("InputFieldDanID").GetComponent<InputField>().text = "";
                GameObject.Find("InputFieldDanPassword").GetComponent<InputField>().text = "";
                GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = "0";
            }
            else if (GO.name == "PanelAggiungiLoc")
            {
                GameObject.Find("InputFieldNomeLocalita").GetComponent<InputField>().text = "";
                GameObject.Find("PanelListaLocalita/SelectedID").GetComponent<Text>().text = "0";
            }
            else if (GO.name == "PanelAggiungiSito")
            {
                GameObject.Find("InputFieldNomeSito").GetComponent<InputField>().text = "";
                GameObject.Find("InputDataLatitudine").GetComponent<InputField>().text = "";
                GameObject.Find("InputDataLongitudine").GetComponent<InputField>().text = "";
                GameObject.Find("PanelListaSiti/SelectedID").GetComponent<Text>().text = "0";
            }
            else if (GO.name == "PanelCredits")
            {
                
            }
            else if (GO.name == "PanelIstruzioniAggiornamento")
            {

            }
            else if (GO.name == "PanelConfermaSynch")
            {

            }
            else if (GO.name == "PanelImpostaUM")
            {

            }
            else
            {
                // Any popup not named above needs a connected device. Without one it is hidden
                // again at once and the status bar asks the user to connect a device.
                if (Globals.ConnectedDevice == null)
                {
                    GO.SetActive(false);
                    GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
                }
            }
        }

        /// <summary>
        /// Hides the backdrop and the popup. Closing the sync panel during a sync also raises
        /// Globals.StopSynch so the running sync can see it and stop.
        /// </summary>
        public void ClosePopup(GameObject GO)
        {
            PanelBkg1.SetActive(false);
            PanelBkg2.SetActive(false);

            if(GO.name == "PanelSincronizza")
            {
                if(Globals.IsSynching == true)
                {
                    Globals.StopSynch = true;
                    GO.SetActive(false);
                }
                else
                {
                    GO.SetActive(false);
                }

            }
            else
            {
                GO.SetActive(false);
            }
            
        }

        public void CloseConferma()
        {
            PanelConferma.SetActive(false);
        }

        public void CloseDeviceDisconnesso()
        {
            
            PanelDeviceDisconnesso.SetActive(false);
        }

        /// <summary>
        /// The backdrop is turned on here and left on by CommitSynch, so the sync panel that
        /// follows appears over the same backdrop.
        /// </summary>
        public void OpenConfermaSynch()
        {
            PanelBkg1.SetActive(true);
            PanelBkg2.SetActive(true);
            PanelConfermaSynch.SetActive(true);
        }

        public void CommitSynch()
        {
            PanelConfermaSynch.SetActive(false);
            PanelSincronizza.SetActive(true);
        }

        /// <summary>
        /// FillData is sent after the panel is activated, because SendMessage does not reach
        /// scripts on an inactive object.
        /// </summary>
        public void OpenCambiaNome()
        {
            PanelBkg1.SetActive(true);
            PanelBkg2.SetActive(true);
            PanelCambiaNome.SetActive(true);
            PanelCambiaNome.SendMessage("FillData");
        }

        /// <summary>
        /// Called from Update every frame with the inverse of Globals.DeviceFound.
        /// </summary>
        public void UpdateDeviceBlocker(bool visible)
        {
            PanelBlockerDevice.SetActive(visible);
        }

        /// <summary>
        /// Opens a save dialog that defaults to the desktop and EvbetroUCI.json. The callback
        /// returns on cancel and otherwise writes the backup to the chosen path.
        /// </summary>
        public void BackUp() {
            FileBrowser.SaveFilePanel("Save Backup", "Save Backup", System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "EvbetroUCI.json", new string[1] { "json" }, null, delegate (bool canceled, string filePath) {
                if (canceled)
                {
                    if (Globals.isDebug)
                        Debug.Log("[Save File] Canceled");
                    return;
                }
                if (Globals.isDebug)
                    Debug.Log("[Save File] You can now save the file to the path: " + filePath);

                DBToJson(filePath);
            });
        }

        /// <summary>
        /// Opens a file dialog limited to .json. A chosen file is handed to JsonToDB, which starts
        /// the restore coroutine; cancel does nothing.
        /// </summary>
        public void Restore() {
            FileBrowser.OpenFilePanel("Load Backup", System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), new string[1] { "json" }, null, delegate (bool canceled, string filePath) {
                if (canceled)
                {
                    if (Globals.isDebug)
                        Debug.Log("[Open File] Canceled");
                    return;
                }
                if (Globals.isDebug)
                    Debug.Log("[Open File] Selected file: " + filePath);

                JsonToDB(filePath);
            });
        }

        /// <summary>
        /// Reads eleven tables while the database is open, closes it, and then builds the JSON text
        /// by hand, one named array per table. ConfigEvbetroUCI must come first because the restore
        /// checks for that key at the start of the file.
        /// </summary>
        public void DBToJson(string path)
        {
            PanelBlocker.SetActive(true);
            TextBlocker.SetActive(true);
            try
            {
                // The extension is added only when ".json" appears nowhere in the path. For
                // example, "C:\b\backup" becomes "backup.json", while "x.json.old" is left as it
                // is.
                if (path.IndexOf(".json") == -1)
                    path = path + ".json";

                System.Text.StringBuilder json = new System.Text.StringBuilder();
                int j = 0;

                //APRO IL DATABASE
                Globals.Db.Open();

                DataTable ConfigEvbetroUCI_DATATABLE = Globals.Db.GetDataTable("SELECT ID, ID_Lingua, UM FROM ConfigEvbetroUCI");
                DataTable Device_DATATABLE = Globals.Db.GetDataTable("SELECT ID, model_type, fw_version, serial_number, name, ultima_sincronizzazione, NomeSub, Dan_ID, Dan_Password FROM Device");
                DataTable FreeDive_DATATABLE = Globals.Db.GetDataTable("SELECT ID, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, Current, Visibility, Note, ID_Subacqueo, ID_Sito, ID_Device, NomeSub, TotalElapsedSeconds FROM FreeDive");
                DataTable FreeProfilePointsDIVEDT = Globals.Db.GetDataTable("SELECT ID, ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds FROM FreeProfilePoint");
                DataTable GaugeDive_DATATABLE = Globals.Db.GetDataTable("SELECT ID, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, Current, Visibility, Note, ID_Subacqueo, ID_Sito, ID_Device, NomeSub, TotalElapsedSeconds FROM GaugeDive");
                DataTable GaugeProfilePointsDIVEDT = Globals.Db.GetDataTable("SELECT ID, ID_GaugeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds FROM GaugeProfilePoint");
                DataTable ScubaDive_DATATABLE = Globals.Db.GetDataTable("SELECT ID, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, Current, Visibility, CNSStart, Rgbm_Enne, LvlAltitudine, LvlSafetyFactor, DeepStopEnabled, MixPercOssigenoSerialize, MixPPO2MaxSerialize, SurfaceTimeTicks, PMaxPrecedente, PTissueStartSerialize, Note, ID_Subacqueo, ID_Sito, ID_Device, NomeSub, TotalElapsedSeconds, StopMode, DecoStopViolation, DecoStopTempViolation, StartSpeedFactorAlarmStatus FROM ScubaDive");
                DataTable ScubaProfilePointsDIVEDT = Globals.Db.GetDataTable("SELECT ID, ID_ScubaDive, Sequence, Depth, Temperature, TimeTicks, GasInUse, ElapsedSeconds FROM ScubaProfilePoint");
                DataTable Localita_DATATABLE = Globals.Db.GetDataTable("SELECT ID, ID_Nazione, nome_localita FROM Localita");
                DataTable Siti_DATATABLE = Globals.Db.GetDataTable("SELECT ID, ID_Localita, nome_sito, latitudine, longitudine FROM Siti");
                DataTable Subacquei_DATATABLE = Globals.Db.GetDataTable("SELECT ID, nome, cognome, Dan_ID, Dan_Password FROM Subacquei");

                //CHIUDO IL DATABASE
                Globals.Db.Close();


                j = 0;
                json.Append("{\"ConfigEvbetroUCI\":[");
                foreach (DataRow r in ConfigEvbetroUCI_DATATABLE.Rows)
                {
                    // Serializing the keys gives ["ID","ID_Lingua","UM"]. Removing the brackets
                    // and splitting on commas leaves names that still carry their quotes, so they
                    // can be used directly as JSON keys.
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        // Every value is written as a JSON string through JsonConvert.ToString,
                        // which quotes and escapes it. A row with ID 1, ID_Lingua 2 and UM 0
                        // becomes {"ID":"1","ID_Lingua":"2","UM":"0"}.
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString()));
                    }
                    json.Append("}");
                    j++;
                }
                // Each section ends with "]," plus a newline. The last one, ScubaProfilePoint,
                // closes the whole object with "]}".
                json.AppendLine("],");

                ///SUBACQUEI 
                j = 0;
                json.Append("\"Subacquei\":[");
                foreach (DataRow r in Subacquei_DATATABLE.Rows)
                {
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString()));
                    }
                    json.Append("}");
                    j++;
                }
                json.AppendLine("],");


                ///DEVICE 
                j = 0;
                json.Append("\"Device\":[");
                foreach (DataRow r in Device_DATATABLE.Rows)
                {
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString()));
                    }
                    json.Append("}");
                    j++;
                }
                json.AppendLine("],");

                j = 0;
                json.Append("\"Localita\":[");
                foreach (DataRow r in Localita_DATATABLE.Rows)
                {
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString()));
                    }
                    json.Append("}");
                    j++;
                }
                json.AppendLine("],");

                ///SITI 
                j = 0;
                json.Append("\"Siti\":[");
                foreach (DataRow r in Siti_DATATABLE.Rows)
                {
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString()));
                    }
                    json.Append("}");
                    j++;
                }
                json.AppendLine("],");


                j = 0;
                json.Append(@"""FreeDive"":[");
                foreach (DataRow r in FreeDive_DATATABLE.Rows)
                {
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString()));
                    }
                    json.Append("}");
                    j++;
                }
                json.AppendLine("],");

                

                j = 0;
                json.Append(@"""FreeProfilePoint"":[");
                foreach (DataRow r in FreeProfilePointsDIVEDT.Rows)
                {
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        // In the profile-point tables, commas inside values become dots, so a
                        // depth written as "12,5" is saved as "12.5" whatever the locale.
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString().Replace(",",".")));
                    }
                    json.Append("}");
                    j++;
                }
                json.AppendLine("],");


                j = 0;
                json.Append(@"""GaugeDive"":[");

                foreach (DataRow r in GaugeDive_DATATABLE.Rows)
                {
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString()));
                    }
                    json.Append("}");
                    j++;
                }
                json.AppendLine("],");

                
                

                j = 0;
                json.Append(@"""GaugeProfilePoint"":[");
                foreach (DataRow r in GaugeProfilePointsDIVEDT.Rows)
                {
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString().Replace(",", ".")));
                    }
                    json.Append("}");
                    j++;
                }
                json.AppendLine("],");

                j = 0;
                json.Append(@"""ScubaDive"":[");
                foreach (DataRow r in ScubaDive_DATATABLE.Rows)
                {
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString()));
                    }
                    json.Append("}");
                    j++;
                }
                json.AppendLine("],");

                j = 0;
                json.Append(@"""ScubaProfilePoint"":[");
                foreach (DataRow r in ScubaProfilePointsDIVEDT.Rows)
                {
                    string[] columnNameArray = JsonConvert.SerializeObject(r.Keys).Replace("[", "").Replace("]", "").Split(',');
                    object[] values = new object[r.Values.Count];
                    r.Values.CopyTo(values, 0);
                    if (j != 0)
                    {
                        json.Append(",");
                    }
                    json.Append("{");
                    for (int i = 0; i < r.Count; i++)
                    {
                        if (i != 0)
                        {
                            json.Append(",");
                        }
                        json.Append(columnNameArray[i].ToString() + ":" + JsonConvert.ToString(values[i].ToString().Replace(",", ".")));
                    }
                    json.Append("}");
                    j++;
                }
                // The last section closes both the array and the root object, so the file holds a
                // single JSON object.
                json.AppendLine("]}");

                System.IO.File.WriteAllText(path, json.ToString());

            }
            catch (System.Exception ex)
            {
                Globals.Db.Close();
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("BackupCorrotto");
            }

            PanelBlocker.SetActive(false);
            TextBlocker.SetActive(false);
        }

        /// <summary>
        /// Blocks the UI, resets the progress bar and starts the restore as a coroutine, so the bar
        /// can be redrawn between batches instead of the frame freezing until the end.
        /// </summary>
        public void JsonToDB(string path)
        {
            PanelBlocker.SetActive(true);
            TextBlocker.SetActive(true);
            LoadingBar.GetComponent<Image>().fillAmount = 0;
            // Logs the time at the start; together with the matching log at the end of CrtnRestore
            // it shows how long the restore took.
            Debug.Log(DateTime.Now);
            StartCoroutine(CrtnRestore(path));
            GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("RipristinoDatabase");
            
        }

        /// <summary>
        /// Parses the backup, checks its first key, empties the tables, and rebuilds INSERT
        /// statements row by row. It yields a frame every 500 rows and runs a batch every 5000
        /// rows, then reloads the global caches and UI from the restored data.
        /// </summary>
        private IEnumerator CrtnRestore(string path)
        {
            StringBuilder sqlInsert = new System.Text.StringBuilder();

            // obj is declared outside the try because C# does not allow yield return inside a try
            // that has a catch. Only the parse is guarded, and the yields come after it.
            JObject obj;
            try
            {
                string[] lines = System.IO.File.ReadAllLines(path);
                // Lines are joined with no separator. This keeps the JSON valid because newlines
                // inside values were written escaped by JsonConvert.ToString.
                var str = string.Join("", lines);
                obj = JObject.Parse(str);
            }
            catch (Exception)
            {//file illeggibile o non JSON: si sbloccano i pannelli
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("BackupCorrotto");
                PanelBlocker.SetActive(false);
                TextBlocker.SetActive(false);
                // On an unreadable file the coroutine stops before anything is deleted.
                yield break;
            }

            // Waits a second before the deletes so the blocker and status text are drawn first.
            yield return new WaitForSeconds(1);
            // obj.First is the first property, and its text starts with "ConfigEvbetroUCI": [ , so
            // the name sits at index 1, right after the opening quote. A file whose first key is
            // anything else is rejected with no tables changed.
            if (obj.First.ToString().IndexOf("ConfigEvbetroUCI") == 1)
            {
                Globals.Db.Open();
                // Statements are separated by $$$, the same separator used for the insert batches.
                // The config row with id 1 is kept, and so are Localita, Siti and Subacquei rows
                // with ID of 0 or less; every other listed table is emptied.
                Globals.Db.ExecuteNonQuery("DELETE FROM ConfigEvbetroUCI WHERE id <> 1$$$" +
                    "DELETE FROM Device$$$" +
                    "DELETE FROM FreeDive$$$" +
                    "DELETE FROM FreeProfilePoint$$$" +
                    "DELETE FROM GaugeDive$$$" +
                    "DELETE FROM GaugeProfilePoint$$$" +
                    "DELETE FROM ScubaDive$$$" +
                    "DELETE FROM ScubaProfilePoint$$$" +
                    "DELETE FROM Localita WHERE ID > 0$$$" +
                    "DELETE FROM Siti WHERE ID > 0$$$" +
                    "DELETE FROM Subacquei WHERE ID > 0$$$");
                Globals.Db.Close();

                // 500 is both the number of rows between frame yields and the unit for each step
                // of the progress bar.
                int costanteResetSpinner = 500;
                int counterRighe = 0;
                int counterSpinner = 0;
                float totalRighe = 0;
                float proporzione = 0;

                // Each top-level property holds one array, so x.Count() is the number of rows in
                // that table, and the sum is the row count of the whole file.
                foreach (var props in obj.Children())
                {
                    foreach (JToken x in props)
                    {
                        totalRighe += x.Count();

                    }
                }

                // This reduces to 500 / totalRighe. For 10000 rows each step is 0.05; the bar
                // starts at one step and gains one every 500 rows, and Image clamps fillAmount at
                // 1.
                proporzione = (float)costanteResetSpinner * 100 / totalRighe / 100;
                LoadingBar.GetComponent<Image>().fillAmount = proporzione;

                foreach (var props in obj.Children())
                {
                    // props is a JProperty whose Name is the table name. Iterating it yields its
                    // single array value, whose items are the row objects.
                    var prop = props as JProperty;
                    foreach (JToken x in props)
                    {
                        foreach (JToken columnsValue in x)
                        {
                            // The table name is quoted, with any inner quote doubled. No column
                            // list is given, so values go in by position and each object's
                            // property order has to follow the table's column order.
                            sqlInsert.Append("INSERT INTO \"" + prop.Name.Replace("\"", "\"\"") + "\" values(");

                            for (int i = 0; i < columnsValue.Count(); i++)
                            {
                                if (i != 0)
                                {
                                    sqlInsert.Append(",");
                                }
                                // Each value is wrapped in double quotes with inner quotes
                                // doubled. A Localita object
                                // {"ID":"5","ID_Nazione":"1","nome_localita":"Porto"} becomes
                                // INSERT INTO "Localita" values("5","1","Porto")$$$.
                                sqlInsert.Append("\"" + columnsValue.Values().ElementAt(i).ToString().Replace("\"", "\"\"") + "\"");
                            }

                            sqlInsert.AppendLine(")$$$");

                            //spinner loading operation
                            counterRighe++;
                            counterSpinner++;
                            // After each 500 rows the coroutine gives up one frame and advances
                            // the bar by one step.
                            if (counterSpinner == costanteResetSpinner)
                            {
                                yield return null;
                                counterSpinner = 0;
                                LoadingBar.GetComponent<Image>().fillAmount = LoadingBar.GetComponent<Image>().fillAmount + proporzione;
                            }

                            // After each 5000 rows the pending statements are executed and the
                            // builder is emptied, so the text held in memory stays bounded on
                            // large backups.
                            if (counterRighe == 5000)
                            {
                                yield return null;
                                try
                                {
                                    Globals.Db.Open();
                                    Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                                    Globals.Db.Close();
                                    counterRighe = 0;
                                    sqlInsert.Length = 0;
                                    GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("RipristinoDatabase");
                                }
                                catch (Exception e)
                                {
                                    Globals.Db.Close();
                                }
                            }
                        }
                    }
                }
                
                //Finitp il ciclo del json, provo a salvare il blocco rimanente
                try
                {
                   // Runs the rows left after the last full batch of 5000. The check for "INSERT"
                   // skips an empty or insert-free builder, and the success message is shown only
                   // from this branch.
                   if ((sqlInsert.ToString().Length > 0) && (sqlInsert.ToString().IndexOf("INSERT") != -1))
                    {
                        Globals.Db.Open();
                        Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                        Globals.Db.Close();
                        GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("RipristinoEffettuato");
                    }
                }
                catch(Exception e)
                {
                    Globals.Db.Close();
                    GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("BackupCorrotto");
                }
                

                
            }
            else
            {
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("BackupCorrotto");
            }


            //DOPO AVER INSERITO IL DATABASE RIPRISTINATO, RILEGGO I DATI DI CONFIGURAZNE DAL DB
            //FREEFIVE
            Globals.ConnectedDevice = Evbetro.Data.Device.GetFirst(Globals.Db);
            if (Globals.ConnectedDevice != null)
            {
                Evbetro.Data.FreeDive.fillFreeDive();
                Evbetro.Data.GaugeDive.fillGaugeDive();
                Evbetro.Data.ScubaDive.fillScubaDive();
            }

            //SUBACQUEO
            Evbetro.Data.Subacqueo.fillSubacquei();

            //SITE
            Evbetro.Data.Sito.fillSiti();

            //PREFERENCES
            Globals.ApplicationPreference = new ConfigEvbetroUCI(Globals.Db);
            // Language ids 1 to 6 map to a localization language. Any other id leaves the current
            // language unchanged.
            switch (Globals.ApplicationPreference.mnID_Lingua)
            {
                case 1:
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
            }

            // Tells the scroller to rebuild from the reloaded globals before the blockers are
            // lifted.
            GameObject.Find("ScrollerController").SendMessage("Reload");

            PanelBlocker.SetActive(false);
            TextBlocker.SetActive(false);
            // Logs the end time, which pairs with the log in JsonToDB to give the restore's
            // duration.
            Debug.Log(DateTime.Now);
            yield return null;
        }
    }
}
