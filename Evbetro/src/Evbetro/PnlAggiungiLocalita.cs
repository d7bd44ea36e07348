using Evbetro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Evbetro
{
public class PnlAggiungiLocalita : MonoBehaviour
{
    public GameObject InputFieldNomeLocalita;

    public GUIManager GuiManager;

    public void SaveData()
    {
        Localita localita = new Localita(Globals.Db);
        int id = System.Convert.ToInt32(GameObject.Find("PanelListaLocalita/SelectedID").GetComponent<Text>().text);
        if (id != 0)
        {
            localita = new Localita(id, Globals.Db);
        }

        localita.msnome_localita = InputFieldNomeLocalita.GetComponent<InputField>().text;

        localita.Save();

        InputFieldNomeLocalita.GetComponent<InputField>().text = "";
        GameObject.Find("PanelListaLocalita/SelectedID").GetComponent<Text>().text = "0";

        GuiManager.PanelConferma.SetActive(true);
    }
}
}
