/*
 * Saves a diver entered in the add-diver panel. The SelectedID text under PanelListaSubacquei
 * chooses between a new record ("0") and editing an existing one. After saving, the form is
 * cleared, the diver and dive caches are rebuilt and the diver table and scroller are told to
 * reload. SelectedID is forced to "0" on wake-up and again on start, so the panel opens in create
 * mode.
 */
using Evbetro;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Subacqueo = Evbetro.Data.Subacqueo;

namespace Evbetro
{
public class PnlAggiungiSub : MonoBehaviour
{
    public GameObject InputFieldNomeSub;
    public GameObject InputFieldCognomeSub;
    public GameObject InputFieldDanID;
    public GameObject InputFieldDanPass;
    public GUIManager GuiManager;

    // Start is called before the first frame update
    private void Start()
    {
        // Awake already set this, and Start sets it again after all objects have woken.
        GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = "0";
    }

    private void Awake()
    {
        GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = "0";
    }


    public void SaveData()
    {
        string NomeSub = InputFieldNomeSub.GetComponent<InputField>().text;
        string CognomeSub = InputFieldCognomeSub.GetComponent<InputField>().text;
        string DanID = InputFieldDanID.GetComponent<InputField>().text;
        string DanPass = InputFieldDanPass.GetComponent<InputField>().text;


        Subacqueo subacqueo = new Subacqueo(Globals.Db);
        // Any value other than "0" loads that diver for editing; non-numeric text makes
        // Convert.ToInt32 throw before anything is saved.
        int id = System.Convert.ToInt32(GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text);
        if (id != 0)
        {
            subacqueo = new Subacqueo(id, Globals.Db);
        }

        subacqueo.msnome = NomeSub;

        subacqueo.mscognome = CognomeSub;

        subacqueo.msDan_ID = DanID;

        subacqueo.msDan_Password = DanPass;

        subacqueo.Save();

        // These fields are cleared by looking up scene objects by name rather than through the
        // public fields above, so the scene objects must carry exactly these names.
        GameObject.Find("InputFieldNomeSub").GetComponent<InputField>().text = "";
        GameObject.Find("InputFieldCognomeSub").GetComponent<InputField>().text = "";
        GameObject.Find("InputFieldDanID").GetComponent<InputField>().text = "";
        GameObject.Find("InputFieldDanPassword").GetComponent<InputField>().text = "";
        GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = "0";

        // The cache is refilled before it is serialized and sent to AppManager below, so these two
        // steps must stay in this order.
        Subacqueo.fillSubacquei();

        Data.FreeDive.fillFreeDive();
        Data.GaugeDive.fillGaugeDive();
        Data.ScubaDive.fillScubaDive();

        GameObject.Find("AppManager").SendMessage("SetupTableSub", JsonConvert.SerializeObject(Globals.DtSubacquei));
        GameObject.Find("ScrollerController").SendMessage("Reload");
        GuiManager.PanelConferma.SetActive(true);

    }
}
}
