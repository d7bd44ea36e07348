/*
 * Sends SaveData to PanelImpostaUMDevice, then deactivates that panel and both background panels
 * in the same call.
 */
using UnityEngine;

namespace Evbetro
{
	public class SaveUMDevice : MonoBehaviour
	{
		public GameObject PanelImpostaUMDevice;

		public GameObject PanelBkg1;

		public GameObject PanelBkg2;

		public void saveDataUm()
		{
			PanelImpostaUMDevice.SendMessage("SaveData");
			PanelImpostaUMDevice.SetActive(value: false);
			PanelBkg1.SetActive(value: false);
			PanelBkg2.SetActive(value: false);
		}
	}
}
