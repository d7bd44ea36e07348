/*
 * Fills the device dropdown from the Device table and, when the selection changes, makes the
 * chosen device the connected one and refreshes its dive lists. Option indices match row indices
 * of the shared _dtDevices, so FillDropdownDevices must run before a selection is handled.
 */
using UnityEngine;
using Dalsavex.Data;
using Newtonsoft.Json;
using UnityEngine.UI;

namespace Evbetro {
	public class DropdownDeviceManager : MonoBehaviour {

		private GameObject _dropdownDevices;
		private DataTable _dtDevices;

		private void Start() {
		}

		private void Awake() {
			_dropdownDevices = GameObject.Find("PanelLeft/DropdownDevices");
		}

		public void FillDropdownDevices() {
			string _modelloComputerSub = "";
			Globals.Db.Open();
			_dtDevices = Globals.Db.GetDataTable("SELECT ID, name as dev, serial_number, model_type FROM Device ORDER BY name");
			Globals.Db.Close();

			Dropdown _dd = _dropdownDevices.GetComponent<Dropdown>();
			_dd.options.Clear();
			foreach (DataRow row in _dtDevices.Rows) {
				// Codes 1 to 9 pick a model label; any other value leaves it empty, giving "name -
				// ".
				switch(row["model_type"].ToString()) {
					case "1":
						_modelloComputerSub = "CARTESIO";
					break;
					case "2":
						_modelloComputerSub = "GOA";
					break;
					case "3":
						_modelloComputerSub = "LEONARDOPLUS";
					break;
					case "4":
						_modelloComputerSub = "DONATELLO";
					break;
					case "5":
						_modelloComputerSub = "MICHELANGELO";
					break;
					case "6":
						_modelloComputerSub = "RAFFAELLO";
					break;
					case "7":
						_modelloComputerSub = "GIOTTOPLUS";
					break;
					case "8":
						_modelloComputerSub = "PALLADIO";
					break;
					case "9":
						_modelloComputerSub = "NEON";
					break;
					default:
					_modelloComputerSub = "";
					break;
				}
				_dd.options.Add(new Dropdown.OptionData() { text = row["dev"].ToString() + " - " + _modelloComputerSub });
			}

			// Stepping to 1 and back to 0 makes the value change even if it was already 0, so a
			// change handler runs for the first device.
			_dd.value = 1;
			_dd.value = 0;
		}

		public void DropdownDevicesValueChanged() {
			var _idx = _dropdownDevices.GetComponent<Dropdown>().value;
			
			// The dropdown index is used directly as the row index, and model_type must parse as
			// an integer.
			Globals.ConnectedDevice = Evbetro.Data.Device.GetBySerialNumber(Globals.Db, _dtDevices[_idx]["serial_number"].ToString(), int.Parse(_dtDevices[_idx]["model_type"].ToString()));
			// Dive lists are refilled only when a device is found, but the logbook selection is
			// cleared and the scroller reloaded either way.
			if(Globals.ConnectedDevice != null) {
				Evbetro.Data.FreeDive.fillFreeDive();
				Evbetro.Data.GaugeDive.fillGaugeDive();
				Evbetro.Data.ScubaDive.fillScubaDive();
			}
			Globals.LogbookDataSelected = null;
			GameObject.Find("ScrollerController").GetComponent<ScrollerController>().Reload();
		}
	}
}
