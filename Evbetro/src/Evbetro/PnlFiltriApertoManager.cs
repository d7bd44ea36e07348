/*
 * Holds the dive-list filter values and keeps them in step with the filter panel's widgets. Awake
 * caches the ScrollerController, the GUIManager and the panel's child objects by scene path.
 * Start, which Unity runs after Awake, seeds the filters: both dates from the two calendars, an
 * empty diver name, site index 0 and all four dive types on. ApplicaFiltriClick copies the widgets
 * into the public fields, and RimuoviFiltriClick resets fields and widgets together; both then
 * send Reload to the ScrollerController. The calendar handlers update only the date fields, so a
 * date change shows at the next Reload.
 */
using UnityEngine;
using UnityEngine.UI;
using Paroxe.SuperCalendar;
using Dalsavex.Data;
using System;

namespace Evbetro
{
    public class PnlFiltriApertoManager : MonoBehaviour
    {
        /// <summary>
        /// Child objects of PnlFiltriAperto, looked up by path in Awake; the four check objects
        /// carry the Toggle components that feed diveTypes.
        /// </summary>
        GameObject _nomeSubacqueo;
        GameObject _dropdownSito;
        GameObject _checkAir;
        GameObject _checkNitrox;
        GameObject _checkFree;
        GameObject _checkGauge;

        private ScrollerController _sc;
        private GUIManager _gm;
        
        /// <summary>
        /// Nullable range bounds, set from the calendars in Start and in their change handlers, and
        /// to fixed values in RimuoviFiltriClick.
        /// </summary>
        public DateTime? data_da;
        public DateTime? data_a;
        public string nomeSubacqueo;
        /// <summary>
        /// Index of the selected dropdown option, not a value read from the site rows; 0 means the
        /// first option.
        /// </summary>
        public int idSitoImmersione;
        
        //filtro per array di bool per TIPO IMMERSIONE
        public bool[] diveTypes  = new bool[4];

        void Start()
        {
            // A fresh array, so earlier contents are dropped; all four slots start true, the same
            // state RimuoviFiltriClick restores.
            diveTypes = new bool[4];
            // GameObject.Find only returns active objects, so both calendars must be active when
            // Start runs, or these lines throw on a null result.
            data_da = GameObject.Find("PnlFiltriAperto/Calendar").GetComponent<Calendar>().DateTime;
            data_a = GameObject.Find("PnlFiltriAperto/Calendar2").GetComponent<Calendar>().DateTime;

            nomeSubacqueo = "";
            idSitoImmersione = 0;

            diveTypes[0] = true;
            diveTypes[1] = true;
            diveTypes[2] = true;
            diveTypes[3] = true;
        }

        /// <summary>
        /// Runs before Start, so the cached references exist by the time Start and the click
        /// handlers use them.
        /// </summary>
        void Awake()
        {
            //controller per la lista
            _sc = GameObject.Find("ScrollerController").GetComponent<ScrollerController>();
            _gm = GameObject.Find("AppManager").GetComponent<GUIManager>();

            _nomeSubacqueo = GameObject.Find("PnlFiltriAperto/nomeSubacqueo");
            _dropdownSito = GameObject.Find("PnlFiltriAperto/DropdownPuntoImmersione");
            _checkAir = GameObject.Find("PnlFiltriAperto/FlagTipoAria");
            _checkNitrox = GameObject.Find("PnlFiltriAperto/FlagTipoNitrox");
            _checkFree = GameObject.Find("PnlFiltriAperto/FlagTipoApnea");
            _checkGauge = GameObject.Find("PnlFiltriAperto/FlagTipoGauge");
        }

        void fillDropdown()
        {
            //faccio il fill del dropdown per i siti immersione
            Dropdown _dd = GameObject.Find("DropdownPuntoImmersione").GetComponent<Dropdown>();
            _dd.options.Clear();

            // One option per row of Globals.DtSiti, in row order, showing that row's nome_sito
            // column.
            foreach (DataRow row in Globals.DtSiti.Rows)
            {
                _dd.options.Add(new Dropdown.OptionData() { text = row["nome_sito"].ToString() });
            }
            //workaround bug unity che non aggiorna dropdown
            _dd.value = 1;
            _dd.value = 0;
        }

        public void ApplicaFiltriClick()
        {

            //nomeSubacqueo
            nomeSubacqueo = _nomeSubacqueo.GetComponent<InputField>().text;

            //idSitoImmersione
            idSitoImmersione = _dropdownSito.GetComponent<Dropdown>().value;

            // Each toggle's isOn is copied straight into its slot: _checkAir to 0, _checkNitrox to
            // 1, _checkFree to 2, _checkGauge to 3.
            if (_checkAir.GetComponent<Toggle>().isOn)
            {
                diveTypes[0] = true;
            } else {
                diveTypes[0] = false;
            }
            if (_checkNitrox.GetComponent<Toggle>().isOn)
            {
                diveTypes[1] = true;
            } else {
                diveTypes[1] = false;
            }
            if (_checkFree.GetComponent<Toggle>().isOn)
            {
                diveTypes[2] = true;
            } else {
                diveTypes[2] = false;
            }
            if (_checkGauge.GetComponent<Toggle>().isOn)
            {
                diveTypes[3] = true;
            } else {
                diveTypes[3] = false;
            }

            // SendMessage calls a method named Reload on every MonoBehaviour of the
            // ScrollerController's GameObject; with the default option Unity logs an error if none
            // has it.
            _sc.SendMessage("Reload");
            
        }

        public void RimuoviFiltriClick()
        {
            // The lower bound is the fixed date in the code; the upper bound is today at midnight,
            // built from year, month and day so the time of day is dropped.
            data_da = new DateTime(2017,1,1);
            data_a = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            
            nomeSubacqueo = "";
            
            idSitoImmersione = 0;
            
            diveTypes[0] = true;
            diveTypes[1] = true;
            diveTypes[2] = true;
            diveTypes[3] = true;
            
            // Widgets are reset to match the fields, so a later ApplicaFiltriClick reads back the
            // same cleared state.
            _nomeSubacqueo.GetComponent<InputField>().text = "";
            _dropdownSito.GetComponent<Dropdown>().value = 0;
            _checkAir.GetComponent<Toggle>().isOn = true;
            _checkNitrox.GetComponent<Toggle>().isOn = true;
            _checkFree.GetComponent<Toggle>().isOn = true;
            _checkGauge.GetComponent<Toggle>().isOn = true;
            
            _sc.SendMessage("Reload");
            // Closes the panel through GUIManager, passing the close button found by path.
            _gm.OpenCloseFilter(GameObject.Find("PnlFiltriAperto/btnChiudiFiltri"));
            
        }

        public void OnCalendarDateChanged()
        {

            // Calendar.Current is read when the event fires rather than the calendar found in
            // Start; this handler sets only the lower bound.
            data_da = Calendar.Current.DateTime;
        }

        //onCalendarDateChanged per calendar2
        public void OnCalendarDateChanged2()
        {

            // Same as the handler above, for the upper bound data_a.
            data_a = Calendar.Current.DateTime;
        }
    }
}
