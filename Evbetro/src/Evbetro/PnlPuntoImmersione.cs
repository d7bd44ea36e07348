/*
 * Fills the weather, visibility and current dropdowns with condition names in the current UI
 * language. The names come from database tables that hold one column per language. Awake caches
 * the three Dropdowns and fills them once. FillDropdown is public so that a language change can
 * refill them, as PnlImpostaLingua.SaveData does.
 */
using System;
using System.Text.RegularExpressions;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using Evbetro.Data;
using Dalsavex.Data;
using UnityEngine;
using UnityEngine.UI;


namespace Evbetro
{
    public class PnlPuntoImmersione : MonoBehaviour
    {
        public GameObject SelectMeteo;
        public GameObject SelectVisibilita;
        public GameObject SelectCorrente;

        private Dropdown _SelectMeteo;
        private Dropdown _SelectVisibilita;
        private Dropdown _SelectCorrente;

        void Awake()
        {
            // Imposto il Dropdown in variabile globale
            _SelectMeteo = SelectMeteo.GetComponent<Dropdown>();
            _SelectVisibilita = SelectVisibilita.GetComponent<Dropdown>();
            _SelectCorrente = SelectCorrente.GetComponent<Dropdown>();

            FillDropdown();
        }

        public void FillDropdown()
        {
            // The null checks let a panel that lacks one Dropdown still fill the others.
            if (_SelectMeteo != null) if (_SelectMeteo.options.Count > 0) _SelectMeteo.ClearOptions();
            if (_SelectVisibilita != null) if (_SelectVisibilita.options.Count > 0) _SelectVisibilita.ClearOptions();
            if (_SelectCorrente != null) if (_SelectCorrente.options.Count > 0) _SelectCorrente.ClearOptions();

            // The column name is the part of LocalizationManager.CurrentLanguage before its first
            // space.
            string lang = I2.Loc.LocalizationManager.CurrentLanguage.ToString().Substring(0, I2.Loc.LocalizationManager.CurrentLanguage.ToString().IndexOf(" "));
            // The name is inserted into the SQL text, so anything other than letters, digits and
            // underscores stops here, leaving the dropdowns cleared and empty.
            if (!Regex.IsMatch(lang, "^[A-Za-z0-9_]+$")) return;

            // Avvio connessione al DB
            Globals.Db.Open();
            // Each query orders by ID, so option index i is the i-th condition by ID.
            var tableMeteo = Globals.Db.GetDataTable("SELECT " + lang + " FROM WeatherCondition ORDER BY ID");
            var tableVisibility = Globals.Db.GetDataTable("SELECT " + lang + " FROM VisibilityCondition ORDER BY ID");
            var tableCurrent = Globals.Db.GetDataTable("SELECT " + lang + " FROM CurrentCondition ORDER BY ID");
            Globals.Db.Close();

            for (int i = 0; i < tableMeteo.Rows.Count; i++)
            {
                Dropdown.OptionData row = new Dropdown.OptionData();

                row.text = tableMeteo[i][lang].ToString();

                if (_SelectMeteo != null) _SelectMeteo.options.Add(row);
            }

            for (int i = 0; i < tableVisibility.Rows.Count; i++)
            {
                Dropdown.OptionData row = new Dropdown.OptionData();

                row.text = tableVisibility[i][lang].ToString();

                if (_SelectVisibilita != null) _SelectVisibilita.options.Add(row);

            }

            for (int i = 0; i < tableCurrent.Rows.Count; i++)
            {
                Dropdown.OptionData row = new Dropdown.OptionData();

                row.text = tableCurrent[i][lang].ToString();

                if (_SelectCorrente != null) _SelectCorrente.options.Add(row);
            }
        }
    }
}
