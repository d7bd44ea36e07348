/*
 * Chooses the app's own display unit system, apart from the device. Awake sets the two toggles
 * from the stored preference, setUM records a choice, and SaveData writes it to config record 1
 * and to the global preferences.
 */
using System;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using Evbetro.Data;
using UnityEngine;
using UnityEngine.UI;
using Evbetro.Converter;

namespace Evbetro
{
    public class PnlImpostaUM : MonoBehaviour
    {
        public GameObject ToggleMetriche;
        public GameObject ToggleImperiali;
		public GUIManager GuiManager;
		
		UmSystemType _um;

        void Awake()
        {
            _um = (UmSystemType)Globals.ApplicationPreference.mnUM;
			
			try
            {
				// Only MetricSystem selects the metric toggle; every other stored value selects
				// imperial.
				if (_um == UmSystemType.MetricSystem)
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
			
            catch (Exception)
            {
				
            }
        }

        public void setUM(int um)
        {
            // The int from the UI is cast without a range check; any value other than MetricSystem
            // shows as imperial next time Awake runs.
            _um = (UmSystemType)um;
        }

        public void SaveData()
        {
            var ccImpostaUM = new ConfigEvbetroUCI(1, Globals.Db);
            ccImpostaUM.mnUM = (int)_um;
            ccImpostaUM.Save();
            CelsiusToUMConverter.Reset();
            DmSwToUMConverter.Reset();
            //aggiorna anche variabile globale della UM
            Globals.ApplicationPreference.mnUM = (int)_um;

            GuiManager.PanelConferma.SetActive(true);
        }
    }
}
