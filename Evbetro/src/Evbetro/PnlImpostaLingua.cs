using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using Evbetro.Data;
using UnityEngine;
using UnityEngine.UI;


namespace Evbetro
{
    public class PnlImpostaLingua : MonoBehaviour
    {
        public GameObject PnlPuntoImmersione;
        public GUIManager GuiManager;
        private int _idLingua;

        /// <summary>
        /// Ids 1 to 6 switch the localization language at once; any other id changes nothing here
        /// but is still kept and later saved by SaveData.
        /// </summary>
        public void setLingua(int idLingua)
        {
            this._idLingua = idLingua;
            switch (this._idLingua)
            {
                case 1:
                    //imposta la lingua italiana come current language
                    I2.Loc.LocalizationManager.CurrentLanguage = "Italian";
                    break;

                case 2:
                    //imposta la lingua inglese come current language
                    I2.Loc.LocalizationManager.CurrentLanguage = "English";
                    break;

                case 3:
                    //imposta la lingua francese come current language
                    I2.Loc.LocalizationManager.CurrentLanguage = "French";
                    break;

                case 4:
                    //imposta la lingua tedesca come current language
                    I2.Loc.LocalizationManager.CurrentLanguage = "German";
                    break;

                case 5:
                    //imposta la lingua spagnola come current language
                    I2.Loc.LocalizationManager.CurrentLanguage = "Spanish";
                    break;

                case 6:
                    //imposta la lingua cinese come current language
                    I2.Loc.LocalizationManager.CurrentLanguage = "Chinese";
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Persists the id from the last setLingua call, or 0 if it was never called, then refills
        /// the PnlPuntoImmersione dropdowns so their texts follow the new language.
        /// </summary>
        public void SaveData()
        {
            var ccImpostaLingua = new ConfigEvbetroUCI(1, Globals.Db);
            ccImpostaLingua.mnID_Lingua = _idLingua;
            ccImpostaLingua.Save();
            //aggiorna anche variabile globale della lingua
            Globals.ApplicationPreference.mnID_Lingua = _idLingua;

            //ri-fillo i dropdown delle condizioni di immersione per coerenza di lingua selezionata
            PnlPuntoImmersione.GetComponent<PnlPuntoImmersione>().FillDropdown();

            // The confirmation appears only after saving and refilling.
            GuiManager.PanelConferma.SetActive(true);
        }
    }
}
