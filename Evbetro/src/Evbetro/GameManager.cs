/*
 * Holds the scene's tab, navigation and button references and tracks which tab and bottom
 * navigation entry are active, forwarding each change to GuiManager. Inizializza must run once to
 * set the starting state: first tab, general navigation, filters closed, and the device and
 * connection icons in their disconnected state.
 */
using System.IO.Ports;
using UnityEngine;
using UnityEngine.UI;

namespace Evbetro {
	public class GameManager : MonoBehaviour {
		public GUIManager GuiManager;

		public GameObject Tab1;
		public GameObject Tab2;
		public GameObject Tab3;
		public GameObject NavGenerale;
		public GameObject NavPuntoImmersione;
		public GameObject NavImpostazioni;
		public GameObject NavNote;
		public GameObject BtnChiudiFiltri;
		public GameObject BtnApriFiltri;
		public GameObject BtnSincronizza;
		public GameObject BtnChiudiSincronizza;
		public GameObject BtnDataOra;
		public GameObject BtnChiudiDataOra;
		public GameObject BtnCambiaNome;
		public GameObject BtnChiudiCambiaNome;
		public GameObject BtnFormatoOra;
		public GameObject BtnChiudiFormatoOra;
		public GameObject BtnImpostaUM;
		public GameObject BtnChiudiImpostaUM_Device;
		public GameObject BtnSosteProfonde;
		public GameObject BtnChiudiSosteProfonde;
		public GameObject BtnImpostaLingua;
		public GameObject BtnChiudiImpostaLingua;
		public GameObject BtnImpostaUMImperiali;
		public GameObject BtnChiudiImpostaUM_PC;
		public GameObject BtnSubacquei;
		public GameObject BtnChiudiSubacquei;
		public GameObject BtnAggiungiSub;
		public GameObject BtnChiudiAggiungiSub;
		public GameObject BtnLocalita;
		public GameObject BtnChiudiLocalita;
		public GameObject BtnAggiungiLoc;
		public GameObject BtnChiudiAggiungiLoc;
		public GameObject BtnSiti;
		public GameObject BtnChiudiSiti;
		public GameObject BtnAggiungiSito;
		public GameObject BtnChiudiAggiungiSito;

		/// <summary>
		/// Current selections; set first in Inizializza and replaced by changeTAB and
		/// changeBottomNav.
		/// </summary>
		private GameObject _activeTAB;
		private GameObject _activeBottomNav;
		private DropdownDeviceManager _ddm;

		public void Inizializza() {
			//init the tabs
			_activeTAB = Tab1;
			_activeBottomNav = NavGenerale;
			
			GuiManager.SetTabActive(_activeTAB);
			GuiManager.SetBottomNavActive(_activeBottomNav);
			
			GuiManager.OpenCloseFilter(BtnChiudiFiltri);
			
			// GameObject.Find only returns active objects, so these icons must be active when this
			// runs; the ones hidden here can no longer be found by name afterwards.
			GameObject.Find("IconaDeviceDisconnesso").SetActive(true);
			GameObject.Find("IconaDeviceConnesso").SetActive(false);
			GameObject.Find("IconaConnessioneKO").SetActive(true);
			GameObject.Find("IconaConnessioneOK").SetActive(false);

		}
		
		/// <summary>
		/// Only the stored reference changes here; what becomes visible is left to GuiManager.
		/// </summary>
		public void changeTAB(GameObject GO) {
			_activeTAB = GO;
			GuiManager.SetTabActive(_activeTAB);
		}
		
		/// <summary>
		/// Same pattern as changeTAB, for the bottom navigation bar.
		/// </summary>
		public void changeBottomNav(GameObject GO) {
			_activeBottomNav = GO;
			GuiManager.SetBottomNavActive(_activeBottomNav);
		}
	}
}
