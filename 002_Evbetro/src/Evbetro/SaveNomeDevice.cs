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
			string text = if_nomeDev.GetComponent<InputField>().text;
			string text2 = if_nomeSub.GetComponent<InputField>().text;
			if (Globals.ConnectedDevice != null && Globals.ConnectedDevice.msserial_number != null)
			{
				if (text != "")
				{
					Globals.Db.Open();
					Dalsavex.Data.DB db = Globals.Db;
					string[] obj = new string[6]
					{
						"UPDATE Device SET name = ",
						Globals.Db.DBFormat.TextToDb(text.ToString()),
						" WHERE serial_number = ",
						Globals.Db.DBFormat.TextToDb(Globals.ConnectedDevice.msserial_number),
						" AND model_type = ",
						null
					};
					int num = Globals.ConnectedDevice.mnmodel_type;
					obj[5] = num.ToString();
					db.ExecuteQuery(string.Concat(obj));
					Globals.Db.Close();
				}
				if (text2 != "")
				{
					Globals.Db.Open();
					Dalsavex.Data.DB db2 = Globals.Db;
					string[] obj2 = new string[6]
					{
						"UPDATE Device SET NomeSub = ",
						Globals.Db.DBFormat.TextToDb(text2.ToString()),
						" WHERE serial_number = ",
						Globals.Db.DBFormat.TextToDb(Globals.ConnectedDevice.msserial_number),
						" AND model_type = ",
						null
					};
					int num = Globals.ConnectedDevice.mnmodel_type;
					obj2[5] = num.ToString();
					db2.ExecuteQuery(string.Concat(obj2));
					Globals.Db.Close();
				}
				if (!Globals.NewDeviceFound)
				{
					GuiManager.PanelConferma.SetActive(value: true);
				}
				if (text != "" && text2 != "")
				{
					switch (Globals.ApplicationPreference.mnID_Lingua)
					{
					case 1:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Assegnato il nome '" + text + "' al dispositivo collegato. Subacqueo: " + text2;
						break;
					case 2:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + text + ". Scuba name is " + text2;
						break;
					case 3:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + text + ". Scuba name is " + text2;
						break;
					case 4:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + text + ". Scuba name is " + text2;
						break;
					case 5:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + text + ". Scuba name is " + text2;
						break;
					case 6:
						GameObject.Find("StatusText").GetComponent<Text>().text = "Connected device renamed in " + text + ". Scuba name is " + text2;
						break;
					}
				}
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
