/*
 * Sends SaveData to PanelAggiungiSub, then deactivates that panel and both background panels in
 * the same call.
 */
using UnityEngine;

namespace Evbetro
{
	public class SaveSub : MonoBehaviour
	{
		public GameObject PanelAggiungiSub;

		public GameObject PanelBkg1;

		public GameObject PanelBkg2;

		public void saveDataSub()
		{
			PanelAggiungiSub.SendMessage("SaveData");
			PanelAggiungiSub.SetActive(value: false);
			PanelBkg1.SetActive(value: false);
			PanelBkg2.SetActive(value: false);
		}
	}
}
