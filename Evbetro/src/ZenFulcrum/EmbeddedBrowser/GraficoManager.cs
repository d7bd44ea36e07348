/*
 * Loads one logged dive's profile from the database, turns it into a point array for the embedded
 * browser charts and fills the Unity panels with the dive's header values. The caller sets the
 * dive with changeSelectedDive, then calls FillDtable, which queries the profile rows and summary
 * rows, and then StartFillData, which builds the chart string and sends it. StartFillData also
 * splits a free-dive profile into separate dives at surface returns, and it runs the decompression
 * algorithm for scuba dives through renderGraficoSecondario. It then registers two browser
 * callbacks: fillDetails refreshes the side labels and the tissue chart for a hovered point, and
 * getZoomedDive narrows the row range and calls StartFillData again. scorriTuffo and resetZoom
 * change the selection or zoom state, and each of them also rebuilds through StartFillData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Evbetro;
using Evbetro.Algo;
using Evbetro.Converter;
using Evbetro.Data;
using Evbetro.ViewModel;
using I2.Loc;
using Dalsavex.Data;
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;
using static Evbetro.Globals;

namespace ZenFulcrum.EmbeddedBrowser
{
    /// <summary>
    /// Unity requires a Browser on this GameObject, but the three browsers this class calls are
    /// looked up by GameObject name in Start, not taken from this component.
    /// </summary>
    [RequireComponent(typeof(Browser))]
    public class GraficoManager : MonoBehaviour
    {
        /// <summary>
        /// Shows the selected dive and the dive count as "selected/total".
        /// </summary>
        public GameObject NumeroTuffo;
        public GameObject pnlGenerale;
        public GameObject DataInizio;
        public GameObject OraInizio;
        public GameObject Durata;
        public GameObject ProfonditaMax;
        public GameObject TemperaturaMin;
        public GameObject NomeSub;
        public GameObject pnlPuntoImmersione;
        public GameObject NomePuntoImmersione;
        public GameObject TemperaturaAria;
        /// <summary>
        /// Receives only the temperature unit suffix, which is set in Start and again in
        /// FillDtable.
        /// </summary>
        public Text UMTemperaturaAria;
        public GameObject SelectMeteo;
        public GameObject SelectVisibilita;
        public GameObject SelectCorrente;
        /// <summary>
        /// These six panels are switched on or off by dive type near the end of StartFillData.
        /// </summary>
        public GameObject _PanelTempoNDL;
        public GameObject _PanelPercentO2;
        public GameObject _PanelProssimaSosta;
        public GameObject _PanelProssimaSostaProfonda;
        public GameObject _PanelDettaglioTuffo;
        public GameObject _PanelTessuti;
        public GameObject _lblProfondita;
        public GameObject _lblTemperatura;
        public GameObject _lblTempoImmersione;
        public GameObject _titTempoNDL;
        public GameObject _lblTempoNDL;
        public GameObject _lblPercentO2;
        public GameObject _lblProssimaSosta;
        public GameObject _lblProssimaSostaProfonda;
        public GameObject _lblVelocitaDiscesa;
        public GameObject _lblVelocitaRisalita;
        public GameObject _lblProfonditaMax;
        public GameObject _lblDurataTuffo;
        /// <summary>
        /// StartFillData hides these error indicators, and renderGraficoSecondario shows them again
        /// from the stored dive flags or when the algorithm throws.
        /// </summary>
        public GameObject ErrorePenalizzazione;
        public GameObject pnlErroreAlgoritmo;
        public GameObject pnlErroreImmersione;
        public GameObject ErrInizioImmersione;
        public GameObject ErrDuranteImmersione;
        public GameObject pnlImpostazioni;
        /// <summary>
        /// Each gas label is reset to "Off" and rewritten only for dive types 0 and 1 when the
        /// stored oxygen percentage is neither null nor "0".
        /// </summary>
        public GameObject Gas_1;
        public GameObject Gas_2;
        public GameObject Gas_3;
        public GameObject SafetyFactor;
        public GameObject Altitudine;
        public GameObject pnlNote;
        public GameObject TestoNote;
        public GameObject Loader;
        /// <summary>
        /// Visible only while _zoomLevel is above 1; FillDtable and resetZoom hide it again.
        /// </summary>
        public GameObject BtnReset;
        /// <summary>
        /// Main chart: it receives impostaDati and hosts the fillDetails and getZoomedDive
        /// callbacks.
        /// </summary>
        private Browser _panelBrowser;
        /// <summary>
        /// Second chart: it receives only the tissue string built by getTissueValues.
        /// </summary>
        private Browser _panelBrowser2;
        /// <summary>
        /// Receives the same impostaDati call and arguments as the main chart.
        /// </summary>
        private Browser _panelBrowserLight;
        /// <summary>
        /// Number of dives found by the surface split. It is updated only on unzoomed passes and is
        /// the upper bound that scorriTuffo checks.
        /// </summary>
        private int _diveCount = 0;
        /// <summary>
        /// One-based index into _elencoTuffi. The split starts counting at 1, so slot 0 is
        /// allocated but never filled by it.
        /// </summary>
        private int _selectedtDive = 1;
        private string _umDistanza;
        private string _umTemperatura;
        /// <summary>
        /// Last tissue chart string; an empty string means nothing is sent to the second browser.
        /// </summary>
        private string _grafico2 = "";
        /// <summary>
        /// All profile rows of the current dive, ordered by Sequence then ID; every row lookup in
        /// this class reads this table.
        /// </summary>
        private DataTable _dtDetails;
        /// <summary>
        /// Filled by getZoomedDive with the rows between two IDs. Only its row count is read; the
        /// point values still come from _dtDetails, starting at _startIndexComplete.
        /// </summary>
        private DataTable _dtDetailsZoomed;
        private DataRow _drHeader;
        private DataRow _drPMax;
        private DataRow _drTMin;
        private DataRow _drTMax;
        private DataRow _drSub;
        private DataRow _drSito;
        /// <summary>
        /// Number of chart points planned for the current pass; the build loop runs from 0 up to
        /// and including this value.
        /// </summary>
        private int _numero_record;
        /// <summary>
        /// Row cap for one chart. Above it, _stepPunti becomes larger than 1 and rows are skipped.
        /// </summary>
        private int _recordMassimiDaVisualizzare = 1000000;
        /// <summary>
        /// Rows advanced per chart point. For example, 1,500,000 rows against the 1,000,000 cap
        /// gives a step of 1.5.
        /// </summary>
        private float _stepPunti = 1;
        /// <summary>
        /// Set to 1 when the view is not zoomed; each getZoomedDive call adds one, and resetZoom
        /// and FillDtable set it back to 1.
        /// </summary>
        private int _zoomLevel = 1;
        /// <summary>
        /// Running dive counter during the free-dive split; it indexes the Tuffo entry currently
        /// being filled.
        /// </summary>
        private int _nTuffi = 1;
        /// <summary>
        /// Capacity of _elencoTuffi. A split that reaches index 2000 throws inside the build loop,
        /// and the exception is logged and rethrown.
        /// </summary>
        private int _maxTuffi = 2000;
        /// <summary>
        /// Types 0 and 1 read the scuba tables and type 2 reads the free-dive tables; any other
        /// value falls to the gauge tables.
        /// </summary>
        private int _diveType;
        /// <summary>
        /// 0 means no dive is selected, and both FillDtable and StartFillData return at once.
        /// </summary>
        private int _idDive;
        /// <summary>
        /// Algorithm output for types 0 and 1. Element 0 is the state before any row is applied, so
        /// element k+1 follows row k; other types get an empty list.
        /// </summary>
        private IEnumerable<ScubaSimulatedProfilePointViewModel> _profilePoints;
        /// <summary>
        /// Array copy of _profilePoints so that getTissueValues can index it directly.
        /// </summary>
        private ScubaSimulatedProfilePointViewModel[] _profilePointsArray;
        /// <summary>
        /// Points actually appended in the last pass. This can exceed _numero_record + 1 because
        /// the surface check in the advance loop can repeat an index.
        /// </summary>
        private int _recordDaVisualizzare;
        /// <summary>
        /// _startIndex and _endIndex are measured in chart points, while the *Complete pair below
        /// are row indices into _dtDetails.
        /// </summary>
        private int _endIndex;
        private int _startIndex;
        private int _startIndexComplete;
        private int _endIndexComplete;
        /// <summary>
        /// Oxygen percentages and PPO2 limits split on ';' in renderGraficoSecondario.
        /// StartFillData reads slots 0 to 2 of both arrays for dive types 0 and 1.
        /// </summary>
        private string[] _MixPercOssigeno;
        private string[] _MixPPO2Max;
        /// <summary>
        /// Start and end row of each dive found by the split, indexed from 1 by _nTuffi and
        /// _selectedtDive.
        /// </summary>
        private Tuffo[] _elencoTuffi;

        public const string MaxTissuePressurePropertyName = "MaxTissuePressure";

        /// <summary>
        /// Highest tissue pressure over all profile points, divided by 1000. getTissueValues sends
        /// it as the scale of the tissue chart.
        /// </summary>
        private double _maxTissuePressure;

        public double MaxTissuePressure
        {
            set
            {
                // The setter stores only a value that differs from the current one; an equal value
                // returns at once.
                if (_maxTissuePressure == value)
                {
                    return;
                }

                _maxTissuePressure = value;
            }

            get
            {
                return _maxTissuePressure;
            }
        }
        // Use this for initialization
        void Start()
        {
            // Picks the unit suffixes from the stored preference, then finds the three browsers by
            // GameObject name. If a name is missing, Find returns null and the GetComponent call
            // throws.
            _umDistanza = " m";
            _umTemperatura = " °C";
            if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                _umDistanza = " ft";
                _umTemperatura = " °F";
            }

            UMTemperaturaAria.text = _umTemperatura;

            // No dive is selected until changeSelectedDive runs, so the early returns in
            // FillDtable and StartFillData apply.
            _diveType = 0;
            _idDive = 0;
            _panelBrowser = GameObject.Find("BrowserGUI").GetComponent<Browser>();
            _panelBrowser2 = GameObject.Find("BrowserGUI2").GetComponent<Browser>();
            _panelBrowserLight = GameObject.Find("BrowserGUI_Light").GetComponent<Browser>();
        }

        /// <summary>
        /// Runs the queries for the selected dive and stores the results in fields for
        /// StartFillData. It also resets zoom, selection and the dive list, so it must run before
        /// the first StartFillData for each new dive.
        /// </summary>
        public void FillDtable()
        {
            // The unit suffixes are read again here so that a preference change made after Start
            // is picked up.
            _umDistanza = " m";
            _umTemperatura = " °C";
            if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                _umDistanza = " ft";
                _umTemperatura = " °F";
            }

            UMTemperaturaAria.text = _umTemperatura;

            if (_idDive == 0)
            {
                return;
            }

            // A fresh load is unzoomed, so the reset button is hidden and every index below
            // returns to its unzoomed value.
            BtnReset.SetActive(false);

            _startIndex = 0;
            _endIndex = 0;
            _startIndexComplete = 0;
            _endIndexComplete = 0;
            _zoomLevel = 1;

            _selectedtDive = 1;

            // 2000 new Tuffo objects replace the earlier list, so split results from the previous
            // dive do not carry over.
            _elencoTuffi = new Tuffo[_maxTuffi];
            _diveCount = 0;

            for (int i = 0; i < _maxTuffi; i++)
            {
                _elencoTuffi[i] = new Tuffo(i);
            }
            // The connection stays open for every query of the chosen case and is closed after the
            // switch.
            Globals.Db.Open();

            switch (_diveType)
            {
                // Type 0 and type 1 run the same queries on the scuba tables; the gas count is
                // handled later in renderGraficoSecondario from the dive record.
                case 0:
                    // Recupera i valori delle Profondità e temperature
                    _dtDetails = Globals.Db.GetDataTable(
                        "SELECT ScubaProfilePoint.ID, ScubaProfilePoint.Sequence, ScubaProfilePoint.Depth, " +
                        "ScubaProfilePoint.Temperature, ScubaProfilePoint.TimeTicks," +
                        "ElapsedSeconds, ScubaProfilePoint.GasInUse " +
                        "FROM ScubaProfilePoint WHERE ID_ScubaDive = " + _idDive + " ORDER BY Sequence, ID");

                    // Depth ordered descending with LIMIT 1 gives the row of greatest depth, which
                    // StartFillData reads as PMax.
                    _drPMax = Globals.Db.GetDataRow(
                        "SELECT ScubaProfilePoint.Depth AS PMax " +
                        "FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + _idDive +
                        " ORDER BY Depth DESC LIMIT 1");

                    // Ascending temperature with LIMIT 1 gives the lowest temperature, TMin; the
                    // next query gives the highest, TMax.
                    _drTMin = Globals.Db.GetDataRow(
                        "SELECT ScubaProfilePoint.Temperature AS TMin " +
                        "FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + _idDive + " ORDER BY Temperature LIMIT 1");

                    _drTMax = Globals.Db.GetDataRow(
                        "SELECT ScubaProfilePoint.Temperature AS TMax " +
                        "FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + _idDive + " ORDER BY Temperature DESC LIMIT 1");

                    // The site name comes from Siti, joined to the dive record through its
                    // ID_Sito.
                    _drSito = Globals.Db.GetDataRow(
                        "SELECT nome_sito " +
                        "FROM Siti LEFT JOIN ScubaDive ON Siti.ID = ScubaDive.ID_Sito WHERE " +
                        " ScubaDive.ID = " + _idDive + "  LIMIT 1");

                    //e l'header
                    _drHeader = Globals.Db.GetDataRow(
                        "SELECT ScubaDive.ProgressiveNumber," +
                        " ScubaDive.DiveStart, ScubaDive.TotalElapsedSeconds, ScubaDive.Weather," +
                        " ScubaDive.AirTemperature, ScubaDive.Current, ScubaDive.Visibility" +
                        ",ScubaDive.CNSStart,ScubaDive.Rgbm_Enne" +
                        ",ScubaDive.LvlAltitudine,ScubaDive.LvlSafetyFactor" +
                        ",ScubaDive.DeepStopEnabled,ScubaDive.MixPercOssigenoSerialize" +
                        ",ScubaDive.MixPPO2MaxSerialize,ScubaDive.SurfaceTimeTicks" +
                        ",ScubaDive.PMaxPrecedente,ScubaDive.PTissueStartSerialize" +
                        ", ScubaDive.Note, ScubaDive.NomeSub" +
                        " FROM ScubaDive WHERE ID = " + _idDive);

                    break;

                case 1:
                    // Recupera i valori delle Profondità e temperature
                    _dtDetails = Globals.Db.GetDataTable(
                            "SELECT ScubaProfilePoint.ID, ScubaProfilePoint.Sequence, ScubaProfilePoint.Depth, " +
                            "ScubaProfilePoint.Temperature, ScubaProfilePoint.TimeTicks," +
                            "ElapsedSeconds, ScubaProfilePoint.GasInUse " +
                            "FROM ScubaProfilePoint WHERE ID_ScubaDive = " + _idDive + " ORDER BY Sequence, ID");

                    _drPMax = Globals.Db.GetDataRow(
                        "SELECT ScubaProfilePoint.Depth AS PMax " +
                        "FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + _idDive +
                        " ORDER BY Depth DESC LIMIT 1");

                    _drTMin = Globals.Db.GetDataRow(
                        "SELECT ScubaProfilePoint.Temperature AS TMin " +
                        "FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + _idDive + " ORDER BY Temperature LIMIT 1");

                    _drTMax = Globals.Db.GetDataRow(
                        "SELECT ScubaProfilePoint.Temperature AS TMax " +
                        "FROM ScubaProfilePoint  WHERE ID_ScubaDive = " + _idDive + " ORDER BY Temperature DESC LIMIT 1");

                    _drSito = Globals.Db.GetDataRow(
                        "SELECT nome_sito " +
                        "FROM Siti LEFT JOIN ScubaDive ON Siti.ID = ScubaDive.ID_Sito WHERE " +
                        " ScubaDive.ID = " + _idDive + "  LIMIT 1");

                    //e l'header
                    _drHeader = Globals.Db.GetDataRow(
                        "SELECT ScubaDive.ProgressiveNumber, " +
                        " ScubaDive.DiveStart, ScubaDive.TotalElapsedSeconds, ScubaDive.Weather," +
                        " ScubaDive.AirTemperature, ScubaDive.Current, ScubaDive.Visibility" + 
                        ",ScubaDive.CNSStart,ScubaDive.Rgbm_Enne" +
                        ",ScubaDive.LvlAltitudine,ScubaDive.LvlSafetyFactor" +
                        ",ScubaDive.DeepStopEnabled,ScubaDive.MixPercOssigenoSerialize" +
                        ",ScubaDive.MixPPO2MaxSerialize,ScubaDive.SurfaceTimeTicks" +
                        ",ScubaDive.PMaxPrecedente,ScubaDive.PTissueStartSerialize" +
                        ", ScubaDive.Note, ScubaDive.NomeSub" +
                        " FROM ScubaDive WHERE ID = " + _idDive);

                    break;

                // Free-dive points have no GasInUse column, so only type 1 reads that column
                // later.
                case 2:
                    // Recupera i valori delle Profondità e temperature
                    _dtDetails = Globals.Db.GetDataTable(
                        "SELECT FreeProfilePoint.ID, FreeProfilePoint.Sequence, FreeProfilePoint.Depth, FreeProfilePoint.Temperature, " +
                        "FreeProfilePoint.TimeTicks, ElapsedSeconds " +
                        "FROM FreeProfilePoint WHERE ID_FreeDive = " + _idDive + " ORDER BY Sequence, ID");

                    _drPMax = Globals.Db.GetDataRow(
                        "SELECT FreeProfilePoint.Depth PMax " +
                        "FROM FreeProfilePoint WHERE ID_FreeDive = " + _idDive + " ORDER BY Depth DESC LIMIT 1");

                    _drTMin = Globals.Db.GetDataRow(
                        "SELECT FreeProfilePoint.Temperature AS TMin " +
                        "FROM FreeProfilePoint WHERE ID_FreeDive = " + _idDive + " ORDER BY Temperature LIMIT 1");

                    _drTMax = Globals.Db.GetDataRow(
                        "SELECT FreeProfilePoint.Temperature AS TMax " +
                        "FROM FreeProfilePoint WHERE ID_FreeDive = " + _idDive + " ORDER BY Temperature DESC LIMIT 1");

                    _drSito = Globals.Db.GetDataRow(
                        "SELECT nome_sito FROM Siti LEFT JOIN FreeDive ON Siti.ID = FreeDive.ID_Sito WHERE " +
                        " FreeDive.ID = " + _idDive + "  LIMIT 1");

                    //e l'header
                    _drHeader = Globals.Db.GetDataRow(
                        "SELECT FreeDive.ProgressiveNumber, FreeDive.DiveStart, FreeDive.TotalElapsedSeconds, FreeDive.Weather, " +
                        "FreeDive.AirTemperature, FreeDive.Current, FreeDive.Visibility, FreeDive.Note, FreeDive.NomeSub" +
                        " FROM FreeDive WHERE ID = " + _idDive);

                    break;

                // Every type other than 0, 1 and 2 is read from the gauge tables.
                default:
                    // Recupera i valori delle Profondità e temperature
                    _dtDetails = Globals.Db.GetDataTable(
                        "SELECT GaugeProfilePoint.ID, GaugeProfilePoint.Sequence, GaugeProfilePoint.Depth, " +
                        "GaugeProfilePoint.Temperature, GaugeProfilePoint.TimeTicks,ElapsedSeconds " +
                        "FROM GaugeProfilePoint WHERE ID_GaugeDive = " + _idDive + " ORDER BY Sequence, ID");

                    _drPMax = Globals.Db.GetDataRow(
                        "SELECT GaugeProfilePoint.Depth AS PMax " +
                        "FROM GaugeProfilePoint  WHERE ID_GaugeDive = " + _idDive +
                        " ORDER BY Depth DESC LIMIT 1");

                    _drTMin = Globals.Db.GetDataRow(
                        "SELECT GaugeProfilePoint.Temperature AS TMin " +
                        "FROM GaugeProfilePoint  WHERE ID_GaugeDive = " + _idDive + " ORDER BY Temperature LIMIT 1");

                    _drTMax = Globals.Db.GetDataRow(
                        "SELECT GaugeProfilePoint.Temperature AS TMax " +
                        "FROM GaugeProfilePoint  WHERE ID_GaugeDive = " + _idDive + " ORDER BY Temperature DESC LIMIT 1");

                    _drSito = Globals.Db.GetDataRow(
                        "SELECT nome_sito " +
                        "FROM Siti LEFT JOIN GaugeDive ON Siti.ID = GaugeDive.ID_Sito WHERE " +
                        " GaugeDive.ID = " + _idDive + "  LIMIT 1");

                    //e l'header
                    _drHeader = Globals.Db.GetDataRow(
                        "SELECT GaugeDive.ProgressiveNumber, " +
                        " GaugeDive.DiveStart, GaugeDive.TotalElapsedSeconds, GaugeDive.Weather," +
                        " GaugeDive.AirTemperature, GaugeDive.Current, GaugeDive.Visibility, GaugeDive.Note, GaugeDive.NomeSub" +
                        " FROM GaugeDive WHERE ID = " + _idDive);

                    break;
            }

            Globals.Db.Close();
        }

        /// <summary>
        /// Builds the chart from the fields filled by FillDtable, so that method must run first. It
        /// is also re-entered from the zoom callback, scorriTuffo and resetZoom with the current
        /// zoom and selection state.
        /// </summary>
        public void StartFillData()
        {
            if (_idDive == 0)
            {
                return;
            }

            _umDistanza = " m";
            _umTemperatura = " °C";
            if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                _umDistanza = " ft";
                _umTemperatura = " °F";
            }

            // Logs the dive ID only when the debug flag is set.
            if (Globals.isDebug)
            {
                Debug.Log("ID DIVE = " + _idDive);
            }

            // Ripristina i valori delle etichette dal Browser al Tablet
            Durata.GetComponent<Text>().text = "";
            // Fields are blanked before they are refilled, so an exception later in this method
            // leaves them empty instead of showing values from the previous dive.
            ProfonditaMax.GetComponent<Text>().text = "";
            TemperaturaMin.GetComponent<Text>().text = "";
            NomeSub.GetComponent<InputField>().text = "";
            NomePuntoImmersione.GetComponent<Text>().text = "";
            TemperaturaAria.GetComponent<InputField>().text = "";

            SelectMeteo.GetComponent<Dropdown>().value = 0;
            SelectVisibilita.GetComponent<Dropdown>().value = 0;
            SelectCorrente.GetComponent<Dropdown>().value = 0;

            Gas_1.GetComponent<Text>().text = "Off";
            Gas_2.GetComponent<Text>().text = "Off";
            Gas_3.GetComponent<Text>().text = "Off";

            SafetyFactor.GetComponent<Text>().text = "";
            Altitudine.GetComponent<Text>().text = "";

            TestoNote.GetComponent<InputField>().text = "";

            _lblProfondita.GetComponent<Text>().text = " ";
            _lblTemperatura.GetComponent<Text>().text = " ";
            _lblTempoImmersione.GetComponent<Text>().text = " ";
            _lblTempoNDL.GetComponent<Text>().text = " ";
            // The title goes back to the NDL text because generaGrafico2 may have switched it to
            // the total-time title.
            _titTempoNDL.GetComponent<Text>().text = LocalizationManager.GetTranslation("TitoloPnlTempoNDL");
            _lblPercentO2.GetComponent<Text>().text = " ";
            _lblProssimaSostaProfonda.GetComponent<Text>().text = " ";
            _lblProssimaSosta.GetComponent<Text>().text = " ";

            // renderGraficoSecondario turns these back on from the stored dive flags or when the
            // algorithm throws.
            ErrorePenalizzazione.SetActive(false);
            pnlErroreAlgoritmo.SetActive(false);
            ErrInizioImmersione.SetActive(false);
            ErrDuranteImmersione.SetActive(false);

            // While zoomed, the free-dive detail labels keep their values until they are
            // recomputed for type 2 near the end of this method.
            if (_zoomLevel == 1)
            {
                _lblVelocitaDiscesa.GetComponent<Text>().text = " ";
                _lblVelocitaRisalita.GetComponent<Text>().text = " ";
                _lblProfonditaMax.GetComponent<Text>().text = " ";
                _lblDurataTuffo.GetComponent<Text>().text = " ";
            }

            var ElapsedSecondsTs = TimeSpan.FromSeconds(double.Parse(_drHeader["TotalElapsedSeconds"].ToString()));
            // DiveStart is read by character position: day at 0–1, month at 3–4, year at 6–9, hour
            // at 11–12, minute at 14–15 and second at 17–18. Any other layout makes int.Parse
            // throw.
            var dteDiveStart = new DateTime(
                int.Parse(_drHeader["DiveStart"].ToString().Substring(6, 4)),
                int.Parse(_drHeader["DiveStart"].ToString().Substring(3, 2)),
                int.Parse(_drHeader["DiveStart"].ToString().Substring(0, 2)),
                int.Parse(_drHeader["DiveStart"].ToString().Substring(11, 2)),
                int.Parse(_drHeader["DiveStart"].ToString().Substring(14, 2)),
                int.Parse(_drHeader["DiveStart"].ToString().Substring(17, 2)));
            // Reads row 0, so an empty _dtDetails throws here, before any chart is sent.
            var timeticks = long.Parse(_dtDetails[0]["TimeTicks"].ToString());

            // Popola il grafico con i dati presenti nel dataTable precedentemente popolato
            string colore1 = "#289ae8";
            string colore2 = "#9aeb1b";
            string colore3 = "#ff0000";
            // Used only for free dives. zero is set once a non-zero depth has been seen; zero2 is
            // set at every surface point and cleared at the next non-zero depth, which is where a
            // new dive starts.
            bool zero = false; // indica se ho trovato valori maggiori di 0 far partire il contatore dei tuffi
            bool zero2 = false; // se trovo il primo 0 metto a true.
            float profPunto = 0; // profondità del punto corrente
            int mix = 0; // gas in uso
            // Recomputed on every free-dive point over the selected dive's row range; the value
            // left after the loop feeds the detail labels.
            float p_max = 0; // profondità max del tuffo corrente
            // Row cursor into _dtDetails. Each point reads this row and then advances it toward i
            // * _stepPunti + _startIndexComplete.
            int i_interno = _startIndexComplete; // serve per avanzare tenendo conto del passo e degli indici iniziali e finali in caso di ingrandimento
            _numero_record = 0;
            _recordDaVisualizzare = 0;


            // A zoomed pass takes its point count from the zoomed table and keeps the existing
            // split. An unzoomed pass restarts the split with dive 1 at row 0.
            if (_zoomLevel > 1)
            {
                BtnReset.SetActive(true);
                _numero_record = _dtDetailsZoomed.Rows.Count;
            }
            else
            {
                _numero_record = _dtDetails.Rows.Count;
                _nTuffi = 1;
                _elencoTuffi[_nTuffi].mnStartIndex = 0;
            }

            // A zero end marks the full range, so it becomes the last row of the counted set.
            if (_endIndexComplete == 0)
            {
                _endIndexComplete = _numero_record - 1;
            }

            // Controlla il numero di record da riempire nei dati, se superano la soglia impostata setta il passo per arrivare al numero da verificare
            if (_numero_record >= _recordMassimiDaVisualizzare)
            {
                _stepPunti = (float)_numero_record / _recordMassimiDaVisualizzare;
                _numero_record = _recordMassimiDaVisualizzare;
            }
            else
            {
                _stepPunti = 1;
            }

            if (_endIndex == 0)
            {
                _endIndex = _numero_record - 1;
            }


            // Each element is an object with an optional lineColor, a date field set to the
            // elapsed time as HH:mm:ss, column-1 set to depth and column-2 set to temperature, all
            // as strings.
            var grafico = new StringBuilder();
            grafico.Append("[");
            // The bound is inclusive and the cursor advances after each point is emitted. With 3
            // rows and step 1 the emitted rows are 0, 0, 1, 2; the clamp below keeps the last
            // iteration on the final row.
            for (int i = 0; i <= _numero_record; i++)
            {
                // Any exception from one point is logged, shows the dive error panel and is
                // rethrown, so nothing is sent to the browsers for that pass.
                try
                {
                if (i_interno >= _dtDetails.Rows.Count) { i_interno = _dtDetails.Rows.Count - 1; }

                var timeElepased = TimeSpan.FromSeconds(double.Parse(_dtDetails[i_interno]["ElapsedSeconds"].ToString()));
                profPunto = float.Parse(_dtDetails[i_interno]["Depth"].ToString());
                // sentinella pipe
                if (i > 0)
                {
                    grafico.Append(",");
                }

                grafico.Append("{");

                // Only free dives colour by dive; type 1 colours by gas below, and the other types
                // add no lineColor.
                if (_diveType == 2)
                {
                    if (Math.Abs(profPunto) > 0)
                    {
                        zero = true;
                    }

                    try
                    {
                        // The first point sets the starting colour: colore2 when the view is
                        // unzoomed and dive 1 is selected, or when the view is zoomed and the row
                        // lies inside the selected dive's range.
                        if (i == 0)
                        {
                            if (_zoomLevel == 1 && _selectedtDive == 1 || _zoomLevel > 1 && _elencoTuffi[_selectedtDive].mnStartIndex <= i_interno && _elencoTuffi[_selectedtDive].mnEndIndex >= i_interno)
                            {
                                grafico.Append("\"lineColor\": \"" + colore2 + "\",");
                            }
                        }

                        // The opposite case of the check above, so the first point always gets
                        // exactly one lineColor.
                        if (i == 0)
                        {
                            if (_zoomLevel == 1 && _selectedtDive != 1 || _zoomLevel > 1 && (_elencoTuffi[_selectedtDive].mnStartIndex > i_interno || _elencoTuffi[_selectedtDive].mnEndIndex < i_interno))
                            {
                                grafico.Append("\"lineColor\": \"" + colore1 + "\",");
                            }
                        }


                        if (zero)
                        {
                            try
                            {
                                // A non-zero depth after a surface point starts a dive. Unzoomed,
                                // this opens a new Tuffo entry at this row; zoomed, it only
                                // colours the point by whether the row lies in the selected dive,
                                // with the end excluded.
                                if (zero2 && Math.Abs(profPunto) > 0)
                                {
                                    // ho già trovato il primo 0 verifico se ho trovato un valore maggiore di 0. In caso affermativo cambio tuffo
                                    zero2 = false;

                                    if (_zoomLevel == 1)
                                    {
                                        _nTuffi++;
                                        _elencoTuffi[_nTuffi].mnStartIndex = i_interno;
                                    }
                                    else
                                    {
                                        // verifico se è il tuffo secelto
                                        if (_elencoTuffi[_selectedtDive].mnStartIndex <= i_interno &&
                                            _elencoTuffi[_selectedtDive].mnEndIndex > i_interno)
                                        {
                                            grafico.Append("\"lineColor\": \"" + colore2 + "\",");
                                        }
                                        else
                                        {
                                            grafico.Append("\"lineColor\": \"" + colore1 + "\",");
                                        }
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                Debug.Log(err.Message);
                                Debug.Log(i);
                                Debug.Log("isBackToSurface");
                                Debug.Log("_selectedtDive: " + _selectedtDive);
                                Debug.Log(_elencoTuffi.Count());
                                Debug.Log("_nTuffi: " + _nTuffi);
                                Debug.Log(_elencoTuffi[_selectedtDive].mnStartIndex);
                                Debug.Log(_elencoTuffi[_selectedtDive].mnEndIndex);
                                throw;
                            }

                            // A surface point after the first closes the current dive here. If the
                            // next row is also at the surface and at least two rows follow, the
                            // end moves one row further; for example, a surface at row 6 with row
                            // 7 also at 0 in 10 rows gives end 7.
                            if (profPunto == 0 && i != 0)
                            {
                                try
                                {
                                    if (_zoomLevel == 1)
                                    {
                                        _elencoTuffi[_nTuffi].mnEndIndex = i_interno;
                                        if (i_interno < _dtDetails.Rows.Count - 2 && float.Parse(_dtDetails[i_interno + 1]["Depth"].ToString()) == 0)
                                        {
                                            _elencoTuffi[_nTuffi].mnEndIndex = i_interno + 1;
                                        }
                                    }
                                }
                                catch (Exception err)
                                {
                                    Debug.Log(err.Message);
                                    Debug.Log("Imposto l'indice di fine del tuffo selezionato");
                                    Debug.Log("_nTuffi: " + _nTuffi);
                                    Debug.Log("mnEndIndex: " + _elencoTuffi[_nTuffi].mnEndIndex);
                                    throw;
                                }
                            }

                            try
                            {
                                // Every surface point arms zero2 and is coloured colore2 when it
                                // lies within the selected dive, widened by one row before its
                                // start, or when it is the end row of the last dive.
                                if (profPunto == 0)
                                {
                                    // ho trovato il primo 0, metto a true il flag che verifica l'esistenza di valori diversi da 0
                                    zero2 = true;

                                    if (_elencoTuffi[_selectedtDive].mnStartIndex - 1 <= i_interno && _elencoTuffi[_selectedtDive].mnEndIndex > i_interno || _selectedtDive == _diveCount && _elencoTuffi[_selectedtDive].mnEndIndex == i_interno)
                                    {
                                        grafico.Append("\"lineColor\": \"" + colore2 + "\",");
                                    }
                                    else
                                    {
                                        grafico.Append("\"lineColor\": \"" + colore1 + "\",");
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                Debug.Log(err.Message);

                                throw;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        Debug.Log(err.Message);
                        Debug.Log(i);
                        Debug.Log("_selectedtDive: " + _selectedtDive);
                        Debug.Log(_elencoTuffi.Count());
                        Debug.Log(_selectedtDive);
                        Debug.Log(_elencoTuffi[_selectedtDive].mnStartIndex);
                        Debug.Log(_elencoTuffi[_selectedtDive].mnEndIndex);
                        Debug.Log("CAMBIO COLORE TUFFO");
                        throw;
                    }

                    // cerco la pmax del tuffo corrente
                    try
                    {
                        p_max = 0;
                        for (int i2 = _elencoTuffi[_selectedtDive].mnStartIndex;
                            i2 < _elencoTuffi[_selectedtDive].mnEndIndex;
                            i2++)
                        {
                            if (float.Parse(_dtDetails[i2]["Depth"].ToString()) > p_max)
                            {
                                p_max = float.Parse(_dtDetails[i2]["Depth"].ToString());
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        Debug.Log(err.Message);
                        Debug.Log("Imposto la profondità massima per il tuffo corrente");
                        throw;
                    }
                }

                // Type 1 colours every point by its gas: gas 1 gives colore2, gas 2 gives colore3,
                // and any other value gives colore1.
                if (_diveType == 1)
                {
                    mix = int.Parse(_dtDetails[i_interno]["GasInUse"].ToString());
                    switch (mix)
                    {
                        case 1:
                            grafico.Append("\"lineColor\": \"" + colore2 + "\",");
                            break;
                        case 2:
                            grafico.Append("\"lineColor\": \"" + colore3 + "\",");
                            break;
                        default:
                            grafico.Append("\"lineColor\": \"" + colore1 + "\",");
                            break;
                    }
                }

                try
                {
                    // TimeSpan.Hours wraps at 24, so only the hour-of-day part of the elapsed time
                    // appears in the label.
                    grafico.Append("\"date\": \"" + timeElepased.Hours.ToString("00") + ":" +
                                   timeElepased.Minutes.ToString("00") + ":" +
                                   timeElepased.Seconds.ToString("00") + "\",");
                    var depthFull = _dtDetails[i_interno]["Depth"].ToString();
                    // In imperial mode the stored depth times 10 is passed to DmSwToUMConverter,
                    // and the converted value replaces the stored one.
                    if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                    {
                        depthFull = (
                                DmSwToUMConverter.Instance.Convert(
                                    (float.Parse(_dtDetails[i_interno]["Depth"].ToString()) * 10).ToString(), null))
                            .ToString();
                    }

                    // Commas are replaced with dots so that cultures using a decimal comma still
                    // give numbers the page can read.
                    grafico.Append("\"column-1\": \"" + depthFull.Replace(",", ".") + "\",");
                    // Temperature always goes through CelsiusToUMConverter, whichever unit system
                    // is set.
                    grafico.Append("\"column-2\": \"" +
                                   CelsiusToUMConverter.Instance.Convert(_dtDetails[i_interno]["Temperature"].ToString(), null)
                                       .ToString().Replace(",", ".") + "\"");
                    grafico.Append("}");

                    // Moves the cursor up to the next target row. For a free dive, a surface row
                    // stops the skip one row past it; with a step above 1, i is decremented so the
                    // same target is tried again, and the row after each surface is emitted rather
                    // than skipped.
                    for (; i_interno < ((int)(i * _stepPunti) + _startIndexComplete) && i_interno < _dtDetails.Rows.Count - 1; i_interno++)
                    {
                        if (zero && float.Parse(_dtDetails[i_interno]["Depth"].ToString()) == 0 )
                        {
                            i_interno++;
                            if (_stepPunti > 1)
                            {
                                i--;
                            }
                            break;
                        }
                    }
                }
                catch(Exception ex)
                {

                    Debug.Log(ex.Message);
                    Debug.Log("FINO CICLO");
                    throw;
                }

                // Counts only points that finished without an exception, including any extra
                // points from a repeated index.
                _recordDaVisualizzare++;
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.Message);
                    pnlErroreImmersione.SetActive(true);
                    Debug.Log(grafico);
                    throw;
                }



            }

            // aggiorno il numero totale di tuffi
            if (_zoomLevel <= 1)
            {
                _diveCount = _nTuffi;
            }

            // Controlla il numero di record da riempire nei dati, se superano la soglia impostata

            // setta il passo per arrivare al numero da verificare

            if (_numero_record >= _recordDaVisualizzare)
            {
                _stepPunti = (float)_numero_record / _recordDaVisualizzare;
                _numero_record = _recordDaVisualizzare;

            }

            grafico.Append("]");

            // Axis limits leave a margin: 3 degrees below the lowest temperature and 5 units below
            // the deepest point. For example, a PMax of 32.4 gives 37.4 before any imperial
            // conversion.
            float temperaturaMinGrafico = float.Parse(_drTMin["TMin"].ToString()) - 3;
            float profonditaMaxGrafico = float.Parse(_drPMax["PMax"].ToString()) + 5;
            if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                profonditaMaxGrafico = float.Parse(
                    DmSwToUMConverter.Instance.Convert((profonditaMaxGrafico * 10).ToString(), null).ToString());
            }

            // The free-dive detail panel uses the selected dive's greatest depth times 10 as a
            // string so that the speed helpers can match rows by text. The helpers receive the
            // dive's end index minus 2.
            if (_diveType == 2)
            {
                _lblVelocitaDiscesa.GetComponent<Text>().text = calcolaVDiscesa(_dtDetails, (p_max * 10).ToString(), _elencoTuffi[_selectedtDive].mnStartIndex, _elencoTuffi[_selectedtDive].mnEndIndex - 2);
                _lblVelocitaRisalita.GetComponent<Text>().text = calcolaVRisalita(_dtDetails, (p_max * 10).ToString(), _elencoTuffi[_selectedtDive].mnStartIndex, _elencoTuffi[_selectedtDive].mnEndIndex - 2);
                _lblProfonditaMax.GetComponent<Text>().text = p_max.ToString("N1") + _umDistanza;
                if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                {
                    _lblProfonditaMax.GetComponent<Text>().text = (Convert.ToDouble(DmSwToUMConverter.Instance.Convert((p_max * 10).ToString(), null)).ToString("N0") + _umDistanza);
                }
                TimeSpan time = new TimeSpan();
                // The duration runs from the dive's start row to the row just before its stored
                // end.
                time = TimeSpan.FromSeconds(double.Parse(_dtDetails[_elencoTuffi[_selectedtDive].mnEndIndex-1]["ElapsedSeconds"].ToString())- double.Parse(_dtDetails[_elencoTuffi[_selectedtDive].mnStartIndex]["ElapsedSeconds"].ToString()));
                _lblDurataTuffo.GetComponent<Text>().text = time.ToString();
            }

            // Argument order: point array, start date and time, site name, axis minimum
            // temperature, maximum temperature, axis depth, unit preference, dive type and
            // language ID. Both browsers get identical arguments.
            _panelBrowser.CallFunction("impostaDati", grafico.ToString(),
                dteDiveStart.ToString("dd/MM/yyyy HH:mm"),
                _drSito["nome_sito"].ToString(),
                CelsiusToUMConverter.Instance.Convert(temperaturaMinGrafico.ToString(), null).ToString(),
                CelsiusToUMConverter.Instance.Convert(_drTMax["TMax"].ToString(), null).ToString(),
                profonditaMaxGrafico.ToString(),
                ApplicationPreference.mnUM,
                _diveType,
                ApplicationPreference.mnID_Lingua);

            _panelBrowserLight.CallFunction("impostaDati", grafico.ToString(),
                dteDiveStart.ToString("dd/MM/yyyy HH:mm"),
                _drSito["nome_sito"].ToString(),
                CelsiusToUMConverter.Instance.Convert(temperaturaMinGrafico.ToString(), null).ToString(),
                CelsiusToUMConverter.Instance.Convert(_drTMax["TMax"].ToString(), null).ToString(),
                profonditaMaxGrafico.ToString(),
                ApplicationPreference.mnUM,
                _diveType,
                ApplicationPreference.mnID_Lingua);

            // Types 0 and 1 show the algorithm panels, type 2 shows the dive detail panel, and
            // every other type shows none of them.
            switch (_diveType)
            {
                case 0:
                    _PanelTempoNDL.SetActive(true);
                    _PanelPercentO2.SetActive(true);
                    _PanelProssimaSosta.SetActive(true);
                    _PanelProssimaSostaProfonda.SetActive(true);
                    _PanelDettaglioTuffo.SetActive(false);
                    _PanelTessuti.SetActive(true);
                    break;

                case 1:
                    _PanelTempoNDL.SetActive(true);
                    _PanelPercentO2.SetActive(true);
                    _PanelProssimaSosta.SetActive(true);
                    _PanelProssimaSostaProfonda.SetActive(true);
                    _PanelDettaglioTuffo.SetActive(false);
                    _PanelTessuti.SetActive(true);
                    break;

                case 2:
                    _PanelTempoNDL.SetActive(false);
                    _PanelPercentO2.SetActive(false);
                    _PanelProssimaSosta.SetActive(false);
                    _PanelProssimaSostaProfonda.SetActive(false);
                    _PanelDettaglioTuffo.SetActive(true);
                    _PanelTessuti.SetActive(false);
                    break;

                default:
                    _PanelTempoNDL.SetActive(false);
                    _PanelPercentO2.SetActive(false);
                    _PanelProssimaSosta.SetActive(false);
                    _PanelProssimaSostaProfonda.SetActive(false);
                    _PanelDettaglioTuffo.SetActive(false);
                    _PanelTessuti.SetActive(false);
                    break;
            }

            // This must run before the gas labels below, because it fills _MixPercOssigeno and
            // _MixPPO2Max for scuba types.
            _profilePoints = renderGraficoSecondario(_idDive);
            _profilePointsArray = _profilePoints.ToArray();

            // Popola i campi di testo

            NumeroTuffo.GetComponent<Text>().text = _selectedtDive + "/" + _diveCount;
            DataInizio.GetComponent<Paroxe.SuperCalendar.Calendar>().DateTime = dteDiveStart;
            OraInizio.GetComponent<Paroxe.SuperCalendar.Calendar>().DateTime = dteDiveStart;
            Durata.GetComponent<Text>().text = ElapsedSecondsTs.ToString();
            // The site-wide PMax and TMin are shown here, not the selected dive's values; in
            // imperial mode PMax times 10 goes through DmSwToUMConverter.
            ProfonditaMax.GetComponent<Text>().text = float.Parse(_drPMax["PMax"].ToString()).ToString("N1") + _umDistanza;
            if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                ProfonditaMax.GetComponent<Text>().text = (float.Parse(DmSwToUMConverter.Instance.Convert(float.Parse(_drPMax["PMax"].ToString()) * 10, null).ToString()).ToString("N1") + _umDistanza);
            }
            TemperaturaMin
                .GetComponent<Text>().text = float.Parse(
                    CelsiusToUMConverter.Instance.Convert(_drTMin["TMin"].ToString(), null).ToString())
                .ToString("N1") + _umTemperatura;
            NomeSub.GetComponent<InputField>().text = _drHeader["NomeSub"].ToString();
            NomePuntoImmersione.GetComponent<Text>().text = _drSito["nome_sito"].ToString();
            // neutro
            if (_drHeader["AirTemperature"].ToString() != "999")
            {
                TemperaturaAria.GetComponent<InputField>().text = CelsiusToUMConverter.Instance.Convert(_drHeader["AirTemperature"].ToString(), null).ToString();
            }
            else
            {
                TemperaturaAria.GetComponent<InputField>().text = "";
            }

            // The stored integers are used directly as dropdown option indexes.
            SelectMeteo.GetComponent<Dropdown>().value = int.Parse(_drHeader["Weather"].ToString());
            SelectVisibilita.GetComponent<Dropdown>().value = int.Parse(_drHeader["Visibility"].ToString());
            SelectCorrente.GetComponent<Dropdown>().value = int.Parse(_drHeader["Current"].ToString());

            Gas_1.GetComponent<Text>().text = "Off";
            Gas_2.GetComponent<Text>().text = "Off";
            Gas_3.GetComponent<Text>().text = "Off";

            // Each of the three gas slots shows its oxygen percentage and adds PPO2 when that is
            // non-zero. A serialized string with fewer than three parts makes the index throw
            // here.
            if (_diveType == 0 || _diveType == 1)
            {
                if (_MixPercOssigeno[0] != null && _MixPercOssigeno[0] != "0")
                {
                    Gas_1.GetComponent<Text>().text = _MixPercOssigeno[0] + "%";
                    if (_MixPPO2Max[0] != null && _MixPPO2Max[0] != "0")
                    {
                        Gas_1.GetComponent<Text>().text += " - " + _MixPPO2Max[0] + " PPO2";
                    }
                }

                if (_MixPercOssigeno[1] != null && _MixPercOssigeno[1] != "0")
                {
                    Gas_2.GetComponent<Text>().text = _MixPercOssigeno[1] + "%";
                    if (_MixPPO2Max[1] != null && _MixPPO2Max[1] != "0")
                    {
                        Gas_2.GetComponent<Text>().text += " - " + _MixPPO2Max[1] + " PPO2";
                    }
                }

                if (_MixPercOssigeno[2] != null && _MixPercOssigeno[2] != "0")
                {
                    Gas_3.GetComponent<Text>().text = _MixPercOssigeno[2] + "%";
                    if (_MixPPO2Max[2] != null && _MixPPO2Max[2] != "0")
                    {
                        Gas_3.GetComponent<Text>().text += " - " + _MixPPO2Max[2] + " PPO2";
                    }
                }

                // The stored level integers are shown by their enum member names.
                SafetyFactor
                    .GetComponent<Text>().text =
                    Enum.GetName(typeof(LvlSafetyFactor), int.Parse(_drHeader["LvlSafetyFactor"].ToString()));
                Altitudine
                    .GetComponent<Text>().text =
                    Enum.GetName(typeof(LvlAltitude), int.Parse(_drHeader["LvlAltitudine"].ToString()));
            }

            TestoNote.GetComponent<InputField>().text = _drHeader["Note"].ToString();


            // Called by the page with a hovered point index. The index is mapped to a row as start
            // + (index + 1) * step; for example, start 0, step 1.5 and index 10 give row 16.
            // Out-of-range rows keep the previous tissue string.
            _panelBrowser.RegisterFunction(
            "fillDetails",
            delegate (JSONNode args)
            {
                if (args[0].ToString() != "" && float.Parse(args[0]) >= 0)
                {
                    int pos = _startIndexComplete + (int)((float.Parse(args[0]) + 1) * _stepPunti);
                    if (pos < _dtDetails.Rows.Count)
                    {
                        _grafico2 = generaGrafico2(pos);
                    }
                }

                // The last tissue string is resent even when no new row was computed, as long as
                // one exists.
                if (_grafico2.ToString() != "")
                {
                    _panelBrowser2.CallFunction("aggiornaDatiGrafico2", _grafico2);

                }
            }
            );

            // Row 0 fills the side labels and the initial tissue chart before any hover happens.
            _grafico2 = generaGrafico2(0);

            if (_grafico2 != "")
            {
                _panelBrowser2.CallFunction("aggiornaDatiGrafico2", _grafico2);
            }


            // Called by the page with the first and last chart point of a selection, relative to
            // the current view. The point range is mapped to rows, the rows are queried again by
            // ID, and StartFillData is re-entered at the next zoom level.
            _panelBrowser.RegisterFunction(
            "getZoomedDive",
            delegate (JSONNode args)
            {
                if ((string)args[0] != "" && (string)args[1] != "")
                {
                    _zoomLevel++;

                    int start = int.Parse(args[0]);
                    int end = int.Parse(args[1]);

                    // The new point range is offset from the current _startIndex, and _endIndex
                    // must be set before _startIndex is advanced.
                    _endIndex = _startIndex + int.Parse(args[1]);
                    _startIndex += int.Parse(args[0]);
                    // The point offset times the step gives the row offset. For example, step 2
                    // and a selection from 100 to 300 give start row 200 and end row 200 + 400 =
                    // 600, clamped to the last row.
                    _startIndexComplete += (int)(float.Parse(args[0]) * _stepPunti);
                    if (_startIndexComplete < 0) { _startIndexComplete = 0; }
                    _endIndexComplete = _startIndexComplete + (int)((_endIndex - _startIndex) * _stepPunti);
                    if (_endIndexComplete >= _dtDetails.Rows.Count) { _endIndexComplete = _dtDetails.Rows.Count - 1; }
                    // The zoomed queries filter by the IDs of the boundary rows, so the zoomed
                    // count covers every row whose ID falls between them.
                    int idStart = int.Parse(_dtDetails[_startIndexComplete]["ID"].ToString());
                    int idEnd = int.Parse(_dtDetails[_endIndexComplete]["ID"].ToString());
                    Globals.Db.Open();

                    switch (_diveType)
                    {
                        case 0:
                            _dtDetailsZoomed = Globals.Db.GetDataTable(
                                "SELECT ScubaProfilePoint.ID, ScubaProfilePoint.Sequence, ScubaProfilePoint.Depth, " +
                                "ScubaProfilePoint.Temperature, ScubaProfilePoint.TimeTicks, ScubaProfilePoint.ElapsedSeconds, " +
                                "ScubaProfilePoint.GasInUse " +
                                "FROM ScubaProfilePoint WHERE ID_ScubaDive = " + _idDive
                                + " AND ScubaProfilePoint.ID >= " + idStart + " AND ScubaProfilePoint.ID <= " + idEnd + " ORDER BY Sequence, ID");
                            break;

                        case 1:
                            _dtDetailsZoomed = Globals.Db.GetDataTable(
                                "SELECT ScubaProfilePoint.ID, ScubaProfilePoint.Sequence, ScubaProfilePoint.Depth, " +
                                "ScubaProfilePoint.Temperature, ScubaProfilePoint.TimeTicks, ScubaProfilePoint.ElapsedSeconds, " +
                                "ScubaProfilePoint.GasInUse " +
                                "FROM ScubaProfilePoint WHERE ID_ScubaDive = " + _idDive
                                + " AND ScubaProfilePoint.ID >= " + idStart + " AND ScubaProfilePoint.ID <= " + idEnd + " ORDER BY Sequence, ID");
                            break;

                        case 2:
                            _dtDetailsZoomed = Globals.Db.GetDataTable(
                                "SELECT FreeProfilePoint.ID, FreeProfilePoint.Sequence, FreeProfilePoint.Depth, FreeProfilePoint.Temperature, " +
                                "FreeProfilePoint.TimeTicks, FreeProfilePoint.ElapsedSeconds FROM FreeProfilePoint WHERE ID_FreeDive = " + _idDive
                                + " AND FreeProfilePoint.ID >= " + idStart + " AND FreeProfilePoint.ID <= " + idEnd + " ORDER BY Sequence, ID");
                            break;

                        default:
                            _dtDetailsZoomed = Globals.Db.GetDataTable(
                                "SELECT GaugeProfilePoint.ID, GaugeProfilePoint.Sequence, GaugeProfilePoint.Depth, " +
                                "GaugeProfilePoint.Temperature, GaugeProfilePoint.TimeTicks, GaugeProfilePoint.ElapsedSeconds " +
                                "FROM GaugeProfilePoint WHERE ID_GaugeDive = " + _idDive
                                + " AND GaugeProfilePoint.ID >= " + idStart + " AND GaugeProfilePoint.ID <= " + idEnd + " ORDER BY Sequence, ID");
                            break;
                    }
                    Globals.Db.Close();

                    StartFillData();
                }

            }
            );
            // Clears the scene's status label once the build has finished; that GameObject must
            // exist or Find returns null.
            GameObject.Find("StatusText").GetComponent<Text>().text = "";
        }
        
        /// <summary>
        /// Fills the depth, temperature and time labels for one row and, for dive types 0 and 1,
        /// the algorithm labels for the same index. It returns the tissue chart string, or "" for
        /// other types or when no profile points exist. An index past the last row throws from the
        /// Rows indexer.
        /// </summary>
        private string generaGrafico2(int index)
        {
            var strGrafico2 = "";
            if (_dtDetails.Rows[index] != null)
            {
                var r = _dtDetails.Rows[index];
                var ElapsedSecondsTs = TimeSpan.FromSeconds(double.Parse(r["ElapsedSeconds"].ToString()));
                if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                {
                    // In imperial mode the depth times 10 goes through DmSwToUMConverter and is
                    // shown with no decimals; metric depth is shown with one decimal.
                    _lblProfondita.GetComponent<Text>().text = (Convert.ToDouble(DmSwToUMConverter.Instance.Convert((float.Parse(r["Depth"].ToString()) * 10).ToString(), null)).ToString("N0") + _umDistanza);
                }
                else
                {
                    _lblProfondita.GetComponent<Text>().text = Convert.ToDouble((r["Depth"])).ToString("N1") + _umDistanza;

                }

                _lblTemperatura
                    .GetComponent<Text>().text = Convert.ToDouble(
                            CelsiusToUMConverter.Instance.Convert(r["Temperature"].ToString(), null)).ToString("N1") +
                        _umTemperatura;

                _lblTempoImmersione.GetComponent<Text>().text = ElapsedSecondsTs.ToString();

                // _profilePoints is empty for free and gauge dives and after an algorithm failure,
                // so only the basic labels change.
                if (_profilePoints.Any())
                {
                    switch (_diveType)
                    {
                        case 0:
                            // Under one minute of NDL, the panel switches to the total-time title
                            // and value.
                            if (_profilePoints.ElementAt(index).NDLTime.TotalMinutes < 1)
                            {
                                _titTempoNDL.GetComponent<Text>().text =
                                    LocalizationManager.GetTranslation("TitoloTempoTotal");
                                _lblTempoNDL.GetComponent<Text>().text =
                                    _profilePoints.ElementAt(index).TotalTime.TotalMinutes.ToString("N0") + " min.";
                            }
                            else
                            {
                                _titTempoNDL.GetComponent<Text>().text =
                                    LocalizationManager.GetTranslation("TitoloPnlTempoNDL");
                                _lblTempoNDL.GetComponent<Text>().text =
                                    _profilePoints.ElementAt(index).NDLTime.TotalMinutes.ToString("N0") + " min.";
                            }


                            _lblPercentO2.GetComponent<Text>().text = _profilePoints.ElementAt(index).GasInUse.PercentageO2 + "%";
                            // Only the first deep stop is shown, with its metric or imperial depth
                            // as set by the preference; "---" means none.
                            if (_profilePoints.ElementAt(index).DeepStop.Count() > 0)
                            {
                                _lblProssimaSostaProfonda
                                    .GetComponent<Text>().text =
                                    decimal.Parse(_profilePoints.ElementAt(index).DeepStop.First().DepthMtSw.ToString())
                                        .ToString("N0") + _umDistanza + " - " +
                                    _profilePoints.ElementAt(index).DeepStop.First().StopTime.TotalMinutes.ToString("N0") +
                                    " min.";
                                if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {
                                    _lblProssimaSostaProfonda.GetComponent<Text>().text = decimal
                                            .Parse(_profilePoints.ElementAt(index).DeepStop.First().DepthFootSw.ToString())
                                            .ToString("N0") + _umDistanza + " - " +
                                        _profilePoints.ElementAt(index).DeepStop.First().StopTime.TotalMinutes.ToString("N0") +
                                        " min.";
                                }
                            }
                            else
                            {
                                _lblProssimaSostaProfonda.GetComponent<Text>().text = "---";
                            }

                            // The next deco stop follows the same rule as the deep stop: first
                            // entry only, and "---" when the list is empty.
                            if (_profilePoints.ElementAt(index).DecoStop.Count() > 0)
                            {

                                _lblProssimaSosta
                                    .GetComponent<Text>().text =
                                    decimal.Parse(_profilePoints.ElementAt(index).DecoStop.First().DepthMtSw.ToString()).ToString("N0") + _umDistanza + " - " + _profilePoints.ElementAt(index).DecoStop.First().StopTime.TotalMinutes.ToString("N0") + " min.";

                                if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {

                                    _lblProssimaSosta
                                        .GetComponent<Text>().text = decimal
                                            .Parse(_profilePoints.ElementAt(index).DecoStop.First().DepthFootSw.ToString())
                                            .ToString("N0") + _umDistanza + " - " +
                                        _profilePoints.ElementAt(index).DecoStop.First().StopTime.TotalMinutes.ToString("N0") +
                                        " min.";
                                }

                            }
                            else
                            {
                                _lblProssimaSosta.GetComponent<Text>().text = "---";
                            }

                            strGrafico2 = getTissueValues(index);
                            break;

                        // Type 1 fills the same labels in the same way as type 0.
                        case 1:
                            if (_profilePoints.ElementAt(index).NDLTime.TotalMinutes < 1)
                            {
                                _titTempoNDL.GetComponent<Text>().text =
                                    LocalizationManager.GetTranslation("TitoloTempoTotal");
                                _lblTempoNDL.GetComponent<Text>().text =
                                    _profilePoints.ElementAt(index).TotalTime.TotalMinutes.ToString("N0") + " min.";
                            }
                            else
                            {
                                _titTempoNDL.GetComponent<Text>().text =
                                    LocalizationManager.GetTranslation("TitoloPnlTempoNDL");
                                _lblTempoNDL.GetComponent<Text>().text =
                                    _profilePoints.ElementAt(index).NDLTime.TotalMinutes.ToString("N0") + " min.";

                            }

                            _lblPercentO2.GetComponent<Text>().text = _profilePoints.ElementAt(index).GasInUse.PercentageO2 + "%";
                            if (_profilePoints.ElementAt(index).DeepStop.Count() > 0)
                            {
                                _lblProssimaSostaProfonda
                                    .GetComponent<Text>().text =
                                    decimal.Parse(_profilePoints.ElementAt(index).DeepStop.First().DepthMtSw.ToString())
                                        .ToString("N0") + _umDistanza + " - " +
                                    _profilePoints.ElementAt(index).DeepStop.First().StopTime.TotalMinutes.ToString("N0") +
                                    " min.";
                                if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {
                                    _lblProssimaSostaProfonda.GetComponent<Text>().text = decimal
                                            .Parse(_profilePoints.ElementAt(index).DeepStop.First().DepthFootSw.ToString())
                                            .ToString("N0") + _umDistanza + " - " +
                                        _profilePoints.ElementAt(index).DeepStop.First().StopTime.TotalMinutes.ToString("N0") +
                                        " min.";
                                }
                            }
                            else
                            {
                                _lblProssimaSostaProfonda.GetComponent<Text>().text = "---";
                            }

                            if (_profilePoints.ElementAt(index).DecoStop.Count() > 0)
                            {
                                _lblProssimaSosta
                                    .GetComponent<Text>().text =
                                    decimal.Parse(_profilePoints.ElementAt(index).DecoStop.First().DepthMtSw.ToString())
                                        .ToString("N0") + _umDistanza + " - " +
                                    _profilePoints.ElementAt(index).DecoStop.First().StopTime.TotalMinutes.ToString("N0") +
                                    " min.";
                                if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
                                {
                                    _lblProssimaSosta
                                        .GetComponent<Text>().text = decimal
                                            .Parse(_profilePoints.ElementAt(index).DecoStop.First().DepthFootSw.ToString())
                                            .ToString("N0") + _umDistanza + " - " +
                                        _profilePoints.ElementAt(index).DecoStop.First().StopTime.TotalMinutes.ToString("N0") +
                                        " min.";
                                }
                            }
                            else
                            {
                                _lblProssimaSosta.GetComponent<Text>().text = "---";
                            }

                            strGrafico2 = getTissueValues(index);
                            break;
                    }
                }
            }
            return strGrafico2;
        }

        /// <summary>
        /// Stores the selection only; FillDtable and then StartFillData must follow before anything
        /// is shown.
        /// </summary>
        public void changeSelectedDive(int dtype, int id_dive)
        {
            _diveType = dtype;
            _idDive = id_dive;
        }

        /// <summary>
        /// Moves the selection by n. Only -1 at dive 1 and +1 at the last dive are blocked; for
        /// example, at 3/3 with n = 1 it stays at 3. Other values of n are added without a check.
        /// </summary>
        public void scorriTuffo(int n)
        {
            bool ok = false;
            if (n == -1 && _selectedtDive == 1) { ok = true; }
            if (n == 1 && _selectedtDive == _diveCount) { ok = true; }

            if (!ok)
            {
                _selectedtDive += n;
            }

            NumeroTuffo.GetComponent<Text>().text = _selectedtDive + "/" + _diveCount;

            // Rebuilding recolours the chart and recomputes the free-dive details for the new
            // selection; an unzoomed pass also splits the profile again.
            StartFillData();

        }

        /// <summary>
        /// Returns every index to its unzoomed value and rebuilds, keeping the selected dive.
        /// </summary>
        public void resetZoom()
        {
            _zoomLevel = 1;
            BtnReset.SetActive(false);
            _startIndex = 0;
            _endIndex = 0;
            _startIndexComplete = 0;
            _endIndexComplete = 0;
            _zoomLevel = 1;
            _nTuffi = 1;
            StartFillData();
        }


        /// <summary>
        /// Descent speed from the dive's start time to the first row whose depth times 10, as text,
        /// equals prof_max_dm. If no row matches, the row at fineTuffo sets the stop time.
        /// </summary>
        private string calcolaVDiscesa(DataTable dtDetails, string prof_max_dm, int inizioTuffo, int fineTuffo)
        {
            TimeSpan time = new TimeSpan();
            double start_time = double.Parse(_dtDetails.Rows[inizioTuffo]["ElapsedSeconds"].ToString());
            double stop_time = double.Parse(_dtDetails.Rows[fineTuffo]["ElapsedSeconds"].ToString());
            for (int i = inizioTuffo; i < fineTuffo; i++)
            {
                if (float.Parse(dtDetails[i]["Depth"].ToString()) > 0)
                {
                    // Matching works because both sides are produced by the same float-times-10
                    // ToString in the same culture, so 18.4 becomes "184" on both sides.
                    if ((float.Parse(dtDetails[i]["Depth"].ToString()) * 10).ToString() == prof_max_dm )
                    {
                        // Ho trovattto l'index della durata massima
                        stop_time = double.Parse(dtDetails[i]["ElapsedSeconds"].ToString());
                        break;
                    }
                }

            }
            // tolgo almeno 2 sec del tuffo precedente
            if (start_time > 0)
            {
                start_time = start_time - 2;
            }

            time = TimeSpan.FromSeconds(stop_time- start_time);
            float pmt = float.Parse(prof_max_dm) / 10;
            // In imperial mode the times-10 value is kept as the depth, and the rounded rate then
            // goes through DmSwToUMConverter.
            if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                pmt = float.Parse(prof_max_dm);
            }
            // Float division does not throw; zero elapsed time gives a non-finite rate instead.
            float vdiscesa = (pmt / (float)time.TotalSeconds) * 60;

            var strvdiscesa = vdiscesa.ToString("N0");
            if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                strvdiscesa =
                    DmSwToUMConverter.Instance.Convert(Math.Round(decimal.Parse(strvdiscesa), 0), null).ToString();
            }

            return strvdiscesa + _umDistanza + "/min";
        }

        /// <summary>
        /// Ascent speed: scans backward from fineTuffo down to inizioTuffo + 1 for the last row at
        /// the greatest depth, then times the climb from that row to fineTuffo.
        /// </summary>
        private string calcolaVRisalita(DataTable dtDetails, string prof_max_dm, int inizioTuffo, int fineTuffo)
        {
            TimeSpan time = new TimeSpan();
            double start_time = double.Parse(dtDetails[fineTuffo]["ElapsedSeconds"].ToString());
            double stop_time = double.Parse(dtDetails[fineTuffo]["ElapsedSeconds"].ToString());
            for (int i = fineTuffo; i > inizioTuffo; i--)
            {
                if (((float.Parse(dtDetails[i]["Depth"].ToString()) * 10).ToString() == prof_max_dm))
                {
                    // Ho trovattto l'index della durata massima
                    start_time = double.Parse(dtDetails[i]["ElapsedSeconds"].ToString());
                    break;
                }

            }
            // If no row matches, start and stop are equal and the time is zero. Otherwise, for
            // example, leaving 20 m at 300 s and ending at 360 s gives 20 m per minute.
            time = TimeSpan.FromSeconds(stop_time - start_time);
            float pmt = float.Parse(prof_max_dm) / 10;
            if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                pmt = float.Parse(prof_max_dm);
            }
            float vrisalita = (pmt / (float)time.TotalSeconds) * 60;

            var strvrisalita = vrisalita.ToString("N0");
            if (ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
            {
                strvrisalita =
                    DmSwToUMConverter.Instance.Convert(Math.Round(decimal.Parse(strvrisalita), 0), null).ToString();
            }

            return strvrisalita + _umDistanza + "/min";
        }

        /// <summary>
        /// Replays the stored profile through the decompression algorithm for dive types 0 and 1
        /// and returns one view-model point per step; other types get an empty list. It also sets
        /// the gas arrays, the error panels and MaxTissuePressure as side effects.
        /// </summary>
        private IEnumerable<ScubaSimulatedProfilePointViewModel> renderGraficoSecondario(int idScubaDive)
        {
            var profilePoints = new List<ScubaSimulatedProfilePointViewModel>();
            if (_diveType <= 1)
            {
                var scubaDive = new ScubaDive(idScubaDive, Globals.Db);

                // The error panels follow the stored dive flags, each of which must equal 1 to
                // show its panel.
                ErrorePenalizzazione.SetActive(scubaDive.mnStartSpeedFactorAlarmStatus == 1);
                pnlErroreAlgoritmo.SetActive(scubaDive.mnStopMode == 1 ||
                                                  scubaDive.mnDecoStopViolation == 1);
                ErrInizioImmersione.SetActive(scubaDive.mnStopMode == 1);
                ErrDuranteImmersione.SetActive(scubaDive.mnDecoStopViolation == 1);

                //Recupero i campi dal db e inizializzo l'algoritmo per calcolare la curva del tuffo
                string[] saPTissueStartSerialize = scubaDive.msPTissueStartSerialize.Split(';');
                var oPTissueStart = new Collection<double>();

                for (int i = 0; i < saPTissueStartSerialize.Length; i++)
                {
                    double iTemp = double.Parse(saPTissueStartSerialize[i].Replace(",", "."),
                        CultureInfo.InvariantCulture);
                    iTemp = iTemp / 16d;
                    oPTissueStart.Add(iTemp);
                }

                var algoSetup = new AlgoSetup
                {
                    //Parametri di Base
                    UmSystem =
                        (ApplicationPreference.mnUM == (int)UmSystemType.MetricSystem)
                            ? AlgoUmSystemType.MetricSystem
                            : AlgoUmSystemType.ImperialSystem,
                    Altitude = (LvlAltitude)scubaDive.mnLvlAltitudine,
                    SafetyFactor = (LvlSafetyFactor)scubaDive.mnLvlSafetyFactor,

                    //Parametri di sistema
                    DeepStopEnabled = scubaDive.mnDeepStopEnabled == 1,
                    SurfaceTime = TimeSpan.FromTicks(scubaDive.mnSurfaceTimeTicks),
                    Rgbm_Enne = scubaDive.mnRgbm_Enne,

                    MaxPressurePrevDive = scubaDive.mnPMaxPrecedente, //LastPressureHPa
                    StartPressureN2 = oPTissueStart,
                    SpeedFactorPenalization =
                        scubaDive.mnStartSpeedFactorAlarmStatus == 1 //HypepModAlarm e RapidAscentAlarm
                            ? true
                            : false
                };

                this._MixPercOssigeno = scubaDive.msMixPercOssigenoSerialize.Split(';');
                this._MixPPO2Max = scubaDive.msMixPPO2MaxSerialize.Split(';');

                // Gas 1 is always added, while gases 2 and 3 are added only when the dive record's
                // own type is 1. Missing or non-numeric parts make the parse throw outside the try
                // below.
                algoSetup.GasMixAviable
                    .Add(new MixGas(
                        int.Parse(this._MixPercOssigeno[0]),
                        float.Parse(this._MixPPO2Max[0]))
                        );

                if (scubaDive.mnDiveType == 1)
                {
                    algoSetup.GasMixAviable
                        .Add(new MixGas(
                            int.Parse(this._MixPercOssigeno[1]),
                            float.Parse(this._MixPPO2Max[1]))
                            );

                    algoSetup.GasMixAviable
                        .Add(new MixGas(
                            int.Parse(this._MixPercOssigeno[2]),
                            float.Parse(this._MixPPO2Max[2]))
                            );
                }

                // The first point uses the algorithm's state before any update together with row
                // 0's depth and temperature, so every later point sits one index after its row.
                var algo = new AlgoManager(algoSetup);
                var algostatus = algo.GetStatus();
                var umSystem = ApplicationPreference.mnUM == (int)UmSystemType.MetricSystem
                    ? UmSystemType.MetricSystem
                    : UmSystemType.ImperialSystem;
                var scubaSimulatedProfilePointViewModel =
                    new ScubaSimulatedProfilePointViewModel(
                        (int)(float.Parse(this._dtDetails[0]["Depth"].ToString()) * 10),
                        float.Parse(this._dtDetails[0]["Temperature"].ToString()),
                        algostatus.DiveTime,
                        umSystem,
                        algostatus);

                profilePoints.Add(scubaSimulatedProfilePointViewModel);

                foreach (DataRow r in _dtDetails.Rows)
                {
                    try
                    {
                        if (r != null)
                        {
                            // Each row feeds the algorithm its time from TimeTicks, its depth
                            // times 10 truncated to an int (18.47 becomes 184), and its gas
                            // number.
                            var result = algo.AlgoUpdate(TimeSpan.FromTicks(long.Parse(r["TimeTicks"].ToString())),
                                (int)(float.Parse(r["Depth"].ToString()) * 10),
                                int.Parse(r["GasInUse"].ToString()));

                            scubaSimulatedProfilePointViewModel = new ScubaSimulatedProfilePointViewModel(
                                (int)(float.Parse(r["Depth"].ToString()) * 10),
                                float.Parse(r["Temperature"].ToString()),
                                result.DiveTime,
                                umSystem,
                                result);

                            profilePoints.Add(scubaSimulatedProfilePointViewModel);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("Errore Algoritmo: " + ex.Message);
                        Debug.Log(algo.ToString());
                        profilePoints = new List<ScubaSimulatedProfilePointViewModel>();
                        pnlErroreAlgoritmo.SetActive(true);
                        ErrInizioImmersione.SetActive(true);
                        break;
                    }
                }

                //Controllo pressione massima per slidebar
                MaxTissuePressure = 0;
                foreach (var point in profilePoints)
                {
                    var maxTissuePressure =
                        point.TissueValue.Max(t => t.TissuePressure / 1000d);
                    MaxTissuePressure = MaxTissuePressure < maxTissuePressure
                        ? maxTissuePressure
                        : MaxTissuePressure;
                }
            }
            return profilePoints;
        }

        /// <summary>
        /// Builds comma-separated objects without enclosing brackets. The first object carries the
        /// scale and a dummy field, followed by one object per tissue with its pressure divided by
        /// 1000 and formatted to two decimals.
        /// </summary>
        private string getTissueValues(int indexPoint)
        {
            var builder = new StringBuilder();
            int numeroTessuto = 1;
            string pressione = null;
            builder.Append("{\"maxtissuevalue\": \"" +
                        this.MaxTissuePressure.ToString("N2").Replace(",", ".") +
                        "\",\"dummy\": 0},");

            foreach (var ts in this._profilePointsArray[indexPoint].TissueValue)
            {
                double dPressureToPrint = double.Parse((ts.TissuePressure / 1000d).ToString());

                if (pressione == null)
                {
                    pressione = dPressureToPrint.ToString("N2");
                }

                pressione = dPressureToPrint.ToString("N2");
                // The category is "0" followed by the tissue number, so tissue 1 gives "01" and
                // tissue 12 gives "012".
                builder.Append("{\"category\": \"0" + numeroTessuto + "\",\"column-1\": " +
                               dPressureToPrint.ToString("N2").Replace(",", ".") + "},");
                numeroTessuto++;
            }

            // Drops the trailing comma left by the last object; when there are no tissues, it
            // drops the comma after the scale object.
            builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }
    }
}
