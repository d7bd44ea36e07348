/*
 * Sends SaveData to PanelAggiungiLocalita, then deactivates it and both background panels, so the
 * panels close whatever the save did.
 */
using UnityEngine;

namespace Evbetro
{
	public class SaveLocalita : MonoBehaviour
	{
		public GameObject PanelAggiungiLocalita;

		public GameObject PanelBkg1;

		public GameObject PanelBkg2;

		public void saveDataLocalita()
		{
			PanelAggiungiLocalita.SendMessage("SaveData");
			PanelAggiungiLocalita.SetActive(value: false);
			PanelBkg1.SetActive(value: false);
			PanelBkg2.SetActive(value: false);
		}
	}
}
