/*
 * Confirms PanelFormatoOra by sending it SaveData, then hides the object found by that name and
 * both background panels.
 */
using UnityEngine;

namespace Evbetro
{
	public class SaveFormatoOra : MonoBehaviour
	{
		public GameObject PanelFormatoOra;

		public GameObject PanelBkg1;

		public GameObject PanelBkg2;

		public void saveData()
		{
			PanelFormatoOra.SendMessage("SaveData");
			GameObject.Find("PanelFormatoOra").SetActive(value: false);
			PanelBkg1.SetActive(value: false);
			PanelBkg2.SetActive(value: false);
		}
	}
}
