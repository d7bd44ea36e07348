/*
 * Sends SaveData to PanelImpostaLingua, then deactivates that panel and both background panels in
 * the same call.
 */
using UnityEngine;

namespace Evbetro
{
	public class SaveLingua : MonoBehaviour
	{
		public GameObject PanelImpostaLingua;

		public GameObject PanelBkg1;

		public GameObject PanelBkg2;

		public void saveDataLingua()
		{
			PanelImpostaLingua.SendMessage("SaveData");
			PanelImpostaLingua.SetActive(value: false);
			PanelBkg1.SetActive(value: false);
			PanelBkg2.SetActive(value: false);
		}
	}
}
