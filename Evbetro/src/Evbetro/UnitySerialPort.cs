/*
 * Manages one serial connection to the interface: it locates the port from a device list file or
 * by scanning /dev, opens it at 115200 baud 8N1, and reads it in a coroutine that does one read
 * per frame. Bytes gather in rawData until a read returns nothing or times out; that batch is then
 * handed to SerialDataParseEvent and cleared. Opening, closing and port discovery also update
 * Globals.InterfaceFound and Globals.DeviceFound, and the static events announce open, close and
 * parsed data to any subscriber. Instance points to the last component that ran Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using System.IO.Ports;

namespace Evbetro {
	public class UnitySerialPort : UnityEngine.MonoBehaviour {
		public static UnitySerialPort Instance;

		private ArrayList baudRates = new ArrayList() { 300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 28800, 38400, 57600, 115200 };
		public ArrayList ComPorts = new ArrayList();

		private string portStatus = "";
		public string ComPort = "COM1";
		public int BaudRate = 115200;
		public int ReadTimeout = 20;
		public int WriteTimeout = 20;

		private IRDAManager irdaManager;

		//Create SerialPortObject
		public SerialPort SerialPort;

		private bool isRunning;
		private bool isReading = false;

		/// <summary>
		/// Accumulates bytes across frames until a batch ends; subscribers get this same list,
		/// which is cleared right after the event, so they must copy anything they keep.
		/// </summary>
		private List<byte> rawData = new List<byte>();

		public string PortStatus {
			get { return portStatus; }
			set { portStatus = value; }
		}

		public bool IsRunning {
			get { return isRunning; }
			set { isRunning = value; }
		}

		public delegate void SerialDataParseEventHandler(List<byte> rawData);
		public static event SerialDataParseEventHandler SerialDataParseEvent;

		public delegate void SerialPortOpenEventHandler();
		public static event SerialPortOpenEventHandler SerialPortOpenEvent;

		public delegate void SerialPortNameEnumarationCompleteEventHandler();
		public static event SerialPortNameEnumarationCompleteEventHandler SerialPortNameEnumarationCompleteEvent;

		public delegate void SerialPortCloseEventHandler();
		public static event SerialPortCloseEventHandler SerialPortCloseEvent;

		public delegate void SerialPortSentDataEventHandler(string data);
		public static event SerialPortSentDataEventHandler SerialPortSentDataEvent;

		public delegate void SerialPortSentLineDataEventHandler(string data);
		public static event SerialPortSentLineDataEventHandler SerialPortSentLineDataEvent;

		private void Awake() {
		    Instance = this;
		}

		private void Start()
		{
			// These handlers only log when Globals.isDebug is set; other components can subscribe
			// to the same static events.
			SerialDataParseEvent += UnitySerialPort_SerialDataParseEvent;
			SerialPortOpenEvent += UnitySerialPort_SerialPortOpenEvent;
			SerialPortCloseEvent += UnitySerialPort_SerialPortCloseEvent;
			SerialPortNameEnumarationCompleteEvent += UnitySerialPort_SerialPortNameEnumarationCompleteEvent;
		}

		private void OnDestroy() {
			// The events are static, so this component's handlers are removed here when it is
			// destroyed.
			if(SerialDataParseEvent !=null)
				SerialDataParseEvent -= UnitySerialPort_SerialDataParseEvent;
			if(SerialPortOpenEvent != null)
				SerialPortOpenEvent -= UnitySerialPort_SerialPortOpenEvent;
			if(SerialPortCloseEvent != null)
				SerialPortCloseEvent -= UnitySerialPort_SerialPortCloseEvent;
			if(SerialPortNameEnumarationCompleteEvent != null)
				SerialPortNameEnumarationCompleteEvent -= UnitySerialPort_SerialPortNameEnumarationCompleteEvent;
		}

		void OnApplicationQuit() {
			CloseSerialPort();
		}

		//---------------------------------
		// "Events" Methods
		//---------------------------------
		void UnitySerialPort_SerialDataParseEvent(List<byte> rd) {
			if(Globals.isDebug)
				UnityEngine.Debug.Log("Data Recieved UnitySerialPort - " + rd.Count + " bytes: ");
			if(Globals.isDebug)
				PrintByteArray(rd.ToArray());
		}

		void UnitySerialPort_SerialPortOpenEvent() {
			if(Globals.isDebug)
				UnityEngine.Debug.Log("The serialport is now open!");
		}

		void UnitySerialPort_SerialPortCloseEvent() {
			if(Globals.isDebug)
				UnityEngine.Debug.Log("The serialport is now closed!");
		}

		void UnitySerialPort_SerialPortNameEnumarationCompleteEvent() {
			string line = null;
			bool trovato = false;

			// Scans every line; each line containing "USB Serial Port" sets the port, so the last
			// such line wins. Without the file, nothing is found.
			if(File.Exists(Path.Combine(Globals.DestFolder, Globals.DeviceTxtFile))) {
				using (StreamReader sr = new StreamReader(Path.Combine(Globals.DestFolder, Globals.DeviceTxtFile), System.Text.Encoding.Default)) {
					// Read in one line at a time
					do {
					    // Read a line. When next line doesn't exist, exit loop.
					    line = sr.ReadLine();
					    if (line != null && line.IndexOf("USB Serial Port") != -1) {
					        // Evbetro PCI found...
					        Globals.InterfaceFound = true;
					        trovato = true;
					        // Takes the text from the second character up to just before '=': a
					        // line "xCOM5=USB Serial Port" yields \\.\COM5.
					        ComPort = @"\\.\" + line.Substring(1, line.ToString().IndexOf("=") - 1);
					        if (Globals.isDebug)
					            UnityEngine.Debug.Log("Trovato Evbetro PCI su " + ComPort);
					    }
					} while (line != null);
					// Close input file
					sr.Close();
				}
			} 

			if(trovato) {
				Globals.InterfaceFound = true;
			} else {
				Globals.InterfaceFound = false;
				Globals.DeviceFound = false;
			}
			// With no interface found, an open port is closed and dropped so reads stop.
			if(!Globals.InterfaceFound && SerialPort != null) {
				CloseSerialPort();
				SerialPort = null;
			}
			
			if(Globals.isDebug)
				UnityEngine.Debug.Log("Serial ports name enumaration completed!");
		}

		void UnitySerialPort_SerialPortSentDataEvent(string data) {
			if(Globals.isDebug)
				UnityEngine.Debug.Log("Sent data: " + data);
		}

		void UnitySerialPort_SerialPortSentLineDataEvent(string data) {
			if(Globals.isDebug)
				UnityEngine.Debug.Log("Sent data as line: " + data);
		}

		//---------------------------------
		// Public Methods
		//---------------------------------
		public void OpenSerialPort() {
			if(Globals.isDebug)
				UnityEngine.Debug.Log("Trying to oper serial port on port: " + ComPort);
			try {
				// la porta aperta prima si chiude, altrimenti resta occupata
				if(SerialPort != null)
					SerialPort.Close();
				// Baud rate is fixed at 115200 here; the timeouts come from the public fields, 20
				// ms each by default.
				SerialPort = new SerialPort(ComPort, 115200, Parity.None, 8, StopBits.One);
				SerialPort.BaudRate = 115200;
				SerialPort.ReadTimeout = ReadTimeout;
				SerialPort.WriteTimeout = WriteTimeout;
				SerialPort.Handshake = Handshake.None;
				SerialPort.ReadBufferSize = 4096;
				SerialPort.WriteBufferSize = 2048;
				Thread.Sleep(200);

				SerialPort.Open();
				Thread.Sleep(100);

				if(Globals.isDebug)
					UnityEngine.Debug.Log("SerialPort " + ComPort + " successfully opened!");
				
				// After opening, DTR is pulsed, then the read coroutine is started, or stopped and
				// restarted if one was already running.
				ResetDtr();
				Thread.Sleep(100);

				if(!isRunning) {
					StartSerialCoroutine();
				}
				else {
					// Clearing isRunning first lets the old loop end; StopCoroutine with the same
					// string name used by StartCoroutine then stops it before a fresh one starts.
					isRunning = false;
					Thread.Sleep(500);
					try {
						StopCoroutine("SerialCoroutineLoop");
					} 
					catch(Exception ex) {
						if(Globals.isDebug)
							UnityEngine.Debug.LogError("Error N: " + ex.Message.ToString());                          
					}
					StartSerialCoroutine();
				}

				if(SerialPortOpenEvent != null)
					SerialPortOpenEvent.Invoke();
			} catch(Exception e) {
				if(Globals.isDebug)
					UnityEngine.Debug.LogError("Error 1: " + e.Message.ToString());
				if(SerialPort != null)
					SerialPort.Close();
				SerialPort = null;
			}
		}

		/// <summary>
		/// Drives DTR low, high, low with 10, 10 and 50 ms pauses, about 70 ms in all; SerialPort
		/// must already exist.
		/// </summary>
		public void ResetDtr() {
			SerialPort.DtrEnable = false;
			Thread.Sleep(10);
			SerialPort.DtrEnable = true;
			Thread.Sleep(10);
			SerialPort.DtrEnable = false;
			Thread.Sleep(50);
		}

		/// <summary>
		/// Stops the read loop and closes an open port, firing the close event only on a successful
		/// close; the found flags are cleared in every case.
		/// </summary>
		public void CloseSerialPort() {
			if(Globals.isDebug && SerialPort != null)
				UnityEngine.Debug.Log("Cosing serial Port: " + SerialPort.PortName.ToString());
			try {
				StopCoroutine("SerialCoroutineLoop");
			} catch(Exception ex) {
				if(Globals.isDebug)
					UnityEngine.Debug.LogError("Error N: " + ex.Message.ToString());
			}
			isRunning = false;
			if(SerialPort != null && SerialPort.IsOpen) {
				try {
					SerialPort.Close();
					Thread.Sleep(100);
					if(Globals.isDebug)
						UnityEngine.Debug.Log("Serial port closed!");

					if(SerialPortCloseEvent != null)
						SerialPortCloseEvent.Invoke();
				} catch(Exception e) {
					UnityEngine.Debug.Log("Error 2B: " + e.Message.ToString());
				}
			} else {
				if(Globals.isDebug)
					UnityEngine.Debug.Log("Error 2A: Port already closed!");
			}
			Globals.InterfaceFound = false;
			Globals.DeviceFound = false;
		}

		//---------------------------------
		// Thread/Complex Async Methods
		//---------------------------------
		public void StartSerialCoroutine() {
			isRunning = true;
			StartCoroutine("SerialCoroutineLoop");
		}

		/// <summary>
		/// Runs one read per frame while isRunning is set; each read can block the frame for up to
		/// ReadTimeout milliseconds.
		/// </summary>
		public IEnumerator SerialCoroutineLoop() {
			while(isRunning) {
				GenericSerialLoop();
				yield return null;
			}
			if(Globals.isDebug)
				UnityEngine.Debug.Log("Ending Coroutine!");
		}

		/// <summary>
		/// Unlike CloseSerialPort, this also drops the port reference but fires no close event and
		/// leaves the found flags unchanged.
		/// </summary>
		public void StopSerialCoroutine() {
			isRunning = false;
			Thread.Sleep(100);

			try {
				StopCoroutine("SerialCoroutineLoop");
			} catch(Exception e) {
				if(Globals.isDebug)
					UnityEngine.Debug.Log("Error 2A: " + e.Message.ToString());
			}

			if(SerialPort != null) {
				SerialPort.Close();
				SerialPort = null;
			}
			portStatus = "Ended Serial Loop Coroutine!";
			if(Globals.isDebug)
				UnityEngine.Debug.Log("Ended Serial Loop Coroutine!");
		}

		/// <summary>
		/// Reads up to 512 bytes into rawData; a read of zero bytes or a timeout marks the end of a
		/// batch and delivers it.
		/// </summary>
		private void GenericSerialLoop() {        
			//Create buffer
			byte[] buffer_in = new byte[512];
			int bytesRead =0;
			// Read Serial port data
			try {
				if(SerialPort.IsOpen) {
					bytesRead = SerialPort.Read(buffer_in, 0, buffer_in.Length);
					if(bytesRead>0) {
						isReading = true;
						if(Globals.isDebug)
							UnityEngine.Debug.Log("bytesRead: " + bytesRead.ToString());
						for(int n = 0; n < bytesRead; n++) {
							rawData.Add(buffer_in[n]);
						}
					} else {
						isReading = false;
						if(rawData.Count > 0) {
							if(Globals.isDebug)
								UnityEngine.Debug.Log("Data Recieved UnitySerialPort, SerialLoop - " + rawData.Count + " bytes: ");
							if(Globals.isDebug)
								PrintByteArray(rawData.ToArray());
							if(SerialDataParseEvent != null)
								SerialDataParseEvent.Invoke(rawData);
							rawData.Clear();
						}
						
					}
				}
			} catch(TimeoutException) {
				// With the default 20 ms timeout, a pause that long after the last byte ends the
				// batch; when nothing has been gathered, the timeout does nothing.
				if(rawData.Count > 0) {
					if(Globals.isDebug)
						UnityEngine.Debug.Log("Data Recieved UnitySerialPort, SerialLoop TimeOut - " + rawData.Count + " bytes: ");
					if(Globals.isDebug)
						PrintByteArray(rawData.ToArray());
					if(SerialDataParseEvent != null)
						SerialDataParseEvent.Invoke(rawData);
					rawData.Clear();
					isReading = false;
				}
			} catch(Exception ex) {
				// A null port reaches here through SerialPort.IsOpen and is only logged; an error
				// on an open port closes it and stops the loop.
				if(SerialPort != null) {
					if(SerialPort.IsOpen) {
						if(Globals.isDebug)
							UnityEngine.Debug.Log("Error 4: " + ex.Message.ToString());
						CloseSerialPort();
					}
					else {
						if(Globals.isDebug)
							UnityEngine.Debug.Log("Error 5: Port Closed Exception!");
					}
				} else {
					if(Globals.isDebug)
						UnityEngine.Debug.Log("Error 6: SerialPort is null!");
				}
				isReading = false;
				// Pauses the frame 100 ms after any other error.
				Thread.Sleep(100);
			}
		}

		//---------------------------------
		// Helper Methods
		//---------------------------------
		public void PrintByteArray(byte[] bytes) {
			// BitConverter prints hex pairs joined by hyphens, for example bytes 10 and 255 as
			// "0A-FF".
			var sb = new StringBuilder("new byte[] { ");
			sb.Append(BitConverter.ToString(bytes));
			sb.Append("}");
			UnityEngine.Debug.Log(sb.ToString());
		}

		public void PopulateComPorts() {
			StartCoroutine("populateCOMPorts");
		}

		/// <summary>
		/// Looks at every /dev/cu* entry; the last one starting with /dev/cu.usbserial becomes
		/// ComPort. Unlike the file-based search, a miss leaves DeviceFound as it was.
		/// </summary>
		IEnumerator populateCOMPorts() {
			bool trovato = false;
			string[] usbPorts = Directory.GetFiles("/dev/", "cu*");
			foreach(string port in usbPorts) {
				if(Globals.isDebug)
					UnityEngine.Debug.Log("port: " + port);

				if(port.StartsWith("/dev/cu.usbserial")) {
					if(Globals.isDebug)
						UnityEngine.Debug.Log("Trovato Evbetro PCI su " + port);
					trovato = true;
					ComPort = port;
				}
			}

			if(trovato) {
				Globals.InterfaceFound = true;
			} else {
				Globals.InterfaceFound = false;
			}
			if(!Globals.InterfaceFound && SerialPort!=null) {
				CloseSerialPort();
				SerialPort = null;
			}
			// portStatus is updated one frame after the scan.
			yield return null;
			portStatus = "ComPort list population complete";
		}
	}
}
