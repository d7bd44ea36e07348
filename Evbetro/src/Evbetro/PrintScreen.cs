/*
 * Builds a one-page PDF report of the selected dive and opens it. print() picks unit suffixes,
 * makes sure the pdf and img folders exist, sets the output paths, zeroes the LightGraph
 * RectTransform offsets and starts the CreatePDF coroutine. CreatePDF reads the dive row and its
 * site from the database and fills a table from UI Text values and localized labels. It then
 * captures part of the screen to a JPG, adds that image to the page, writes the PDF and opens it
 * with the shell. Start must run before print, because the offsets it saves are what
 * NascondiGraficoChiaro puts back when CreatePDF ends.
 */
using I2.Loc;
using Dalsavex.Data;
using Evbetro.Data;
using Paroxe.SuperCalendar;
using sharpPDF;
using sharpPDF.Enumerators;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

namespace Evbetro
{
	public class PrintScreen : MonoBehaviour
	{
		/// <summary>
		/// Each of these UI objects is read through its Text component when the report is built,
		/// except dataInizio, whose Calendar DateTime fills the header date.
		/// </summary>
		public GameObject dataInizio;

		public GameObject durata;

		public GameObject profonditamax;

		public GameObject temperaturamin;

		public GameObject temperaturaAria;

		/// <summary>
		/// The text here selects the report: "-1" produces none, "2" and "3" read FreeDive and
		/// GaugeDive, and anything else reads ScubaDive; "0" and "1" also add the gas mix rows.
		/// </summary>
		public GameObject tipoimmersione;

		public GameObject selDive;

		public GameObject velSalita;

		public GameObject velDiscesa;

		/// <summary>
		/// Points at the captured graph JPG; only its url is used, and only after CreatePDF has
		/// written the file there.
		/// </summary>
		public WWW w;

		public WWW wlogo;

		public GameObject LightGraph;

		private Browser _panelBrowser;

		private string _filePath;

		private string _imgPath;

		private string _logoPath;

		private DateTime _dataInizio;

		/// <summary>
		/// Saved in Start and restored by NascondiGraficoChiaro after print has zeroed them for the
		/// capture.
		/// </summary>
		private Vector2 offsetMax;

		private Vector2 offsetMin;

		/// <summary>
		/// Unit suffixes chosen in print from the application preference; the temperature one is
		/// appended to the air temperature cell.
		/// </summary>
		private string _umDistanza;

		private string _umTemperatura;

		/// <summary>
		/// Reset to "Off" on every print, so a slot with oxygen "0" never shows a mix left over
		/// from an earlier report.
		/// </summary>
		private string Gas_1 = "Off";

		private string Gas_2 = "Off";

		private string Gas_3 = "Off";

		/// <summary>
		/// Captures the graph's layout offsets before any print call changes them.
		/// </summary>
		private void Start()
		{
			_panelBrowser = LightGraph.GetComponent<Browser>();
			offsetMax = LightGraph.GetComponent<RectTransform>().offsetMax;
			offsetMin = LightGraph.GetComponent<RectTransform>().offsetMin;
			_umDistanza = " m";
			_umTemperatura = " °C";
		}

		public void print()
		{
			// The imperial preference gives ft and °F; every other value falls back to m and °C.
			if (Globals.ApplicationPreference.mnUM == (int)UmSystemType.ImperialSystem)
			{
				_umDistanza = " ft";
				_umTemperatura = " °F";
			}
			else
			{
				_umDistanza = " m";
				_umTemperatura = " °C";
			}
			if (!Directory.Exists(Path.Combine(Globals.LocalFolder, "pdf")))
			{
				Directory.CreateDirectory(Path.Combine(Globals.LocalFolder, "pdf"));
			}
			if (!Directory.Exists(Path.Combine(Globals.LocalFolder, "img")))
			{
				Directory.CreateDirectory(Path.Combine(Globals.LocalFolder, "img"));
			}
			// Seeded from the current millisecond (0–999); the result names the file
			// immersione_<n>.pdf in the pdf folder, while the graph always overwrites the same
			// grafico.jpg.
			System.Random random = new System.Random(DateTime.Now.Millisecond);
			_filePath = Path.Combine(Globals.LocalFolder + "pdf/", "immersione_" + random.Next().ToString() + ".pdf");
			_imgPath = Path.Combine(Globals.LocalFolder + "img/", "grafico.jpg");
			_logoPath = Path.Combine(GetStreamingAssetsPath(), "Evbetro.jpg");
			w = new WWW("file:///" + _imgPath);
			wlogo = new WWW("file:///" + _logoPath);
			// Zero offsets stretch the graph over its parent's rect while the screen is captured;
			// NascondiGraficoChiaro undoes this.
			LightGraph.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
			LightGraph.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);
			Gas_1 = "Off";
			Gas_2 = "Off";
			Gas_3 = "Off";
			// The report is built across several frames, so print returns before the PDF exists.
			StartCoroutine(CreatePDF());
		}

		public IEnumerator CreatePDF()
		{
			float tempAria = 0f;
			// The 0.3 s wait lets the resized graph be laid out before anything is read or
			// captured.
			yield return new WaitForSeconds(0.3f);
			// With "-1" the coroutine restores the graph and stops, so no PDF is written.
			if (tipoimmersione.GetComponent<Text>().text == "-1")
			{
				NascondiGraficoChiaro();
				yield return null;
				yield break;
			}
			Globals.Db.Open();
			DataRow drImmersione;
			// Only the ScubaDive query fetches the two mix columns, which are read later only for
			// types "0" and "1".
			switch (tipoimmersione.GetComponent<Text>().text)
			{
			case "2":
				drImmersione = Globals.Db.GetDataRow("SELECT Weather, AirTemperature, Current, Visibility, Note, ID_Subacqueo, NomeSub FROM FreeDive WHERE ID = " + GetSelectedDiveId());
				break;
			case "3":
				drImmersione = Globals.Db.GetDataRow("SELECT Weather, AirTemperature, Current, Visibility, Note, ID_Subacqueo, NomeSub FROM GaugeDive WHERE ID = " + GetSelectedDiveId());
				break;
			default:
				drImmersione = Globals.Db.GetDataRow("SELECT Weather, AirTemperature, Current, Visibility, Note, ID_Subacqueo, NomeSub, MixPercOssigenoSerialize, MixPPO2MaxSerialize FROM ScubaDive WHERE ID = " + GetSelectedDiveId());
				break;
			}
			Globals.Db.Close();
			_dataInizio = dataInizio.GetComponent<Calendar>().DateTime;
			string nomesito = "";
			string nomelocalita = "";
			// The site lookup uses the SelectedDiveID object found by name, not selDive; a value
			// of 0 leaves site and locality empty, and text that is not a number makes int.Parse
			// throw.
			if (int.Parse(GameObject.Find("SelectedDiveID").GetComponent<Text>().text) != 0)
			{
				try
				{
					Globals.Db.Open();
					DataRow drIdSito = Globals.Db.GetDataRow("SELECT ID_Sito FROM " + getDiveDbTable(tipoimmersione.GetComponent<Text>().text) + " WHERE ID = " + GetSelectedDiveId());
					// The LEFT JOIN still returns a site that has no locality, and
					// Convert.ToString turns its DBNull nome_localita into an empty string.
					DataRow drSito = Globals.Db.GetDataRow("SELECT nome_sito, nome_localita FROM Siti LEFT JOIN Localita ON Localita.ID = Siti.ID_Localita WHERE Siti.ID = " + drIdSito["ID_Sito"].ToString());
					Globals.Db.Close();
					if (drSito != null)
					{
						nomesito = drSito["nome_sito"].ToString();
						nomelocalita = Convert.ToString(drSito["nome_localita"]);
					}
				}
				catch (Exception)
				{
					throw;
				}
			}
			pdfDocument myDoc = new pdfDocument("Stampa immersione", "Evbetro sub", false);
			pdfPage myFirstPage = myDoc.addPage(1556, 1100);
			// Waiting on this coroutine makes sure the logo has been added before the title is
			// drawn at the same height.
			yield return StartCoroutine(myFirstPage.newAddImage(wlogo.url, 40, 1410));
			myFirstPage.addText("DIVING REPORT", 580, 1410, predefinedFont.csHelvetivaBoldOblique, 40, new pdfColor("4681c7"));
			try
			{
				if (drImmersione != null)
				{
					// The part before the first space of the language name is used as a column
					// name in the condition tables, for example "English (United States)" gives
					// "English"; Chinese falls back to the English column.
					string lang = LocalizationManager.CurrentLanguage.Substring(0, LocalizationManager.CurrentLanguage.IndexOf(" "));
					if (lang == "Chinese")
					{
						lang = "English";
					}
					Globals.Db.Open();
					DataRow drMeteo = Globals.Db.GetDataRow("SELECT " + lang + " FROM WeatherCondition WHERE ID = " + drImmersione["Weather"].ToString());
					DataRow drCorrente = Globals.Db.GetDataRow("SELECT " + lang + " FROM CurrentCondition WHERE ID = " + drImmersione["Current"].ToString());
					DataRow drVisibilita = Globals.Db.GetDataRow("SELECT " + lang + " FROM VisibilityCondition WHERE ID = " + drImmersione["Visibility"].ToString());
					Globals.Db.Close();
					pdfTable pdfTable = new pdfTable();
					pdfTable.borderSize = 1;
					pdfTable.borderColor = new pdfColor("4681c7");
					// Four 250-wide header cells: dive type, locality, site and start time; day 5,
					// month 3, hour 9 and minute 7 print as "05/03/<year> 09:07".
					pdfTable.tableHeader.addColumn(new pdfTableColumn(getDiveType(tipoimmersione.GetComponent<Text>().text), predefinedAlignment.csLeft, 250));
					pdfTable.tableHeader.addColumn(new pdfTableColumn(nomelocalita, predefinedAlignment.csLeft, 250));
					pdfTable.tableHeader.addColumn(new pdfTableColumn(nomesito, predefinedAlignment.csLeft, 250));
					pdfTable.tableHeader.addColumn(new pdfTableColumn(_dataInizio.Day.ToString("00") + "/" + _dataInizio.Month.ToString("00") + "/" + _dataInizio.Year + " " + _dataInizio.Hour.ToString("00") + ":" + _dataInizio.Minute.ToString("00"), predefinedAlignment.csLeft, 250));
					// Each row holds up to two label/value pairs: labels in cells 0 and 2 are
					// right-aligned, and their values go in cells 1 and 3.
					pdfTableRow pdfTableRow = pdfTable.createRow();
					pdfTableRow[0].columnValue = LocalizationManager.GetTranslation("PrintProfonditaMaxTuffo");
					pdfTableRow[0].columnAlign = predefinedAlignment.csRight;
					pdfTableRow[1].columnValue = profonditamax.GetComponent<Text>().text;
					pdfTableRow[2].columnValue = LocalizationManager.GetTranslation("PrintDurataTotale");
					pdfTableRow[2].columnAlign = predefinedAlignment.csRight;
					pdfTableRow[3].columnValue = durata.GetComponent<Text>().text;
					pdfTable.addRow(pdfTableRow);
					pdfTableRow pdfTableRow2 = pdfTable.createRow();
					pdfTableRow2[0].columnValue = LocalizationManager.GetTranslation("PrintTemperaturaMinima");
					pdfTableRow2[0].columnAlign = predefinedAlignment.csRight;
					pdfTableRow2[1].columnValue = temperaturamin.GetComponent<Text>().text;
					pdfTable.addRow(pdfTableRow2);
					pdfTableRow pdfTableRow3 = pdfTable.createRow();
					pdfTableRow3[0].columnValue = LocalizationManager.GetTranslation("PrintSubacqueo");
					pdfTableRow3[0].columnAlign = predefinedAlignment.csRight;
					pdfTableRow3[1].columnValue = drImmersione["NomeSub"].ToString();
					pdfTable.addRow(pdfTableRow3);
					pdfTableRow pdfTableRow4 = pdfTable.createRow();
					pdfTableRow4[0].columnValue = LocalizationManager.GetTranslation("PrintTemperaturaAria");
					pdfTableRow4[0].columnAlign = predefinedAlignment.csRight;
					pdfTableRow4[1].columnValue = "";
					// A "." is swapped for the culture's decimal separator so the text parses
					// anywhere; only a positive value is printed, with one decimal, so "24.5"
					// becomes "24.5 °C" or "24,5 °C", and zero or unparsable input leaves the cell
					// empty.
					if (float.TryParse(temperaturaAria.GetComponent<Text>().text.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out tempAria) && tempAria > 0f)
					{
						pdfTableRow4[1].columnValue = tempAria.ToString("N1") + _umTemperatura;
					}
					pdfTableRow4[2].columnValue = LocalizationManager.GetTranslation("PrintMeteo");
					pdfTableRow4[2].columnAlign = predefinedAlignment.csRight;
					pdfTableRow4[3].columnValue = drMeteo[lang].ToString();
					pdfTable.addRow(pdfTableRow4);
					pdfTableRow pdfTableRow5 = pdfTable.createRow();
					pdfTableRow5[0].columnValue = LocalizationManager.GetTranslation("PrintVisibilita");
					pdfTableRow5[0].columnAlign = predefinedAlignment.csRight;
					pdfTableRow5[1].columnValue = drVisibilita[lang].ToString();
					pdfTableRow5[2].columnValue = LocalizationManager.GetTranslation("PrintCorrente");
					pdfTableRow5[2].columnAlign = predefinedAlignment.csRight;
					pdfTableRow5[3].columnValue = drCorrente[lang].ToString();
					pdfTable.addRow(pdfTableRow5);
					if (tipoimmersione.GetComponent<Text>().text == "0" || tipoimmersione.GetComponent<Text>().text == "1")
					{
						// Both columns hold semicolon-separated values, one per gas slot; for
						// "32;0;50" slots 1 and 3 get text like "32% / 1.4 - 1.4 PPO2", and slot 2
						// stays "Off".
						string[] mixPercOssigeno = drImmersione["MixPercOssigenoSerialize"].ToString().Split(';');
						string[] mixPPO2Max = drImmersione["MixPPO2MaxSerialize"].ToString().Split(';');
						if (mixPercOssigeno[0] != null && mixPercOssigeno[0] != "0")
						{
							Gas_1 = mixPercOssigeno[0] + "% / " + mixPPO2Max[0] + " - " + mixPPO2Max[0] + " PPO2";
						}
						if (mixPercOssigeno[1] != null && mixPercOssigeno[1] != "0")
						{
							Gas_2 = mixPercOssigeno[1] + "% / " + mixPPO2Max[1] + " - " + mixPPO2Max[1] + " PPO2";
						}
						if (mixPercOssigeno[2] != null && mixPercOssigeno[2] != "0")
						{
							Gas_3 = mixPercOssigeno[2] + "% / " + mixPPO2Max[2] + " - " + mixPPO2Max[2] + " PPO2";
						}
						pdfTableRow pdfTableRow6 = pdfTable.createRow();
						pdfTableRow6[0].columnValue = "Mix 1 %o2/PPO2";
						pdfTableRow6[0].columnAlign = predefinedAlignment.csRight;
						pdfTableRow6[1].columnValue = Gas_1;
						pdfTableRow6[2].columnValue = "Mix 2 %o2/PPO2";
						pdfTableRow6[2].columnAlign = predefinedAlignment.csRight;
						pdfTableRow6[3].columnValue = Gas_2;
						pdfTable.addRow(pdfTableRow6);
						pdfTableRow pdfTableRow7 = pdfTable.createRow();
						pdfTableRow7[0].columnValue = "Mix 3 %o2/PPO2";
						pdfTableRow7[0].columnAlign = predefinedAlignment.csRight;
						pdfTableRow7[1].columnValue = Gas_3;
						pdfTable.addRow(pdfTableRow7);
					}
					// The header reuses the title and border color; the styles are set after the
					// rows because they apply to the whole table.
					pdfTable.tableHeaderStyle = new pdfTableRowStyle(predefinedFont.csHelvetivaBoldOblique, 22, new pdfColor(predefinedColor.csWhite), new pdfColor("4681c7"));
					pdfTable.rowStyle = new pdfTableRowStyle(predefinedFont.csHelvetica, 18, new pdfColor(predefinedColor.csBlack), new pdfColor(predefinedColor.csWhite));
					pdfTable.cellpadding = 12;
					// The table is placed at (40, 800) and the notes label and text below it at
					// 430 and 400.
					myFirstPage.addTable(pdfTable, 40, 800);
					myFirstPage.addText(LocalizationManager.GetTranslation("BottomNavNote"), 40, 430, predefinedFont.csHelveticaBold, 18, new pdfColor(predefinedColor.csBlack));
					myFirstPage.addText(drImmersione["Note"].ToString(), 40, 400, predefinedFont.csHelvetica, 18, new pdfColor(predefinedColor.csBlack));
				}
			}
			catch (Exception)
			{
				throw;
			}
			// ReadPixels has to wait until the frame has finished rendering, or it reads an
			// incomplete frame buffer.
			yield return new WaitForEndOfFrame();
			try
			{
				// Unity measures screen pixels from the bottom left, so the grab skips 305 px on
				// the left, right and bottom and 60 px at the top; a 1920x1080 screen gives a
				// 1310x715 region.
				Texture2D texture2D = new Texture2D(Screen.width - 610, Screen.height - 365, TextureFormat.RGB24, false, true);
				texture2D.ReadPixels(new Rect(305f, 305f, Screen.width - 610, Screen.height - 365), 0, 0);
				texture2D.Apply();
				// The image is scaled to fit a 1000x520 box while keeping its shape: 1310x715
				// becomes 1000x545 (integer division), then 954x520 because the height is still
				// over 520.
				if (texture2D.width > 1000)
				{
					TextureScale.Bilinear(texture2D, 1000, texture2D.height * 1000 / texture2D.width);
					if (texture2D.height > 520)
					{
						TextureScale.Bilinear(texture2D, texture2D.width * 520 / texture2D.height, 520);
					}
				}
				else if (texture2D.height > 520)
				{
					TextureScale.Bilinear(texture2D, texture2D.width * 520 / texture2D.height, 520);
				}
				// Full-quality JPG written over grafico.jpg; the texture is destroyed once its
				// bytes are on disk.
				byte[] bytes = texture2D.EncodeToJPG(100);
				File.WriteAllBytes(_imgPath, bytes);
				UnityEngine.Object.Destroy(texture2D);
			}
			catch (Exception)
			{
				UnityEngine.Debug.LogError("CREAZIONE TEXTURE");
				throw;
			}
			// Added only now because w.url points at the file that was just written; it sits at
			// (40, 850), above the table.
			yield return StartCoroutine(myFirstPage.newAddImage(w.url, 40, 850));
			myDoc.createPDF(_filePath);
			GameObject.Find("StatusText").GetComponent<Text>().text = "OK!";
			// With UseShellExecute the PDF opens in whatever program the system has set for that
			// file type.
			Process.Start(new ProcessStartInfo(_filePath) { UseShellExecute = true });
			// One more frame passes before the graph goes back to its saved offsets.
			yield return null;
			NascondiGraficoChiaro();
		}

		/// <summary>
		/// Text that is not a number leaves id at 0, so the SQL always gets an integer literal, "0"
		/// in that case.
		/// </summary>
		private string GetSelectedDiveId()
		{
			int id;
			int.TryParse(selDive.GetComponent<Text>().text, out id);
			return id.ToString();
		}

		/// <summary>
		/// "0" and any unknown code are labelled "Air".
		/// </summary>
		private string getDiveType(string n_tipo)
		{
			switch (n_tipo)
			{
			case "1":
				return "Nitrox";
			case "2":
				return "Free dive";
			case "3":
				return "Gauge";
			default:
				return "Air";
			}
		}

		/// <summary>
		/// Maps codes to tables the same way as the switch in CreatePDF, so the site lookup reads
		/// the same table as the dive row.
		/// </summary>
		private string getDiveDbTable(string n_tipo)
		{
			switch (n_tipo)
			{
			case "2":
				return "FreeDive";
			case "3":
				return "GaugeDive";
			default:
				return "ScubaDive";
			}
		}

		private string GetStreamingAssetsPath()
		{
			return Application.streamingAssetsPath;
		}

		/// <summary>
		/// Puts back the offsets saved in Start, undoing the stretch applied in print.
		/// </summary>
		private void NascondiGraficoChiaro()
		{
			LightGraph.GetComponent<RectTransform>().offsetMax = offsetMax;
			LightGraph.GetComponent<RectTransform>().offsetMin = offsetMin;
		}
	}
}
