/*
 * Sends SaveData to PanelImpostaUM, then deactivates that panel and both background panels in one
 * step.
 */
using UnityEngine;

namespace Evbetro
{
	public class SaveUM : MonoBehaviour
	{
		public GameObject PanelImpostaUM;

		public GameObject PanelBkg1;

		public GameObject PanelBkg2;

		public void saveDataUm()
		{
			PanelImpostaUM.SendMessage("SaveData");
			PanelImpostaUM.SetActive(value: false);
			PanelBkg1.SetActive(value: false);
			PanelBkg2.SetActive(value: false);
		}
	}
}
