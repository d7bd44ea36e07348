/*
 * Builds the grid tables for languages, divers and dive sites from JSON-serialized data tables and
 * handles clicks on their rows. Each row's uid is its index in the source table, so click handlers
 * look the row up again in the matching Globals table (DtLingue, DtSubacquei, DtSiti), which must
 * hold the same rows in the same order as the JSON used to build the grid. Clicking a diver or
 * site name opens its edit panel filled from the row; clicking the delete image removes the
 * record, refills the Globals table and rebuilds the grid.
 */
using Newtonsoft.Json;
using SLS.Widgets.Table;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Dalsavex.Data;

namespace Evbetro {
	public class TableManager : MonoBehaviour {
		// Elenco tabelle DataTable
		private Table tableLingue;
		private Table tableSub;
		private Table tableSiti;
		/// <summary>
		/// Image cells in the diver and site grids store the text "del", and this map, passed to
		/// Initialize, ties that key to spriteDelete.
		/// </summary>
		private Dictionary<string, Sprite> spriteDict = new Dictionary<string, Sprite>();
		public Sprite spriteDelete;
		public GameObject PnlAggiungiSubacqueo;
		public GameObject PnlAggiungiSito;

		private PnlAggiungiSito addsit;

		private void Start() {
		    spriteDict.Clear();
		    spriteDict.Add("del", spriteDelete);
		}


		/// <summary>
		/// Rebuilds the language grid with one text column, then selects the language saved in the
		/// configuration row with ID 1.
		/// </summary>
		private void SetupTableLingue(string dt) {
			Dalsavex.Data.DataTable dtbl = JsonConvert.DeserializeObject<Dalsavex.Data.DataTable>(dt);
			tableLingue = GameObject.Find("GrigliaLingue").GetComponent<Table>();
			tableLingue.ResetTable();
			tableLingue.AddTextColumn(LocalizationManager.GetTranslation("TitoloLingue"), null).horAlignment = Column.HorAlignment.LEFT;
			tableLingue.Initialize(onLinguaSelectedWithCol, null, false, null);

			if (dtbl.Rows.Count > 0) {
				for (int i = 0; i < dtbl.Rows.Count; i++) {
					Datum datum = Datum.Body(i.ToString());
					string row = dtbl.Rows[i]["lingua"].ToString();
					datum.elements.Add(row);

					tableLingue.data.Add(datum);
				}
			}
			tableLingue.StartRenderEngine();
			Globals.Db.Open();
			Dalsavex.Data.DataRow config = Globals.Db.GetDataRow("SELECT ID_Lingua FROM ConfigEvbetroUCI WHERE ID = 1");
			Globals.Db.Close();
			// Assumes language IDs start at 1 and follow row order: ID_Lingua 3 selects row index
			// 2.
			GameObject.Find("GrigliaLingue").GetComponent<Table>().SetSelected(0, (Convert.ToInt32(config["ID_Lingua"].ToString()) - 1));
			// Tells the language panel the saved ID, the same message sent when a row is clicked.
			GameObject.Find("PanelImpostaLingua").SendMessage("setLingua", Convert.ToInt32(config["ID_Lingua"].ToString()));
		}


		private void SetupTableSub(string dt) {
			Dalsavex.Data.DataTable dtbl = JsonConvert.DeserializeObject<Dalsavex.Data.DataTable>(dt);

			tableSub = GameObject.Find("GrigliaSub").GetComponent<Table>();
			tableSub.ResetTable();
			tableSub.AddTextColumn("Nome Subacqueo", null).horAlignment = Column.HorAlignment.LEFT;
			tableSub.AddImageColumn(null, null, 20, 20).horAlignment = Column.HorAlignment.CENTER;
			tableSub.Initialize(onSubSelectedWithCol, spriteDict, false, null);

			if (dtbl.Rows.Count > 0) {
				for (int i = 0; i < dtbl.Rows.Count; i++) {
					Datum datum = Datum.Body(i.ToString());
					string row = dtbl.Rows[i]["nome"].ToString();
					datum.elements.Add(row);
					// Second cell holds the sprite key for the image column; clicking it arrives
					// as column index 1.
					datum.elements.Add("del");
					tableSub.data.Add(datum);
				}
			}

			tableSub.StartRenderEngine();
		}

		private void SetupTableSiti(string dt) {
			Dalsavex.Data.DataTable dtbl = JsonConvert.DeserializeObject<Dalsavex.Data.DataTable>(dt);

			tableSiti = GameObject.Find("GrigliaSiti").GetComponent<Table>();
			tableSiti.ResetTable();
			tableSiti.AddTextColumn("-----", null).horAlignment = Column.HorAlignment.LEFT;
			tableSiti.AddImageColumn(null, null, 20, 20).horAlignment = Column.HorAlignment.CENTER;
			tableSiti.Initialize(onSitoSelectedWithCol, spriteDict, false, null);

			if (dtbl.Rows.Count > 0) {
				for (int i = 0; i < dtbl.Rows.Count; i++) {
					
					// Row 0 is left out of the grid, but uids still use i, so uid 3 still points
					// at DtSiti row 3.
					if (i > 0) {
						Datum datum = Datum.Body(i.ToString());
						string row = dtbl.Rows[i]["nome_sito"].ToString();
						datum.elements.Add(row);
						datum.elements.Add("del");
						tableSiti.data.Add(datum);
					}
				}
			}

			tableSiti.StartRenderEngine();
		}


		/// <summary>
		/// Only the row matters here; a click on any column sends that language's ID to the
		/// language panel.
		/// </summary>
		private void onLinguaSelectedWithCol(Datum datum, Column column) {
			if (column != null) {
				string colIdx = column.idx.ToString();
				Dalsavex.Data.DataRow row = Globals.DtLingue[int.Parse(datum.uid)];
				GameObject.Find("PanelImpostaLingua").SendMessage("setLingua", Convert.ToInt32(row["ID"].ToString()));
			}
		}

		private void onSubSelectedWithCol(Datum datum, Column column) {
			string colIdx = "-1";

			if (column != null) {
				colIdx = column.idx.ToString();
				Dalsavex.Data.DataRow row = Globals.DtSubacquei[int.Parse(datum.uid)];
				Evbetro.Data.Subacqueo subacqueo = new Evbetro.Data.Subacqueo(int.Parse(row["ID"].ToString()), Globals.Db);

				// A row with ID 0 is never edited or deleted.
				if (int.Parse(row["ID"].ToString()) != 0) {

					if (int.Parse(colIdx) == 1) {
						//Delete
						subacqueo.Delete();
						Evbetro.Data.Subacqueo.fillSubacquei();
						// The grid is rebuilt from the refilled table so uids match the new row
						// order.
						SetupTableSub(JsonConvert.SerializeObject(Globals.DtSubacquei));

					} else if (int.Parse(colIdx) == 0) {
						//Update
						PnlAggiungiSubacqueo.SetActive(true);
						GameObject.Find("InputFieldNomeSub").GetComponent<InputField>().text = row["nome"].ToString();
						GameObject.Find("InputFieldCognomeSub").GetComponent<InputField>().text = row["cognome"].ToString();
						GameObject.Find("InputFieldDanID").GetComponent<InputField>().text = row["Dan_ID"].ToString();
						GameObject.Find("InputFieldDanPassword").GetComponent<InputField>().text = row["Dan_Password"].ToString();
						// The SelectedID text keeps which record the edit panel is working on.
						GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = row["ID"].ToString();
					}
				}
			}
		}


		private void onSitoSelectedWithCol(Datum datum, Column column) {
			string colIdx = "-1";

			if (column != null) {
				colIdx = column.idx.ToString();
				Dalsavex.Data.DataRow row = Globals.DtSiti[Convert.ToInt32(datum.uid)];
				// The model is built before the ID check, and its mnID is the value used by the
				// updates below.
				Evbetro.Data.Sito model = new Evbetro.Data.Sito(int.Parse(row["ID"].ToString()), Globals.Db);

				if (int.Parse(row["ID"].ToString()) != 0) {

					if (int.Parse(colIdx) == 1) {
						Globals.Db.Open();
                        // Dives that point at this site are moved to ID_Sito 0 before the site is
                        // deleted, so no dive keeps the removed ID.
                        Globals.Db.ExecuteNonQuery("UPDATE FreeDive SET ID_Sito=0 WHERE ID_Sito=" + model.mnID);
                        Globals.Db.ExecuteNonQuery("UPDATE GaugeDive SET ID_Sito=0 WHERE ID_Sito=" + model.mnID);
						Globals.Db.ExecuteNonQuery("UPDATE ScubaDive SET ID_Sito=0 WHERE ID_Sito=" + model.mnID);
						Globals.Db.Close();

						//Delete
						model.Delete();
						Evbetro.Data.Sito.fillSiti();
						SetupTableSiti (JsonConvert.SerializeObject(Globals.DtSiti));
					} else if (int.Parse(colIdx) == 0) {
						//Update
						PnlAggiungiSito.SetActive(true);
						GameObject.Find("PanelListaSiti/SelectedID").GetComponent<Text>().text = row["ID"].ToString();
						GameObject.Find("InputFieldNomeSito").GetComponent<InputField>().text = row["nome_sito"].ToString();
						GameObject.Find("InputDataLatitudine").GetComponent<InputField>().text = row["latitudine"].ToString();
						GameObject.Find("InputDataLongitudine").GetComponent<InputField>().text = row["longitudine"].ToString();
					}
				}
			}

		}
	}
}
