/*
 * Edits the stored name and NomeSub of the connected device. FillData copies the Device row
 * matched by serial number and model type into two input fields. saveData writes the non-empty
 * field values back to that row, reports the result in StatusText, clears the fields and closes
 * the panels. Both need Globals.ConnectedDevice: with none, FillData leaves the fields as they are
 * and saveData only shows a warning.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evbetro
{
	public class SaveNomeDevice : MonoBehaviour
	{
		public GUIManager GuiManager;

		public GameObject PanelBkg1;

		public GameObject PanelBkg2;

		public GameObject if_nomeDev;

		public GameObject if_nomeSub;

		public void FillData()
		{
			if (Globals.ConnectedDevice != null)
			{
				Evbetro.Data.Device device = Evbetro.Data.Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type);
				if_nomeDev.GetComponent<InputField>().text = device.msname;
				if_nomeSub.GetComponent<InputField>().text = device.msNomeSub;
			}
		}

		public void saveData()
		{
			string nomeDevice = if_nomeDev.GetComponent<InputField>().text;
			string nomeSub = if_nomeSub.GetComponent<InputField>().text;
			// A device that has a serial number is required; each non-empty field runs its own
			// UPDATE with its own Open and Close, so an empty field keeps its stored column
			// unchanged.
			if (Globals.ConnectedDevice != null && Globals.ConnectedDevice.msserial_number != null)
			{
				if (nomeDevice != "")
				{
					Globals.Db.Open();
					Globals.Db.ExecuteQuery("UPDATE Device SET name = " + Globals.Db.DBFormat.TextToDb(nomeDevice) + " WHERE serial_number = " + Globals.Db.DBFormat.TextToDb(Globals.ConnectedDevice.msserial_number) + " AND model_type = " + Globals.ConnectedDevice.mnmodel_type);
					Globals.Db.Close();
				}
				if (nomeSub != "")
				{
					Globals.Db.Open();
					Globals.Db.ExecuteQuery("UPDATE Device SET NomeSub = " + Globals.Db.DBFormat.TextToDb(nomeSub) + " WHERE serial_number = " + Globals.Db.DBFormat.TextToDb(Globals.ConnectedDevice.msserial_number) + " AND model_type = " + Globals.ConnectedDevice.mnmodel_type);
					Globals.Db.Close();
				}
				// The confirmation panel opens only when the device is not a newly found one.
				if (!Globals.NewDeviceFound)
				{
					GuiManager.PanelConferma.SetActive(value: true);
				}
				// Status text is set only when both names are given; ids 2 to 6 share the English
				// message, and any other id leaves the status unchanged.
				if (nomeDevice != "" && nomeSub != "")
				{
					switch (Globals.ApplicationPreference.mnID_Lingua)
					{
					case 1:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Assegnato il nome '" + nomeDevice + "' al dispositivo collegato. Subacqueo: " + nomeSub;
						break;
					case 2:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + nomeDevice + ". Scuba name is " + nomeSub;
						break;
					case 3:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + nomeDevice + ". Scuba name is " + nomeSub;
						break;
					case 4:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + nomeDevice + ". Scuba name is " + nomeSub;
						break;
					case 5:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + nomeDevice + ". Scuba name is " + nomeSub;
						break;
					case 6:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + nomeDevice + ". Scuba name is " + nomeSub;
						break;
					}
				}
				// Fields are cleared and PanelCambiaNome is found by name while it is still
				// active, before the background panels are hidden.
				if_nomeDev.GetComponent<InputField>().text = "";
				if_nomeSub.GetComponent<InputField>().text = "";
				GameObject.Find("PanelCambiaNome").SetActive(value: false);
				PanelBkg1.SetActive(value: false);
				PanelBkg2.SetActive(value: false);
			}
			else if (Globals.ApplicationPreference.mnID_Lingua == 1)
			{
				GameObject.Find("StatusText").GetComponent<Text>().text = "ATTENZIONE: Collegare un dispositivo!";
			}
			else
			{
				GameObject.Find("StatusText").GetComponent<Text>().text = "WARNING: Device not connected!";
			}
		}
	}
}
