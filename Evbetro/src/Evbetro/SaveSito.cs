/*
 * Checks the site form before saving. A non-empty name is required, and the coordinates must be
 * either both empty or both numbers with an optional comma fraction. Valid input sends SaveData,
 * closes the panels and refreshes the open filter dropdown; invalid input turns each bad
 * coordinate label red.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace Evbetro
{
	public class SaveSito : MonoBehaviour
	{
		public GameObject PanelAggiungiSito;

		public GameObject PnlFiltriAperto;

		public GameObject PanelBkg1;

		public GameObject PanelBkg2;

		public void SaveDataSito()
		{
			// Dots become commas, so "45.123" is checked as "45,123" and both decimal styles pass
			// the same pattern.
			string latitudine = PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLatitudine.GetComponent<UnityEngine.UI.InputField>().text.Replace(".", ",");
			string longitudine = PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLongitudine.GetComponent<UnityEngine.UI.InputField>().text.Replace(".", ",");
			string nomeSito = PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputFieldNomeSito.GetComponent<UnityEngine.UI.InputField>().text;
			// Labels go back to grey first, so a red mark from an earlier failed attempt is
			// cleared.
			PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLatitudineText.GetComponent<UnityEngine.UI.Text>().color = new Color32(50, 50, 50, byte.MaxValue);
			PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLongitudineText.GetComponent<UnityEngine.UI.Text>().color = new Color32(50, 50, 50, byte.MaxValue);
			// The pattern accepts "12", "-12,5" and "0,25" but not "12," or ",5"; one empty
			// coordinate alongside a filled one is rejected.
			if ((string.IsNullOrEmpty(latitudine) && string.IsNullOrEmpty(longitudine) && nomeSito != "") || (Regex.IsMatch(latitudine, "^-?\\d+(\\,\\d+)?$", RegexOptions.IgnoreCase) && Regex.IsMatch(longitudine, "^-?\\d+(\\,\\d+)?$", RegexOptions.IgnoreCase) && nomeSito != ""))
			{
				PanelAggiungiSito.SendMessage("SaveData");
				PanelAggiungiSito.SetActive(value: false);
				PanelBkg1.SetActive(value: false);
				PanelBkg2.SetActive(value: false);
				// The dropdown is refreshed only when the filter panel is showing, so it lists the
				// new site.
				if (PnlFiltriAperto.activeSelf)
				{
					PnlFiltriAperto.SendMessage("fillDropdown");
				}
			}
			else
			{
				// Each label turns red only if its own text fails the pattern; an empty coordinate
				// fails it too.
				PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLatitudineText.GetComponent<UnityEngine.UI.Text>().color = ((!Regex.IsMatch(latitudine, "^-?\\d+(\\,\\d+)?$", RegexOptions.IgnoreCase)) ? new Color32(byte.MaxValue, 0, 0, byte.MaxValue) : new Color32(50, 50, 50, byte.MaxValue));
				PanelAggiungiSito.GetComponent<PnlAggiungiSito>().InputDataLongitudineText.GetComponent<UnityEngine.UI.Text>().color = ((!Regex.IsMatch(longitudine, "^-?\\d+(\\,\\d+)?$", RegexOptions.IgnoreCase)) ? new Color32(byte.MaxValue, 0, 0, byte.MaxValue) : new Color32(50, 50, 50, byte.MaxValue));
			}
		}
	}
}
