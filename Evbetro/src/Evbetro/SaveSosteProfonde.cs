/*
 * Closes PanelSosteProfonde, found by name, opens the confirmation panel and hides both
 * backgrounds, without sending a save message.
 */
using UnityEngine;

namespace Evbetro
{
	public class SaveSosteProfonde : MonoBehaviour
	{
		public GUIManager GuiManager;

		public GameObject PanelBkg1;

		public GameObject PanelBkg2;

		public void saveData()
		{
			GameObject.Find("PanelSosteProfonde").SetActive(value: false);
			GuiManager.PanelConferma.SetActive(value: true);
			PanelBkg1.SetActive(value: false);
			PanelBkg2.SetActive(value: false);
		}
	}
}
