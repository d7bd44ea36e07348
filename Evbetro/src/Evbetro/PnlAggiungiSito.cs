/*
 * Saves a dive site typed into the add-site panel. The site list's hidden SelectedID text decides
 * whether a new record is created or an existing one is updated. Afterwards the form is cleared,
 * the cached site and dive lists are rebuilt, and the site table and scroller are told to refresh
 * before the confirmation panel appears.
 */
using Evbetro;
using Evbetro.Data;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Evbetro
{
public class PnlAggiungiSito : MonoBehaviour
{
    public GameObject InputFieldNomeSito;
    public GameObject InputDataLatitudine;
    public GameObject InputDataLatitudineText;
    public GameObject InputDataLongitudine;
    public GameObject InputDataLongitudineText;

    public GUIManager GuiManager;

    private void Awake()
    {
        // The two label colours are set to dark grey only when the latitude field is active at
        // wake-up.
        if (InputDataLatitudine.activeSelf)
        {
            InputDataLatitudineText.GetComponent<Text>().color = new Color32(50, 50, 50, 255);
            InputDataLongitudineText.GetComponent<Text>().color = new Color32(50, 50, 50, 255);
        }
    }


    public void SaveData()
    {
        string NomeSito = InputFieldNomeSito.GetComponent<InputField>().text;
        // Decimal points are stored as commas, so "45.5" is saved as "45,5"; PnlBottom swaps them
        // back before parsing the coordinates.
        string DataLatitutine = InputDataLatitudine.GetComponent<InputField>().text.Replace(".", ",");
        string DataLongitudine = InputDataLongitudine.GetComponent<InputField>().text.Replace(".", ",");

        Sito sito = new Sito(Globals.Db);
        // SelectedID "0" means a new site, and any other number loads that site for editing.
        // Non-numeric text makes Convert.ToInt32 throw before anything is saved.
        int id = System.Convert.ToInt32(GameObject.Find("PanelListaSiti/SelectedID").GetComponent<Text>().text);
        if (id != 0)
        {
            sito = new Sito(id, Globals.Db);
        }

        sito.msnome_sito = NomeSito;
        sito.mslatitudine = DataLatitutine;
        sito.mslongitudine = DataLongitudine;

        sito.Save();

        InputFieldNomeSito.GetComponent<InputField>().text = "";
        // Resetting SelectedID to "0" makes the next save create a new site instead of overwriting
        // this one.
        GameObject.Find("PanelListaSiti/SelectedID").GetComponent<Text>().text = "0";
        InputDataLatitudine.GetComponent<InputField>().text = "";
        InputDataLongitudine.GetComponent<InputField>().text = "";

        // The three dive caches are rebuilt together with the site cache after every save.
        Data.Sito.fillSiti();
        Data.FreeDive.fillFreeDive();
        Data.GaugeDive.fillGaugeDive();
        Data.ScubaDive.fillScubaDive();

        GameObject.Find("AppManager").SendMessage("SetupTableSiti", JsonConvert.SerializeObject(Globals.DtSiti));
        GameObject.Find("ScrollerController").SendMessage("Reload");

        GuiManager.PanelConferma.SetActive(true);
    }
}
}
