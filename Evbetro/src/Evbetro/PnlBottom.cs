/*
 * Drives the bottom editing area for one logbook dive. It opens pick lists for divers and dive
 * sites, writes the chosen names and IDs into on-screen text fields and recentres the map on the
 * chosen site. On SaveData it collects the values of whichever sub-panels are visible into a free,
 * gauge or scuba dive record. The selected dive, dive type, site and diver pass between these
 * steps as numbers held in hidden Text objects found by name. The start date and time reach
 * SaveData through two private fields set by the calendar callbacks.
 */
using Evbetro;
using Evbetro.Data;
using Dalsavex.Data;
using Newtonsoft.Json;
using Paroxe.SuperCalendar;
using SLS.Widgets.Table;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Evbetro
{
public class PnlBottom : MonoBehaviour
{
    /// <summary>
    /// The same table component is found, reset and rebuilt each time its list is opened.
    /// </summary>
    private Table tableSub;
    private Table tableSiti;
    /// <summary>
    /// Passed to both tables at initialization; nothing in this class adds sprites to it.
    /// </summary>
    private Dictionary<string, Sprite> spriteDict = new Dictionary<string, Sprite>();

    public GUIManager GuiManager;

    public GameObject BtnSelezionaSub;
    public GameObject BtnSelezionaSito;
    public GameObject PnlSelezionaSub;
    public GameObject PnlSelezionaSito;
    public GameObject PnlGenerale;
    public GameObject PnlPuntoImmersione;
    public GameObject PnlNote;
    public GameObject PnlImpostazioni;

    public GameObject If_NomeSub;

    /// <summary>
    /// Date part and time part of the dive start, each filled by its own calendar callback.
    /// SaveData takes day, month and year from the first, and hour, minute and second from the
    /// second.
    /// </summary>
    private DateTime _dataInizio;
    private DateTime _oraInizio;

    /// <summary>
    /// Set from SelectedDiveType at the start of SaveData and used to choose which dive record type
    /// is written.
    /// </summary>
    private int _diveType = 0;

    // Start is called before the first frame update
    private void Start()
    {
    }

    public void OpenListaSub()
    {
        PnlSelezionaSub.SetActive(true);
        // The table is built from a JSON copy of the cached diver table, so its row order matches
        // Globals.DtSubacquei.
        SetupTableSub(JsonConvert.SerializeObject(Globals.DtSubacquei));
    }

    public void OpenListaSiti()
    {
        PnlSelezionaSito.SetActive(true);
        SetupTableSiti(JsonConvert.SerializeObject(Globals.DtSiti));
    }

    private void SetupTableSub(string dt)
    {
        var Result = JsonConvert.DeserializeObject<DataTable>(dt);

        tableSub = GameObject.Find("GrigliaSub").GetComponent<Table>();

        // The table is reset before its single column is added, because the same table is rebuilt
        // on every opening.
        tableSub.reset();

        tableSub.addTextColumn("Nome Subacqueo").horAlignment = Column.HorAlignment.LEFT;

        tableSub.initialize(onSubSelectedWithCol, spriteDict);

        if (Result.Rows.Count > 0)
        {
            for (int i = 0; i < Result.Rows.Count; i++)
            {
                // Each row's uid is its row index as text, so the third row gets "2". The
                // selection handler parses this back to index Globals.DtSubacquei.
                Datum d = Datum.Body(i.ToString());

                // Only the "nome" column is shown in the list, although the selection handler
                // writes first and last name together.
                d.elements.Add(Result.Rows[i]["nome"].ToString());


                tableSub.data.Add(d, true);
            }
        }

        tableSub.startRenderEngine();
    }

    private void SetupTableSiti(string dt)
    {
        var Result = JsonConvert.DeserializeObject<DataTable>(dt);

        tableSiti = GameObject.Find("GrigliaSiti").GetComponent<Table>();

        tableSiti.reset();

        tableSiti.addTextColumn("-----").horAlignment = Column.HorAlignment.LEFT;

        tableSiti.initialize(onSitoSelectedWithCol, spriteDict);

        if (Result.Rows.Count > 0)
        {
            for (int i = 0; i < Result.Rows.Count; i++)
            {
                // Same index-as-uid scheme as the diver list, later used as an index into
                // Globals.DtSiti.
                Datum d = Datum.Body(i.ToString());

                d.elements.Add(Result.Rows[i]["nome_sito"].ToString());

                tableSiti.data.Add(d, true);
            }
        }

        tableSiti.startRenderEngine();
    }

    private void onSubSelectedWithCol(Datum datum, Column column)
    {
        // Clicks that report no column are ignored.
        if (column is null == false)
        {
            int index = column.idx;

            // The uid is the row index set in SetupTableSub, so it selects the same row in the
            // cached table.
            DataRow drSub = Globals.DtSubacquei[int.Parse(datum.uid)];

            Subacqueo sub = new Subacqueo(int.Parse(drSub["ID"].ToString()), Globals.Db);



            // The panel shows "nome cognome", while the diver's ID goes to the hidden
            // SelectedSubacqueo text that SaveData reads.
            GameObject.Find("pnlGenerale/txtSubacqueo").GetComponent<Text>().text = drSub["nome"].ToString() + " " + drSub["cognome"].ToString();
            GameObject.Find("SelectedSubacqueo").GetComponent<Text>().text = drSub["ID"].ToString();
            PnlSelezionaSub.SetActive(false);
        }
    }

    private void onSitoSelectedWithCol(Datum datum, Column column)
    {
        if (column is null == false)
        {
            int index = column.idx;

            DataRow drSito = Globals.DtSiti[System.Convert.ToInt32(datum.uid)];

            // The site record is loaded from the database to get the coordinates and the name used
            // for the map marker.
            Sito site = new Sito(int.Parse(drSito["ID"].ToString()), Globals.Db);

            //Aggiornare i campi del pannello principale con i dati del sito
            GameObject.Find("pnlPuntoImmersione/txtPuntoImmersione").GetComponent<Text>().text = drSito["nome_sito"].ToString();
            // SaveData later reads this ID as the dive's site.
            GameObject.Find("SelectedPuntoImmersione").GetComponent<Text>().text = drSito["ID"].ToString();
            PnlSelezionaSito.SetActive(false);

            //Aggiornare la mappa
            OnlineMaps map = GameObject.Find("Map").GetComponent<OnlineMaps>();
            // Coordinates are stored with comma decimals, so they are switched to points and
            // parsed with the invariant culture: "45,5" becomes "45.5" and then 45.5.
            if (site.mslatitudine != "" && site.mslongitudine != "")
            {
                bool longitudineValida = float.TryParse(site.mslongitudine.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out float longitudine);
                bool latitudineValida = float.TryParse(site.mslatitudine.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out float latitudine);
                if (longitudineValida && latitudineValida)
                {
                    map.RemoveAllMarkers();
                    // Zoom is changed only for a valid site; the fallback branches keep the
                    // current zoom.
                    map.zoom = 7;
                    // Map positions take longitude as x and latitude as y.
                    map.position = new Vector2(longitudine, latitudine);
                    map.AddMarker(new Vector2(longitudine, latitudine), site.msnome_sito);
                }
                else
                {
                    // If either coordinate fails to parse, or either is empty, the map is cleared
                    // and a single placeholder marker is placed at 0,0.
                    map.RemoveAllMarkers();
                    map.position = new Vector2(0, 0);
                    map.AddMarker(new Vector2(0, 0), "Sito non impostato");
                }
            }
            else
            {
                map.RemoveAllMarkers();
                map.position = new Vector2(0, 0);
                map.AddMarker(new Vector2(0, 0), "Sito non impostato");
            }
        }
    }

    public void SaveData()
    {
        // SaveData reads its IDs from hidden texts; non-numeric text in any of them makes
        // Convert.ToInt32 throw before anything is saved.
        _diveType = System.Convert.ToInt32(GameObject.Find("SelectedDiveType").GetComponent<Text>().text);

        string dataOraInizio = "";
        int nCorrente = 0;
        int nVisibilita = 0;
        int nMeteo = 0;
        string tempAria = "";
        // IDDive loads the existing record of the chosen type, and the steps below overwrite its
        // fields.
        int IDDive = System.Convert.ToInt32(GameObject.Find("SelectedDiveID").GetComponent<Text>().text);
        string note = "";
        int IDPuntoImmersione = System.Convert.ToInt32(GameObject.Find("SelectedPuntoImmersione").GetComponent<Text>().text);
        int IDSubacqueo = System.Convert.ToInt32(GameObject.Find("SelectedSubacqueo").GetComponent<Text>().text);

        // Values are read only from sub-panels that are visible in the hierarchy. Fields belonging
        // to hidden panels keep the values already in the loaded record.
        if (PnlPuntoImmersione.activeInHierarchy)
        {
            nCorrente = System.Convert.ToInt32(GameObject.Find("pnlPuntoImmersione/DropdownCorrente").GetComponent<Dropdown>().value);
            nVisibilita = System.Convert.ToInt32(GameObject.Find("pnlPuntoImmersione/DropdownVisibilita").GetComponent<Dropdown>().value);
            nMeteo = System.Convert.ToInt32(GameObject.Find("pnlPuntoImmersione/DropdownMeteo").GetComponent<Dropdown>().value);
            tempAria = GameObject.Find("pnlPuntoImmersione/InputFieldTempAria").GetComponent<InputField>().text;
        }

        if (PnlGenerale.activeInHierarchy)
        {
            // Builds "dd/MM/yyyy HH:mm:ss" by hand, so day 5, month 3, hour 9, minute 7 and second
            // 0 give "05/03/<year> 09:07:00". The year is not padded. If no calendar callback has
            // fired, both fields hold the default DateTime and the result is "01/01/1 00:00:00".
            dataOraInizio = _dataInizio.Day.ToString("00") + "/" + _dataInizio.Month.ToString("00") + "/" + _dataInizio.Year + " " + _oraInizio.Hour.ToString("00") + ":" + _oraInizio.Minute.ToString("00") + ":" + _oraInizio.Second.ToString("00");
        }

        if (PnlNote.activeInHierarchy)
        {
            note = GameObject.Find("pnlNote/InputNote").GetComponent<InputField>().text;
        }

        try
        {
            // Free and Gauge types get their own record classes; any other type value is saved as
            // a scuba dive.
            switch (_diveType)
            {
                case (int)DiveMemoryType.Free:

                    FreeDive dv = new FreeDive(IDDive, Globals.Db);

                    if (PnlPuntoImmersione.activeInHierarchy)
                    {
                        dv.mnCurrent = nCorrente;
                        dv.mnVisibility = nVisibilita;
                        dv.mnWeather = nMeteo;

                        // An empty temperature field stores 999. Text that fails to parse with the
                        // current culture leaves the record's temperature unchanged.
                        if (tempAria != "")
                        {
                            float t = 0;
                            if (float.TryParse(tempAria, out t))
                            {
                                // With the imperial unit preference, the typed value is treated as
                                // Fahrenheit and passed through FahrenheitToCelsius before
                                // storing; otherwise it is stored as typed.
                                if (Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                    dv.mnAirTemperature = Converter.TemperatureConverter.FahrenheitToCelsius(t);
                                else
                                    dv.mnAirTemperature = t;
                            }
                        } else
                        {
                            dv.mnAirTemperature = 999;
                        }
                        
                        dv.mnID_Sito = IDPuntoImmersione;
                    }

                    if (PnlGenerale.activeInHierarchy)
                    {
                        // The diver name stored on the dive comes from the If_NomeSub text field.
                        dv.msNomeSub = If_NomeSub.GetComponent<InputField>().text.ToString();
                        dv.msDiveStart = dataOraInizio.ToString();
                    }

                    if (PnlNote.activeInHierarchy)
                    {
                        dv.msNote = note.ToString();
                    }

                    dv.Save();
                    break;

                // Same field handling as the free-dive case, applied to a gauge record.
                case (int)DiveMemoryType.Gauge:

                    GaugeDive dvg = new GaugeDive(IDDive, Globals.Db);

                    if (PnlPuntoImmersione.activeInHierarchy)
                    {
                        dvg.mnCurrent = nCorrente;
                        dvg.mnVisibility = nVisibilita;
                        dvg.mnWeather = nMeteo;
                        if (tempAria != "")
                        {
                            float t = 0;
                            if (float.TryParse(tempAria, out t))
                            {
                                if (Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                    dvg.mnAirTemperature = Converter.TemperatureConverter.FahrenheitToCelsius(t);
                                else
                                    dvg.mnAirTemperature = t;
                            }
                        }
                        else
                        {
                            dvg.mnAirTemperature = 999;
                        }
                        dvg.mnID_Sito = IDPuntoImmersione;
                    }

                    if (PnlGenerale.activeInHierarchy)
                    {
                        dvg.msNomeSub = If_NomeSub.GetComponent<InputField>().text.ToString();
                        dvg.msDiveStart = dataOraInizio.ToString();
                    }

                    if (PnlNote.activeInHierarchy)
                    {
                        dvg.msNote = note.ToString();
                    }

                    dvg.Save();
                    break;

                default:

                    // Same field handling again, applied to a scuba record.
                    ScubaDive sdv = new ScubaDive(IDDive, Globals.Db);

                    if (PnlPuntoImmersione.activeInHierarchy)
                    {
                        sdv.mnCurrent = nCorrente;
                        sdv.mnVisibility = nVisibilita;
                        sdv.mnWeather = nMeteo;
                        if (tempAria != "")
                        {
                            float t = 0;
                            if (float.TryParse(tempAria, out t))
                            {
                                if (Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                    sdv.mnAirTemperature = Converter.TemperatureConverter.FahrenheitToCelsius(t);
                                else
                                    sdv.mnAirTemperature = t;
                            }
                        }
                        else
                        {
                            sdv.mnAirTemperature = 999;
                        }
                        sdv.mnID_Sito = IDPuntoImmersione;
                    }

                    if (PnlGenerale.activeInHierarchy)
                    {
                        sdv.msNomeSub = If_NomeSub.GetComponent<InputField>().text.ToString();
                        sdv.msDiveStart = dataOraInizio.ToString();
                    }

                    if (PnlNote.activeInHierarchy)
                    {
                        sdv.msNote = note.ToString();
                    }

                    sdv.Save();
                    break;
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and rethrown, so the caches are not refilled and the confirmation
            // panel stays hidden.
            Debug.Log("ERRORE: " + ex.Message);
             throw;
        }


        // After a successful save all three dive caches are rebuilt and the scroller is reloaded.
        Data.FreeDive.fillFreeDive();
        Data.GaugeDive.fillGaugeDive();
        Data.ScubaDive.fillScubaDive();

        GameObject.Find("ScrollerController").SendMessage("Reload");

        GuiManager.PanelConferma.SetActive(true);
    }

    public void OnCalendarDataInizioChanged()
    {
        // Takes the current calendar's DateTime, of which SaveData uses only the date part.
        _dataInizio = Paroxe.SuperCalendar.Calendar.Current.DateTime;
    }

    public void OnCalendarOraInizioChanged()
    {
        // SaveData uses only the hour, minute and second of this value.
        _oraInizio = Paroxe.SuperCalendar.Calendar.Current.DateTime;
    }

}
}
