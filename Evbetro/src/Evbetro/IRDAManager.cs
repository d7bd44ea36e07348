using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evbetro.Data;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using UnityEngine;
using UnityEngine.UI;


namespace Evbetro
{
    /// <summary>
    /// Awake stores the component in the static Instance, so only the most recently awakened
    /// IRDAManager is reachable that way.
    /// </summary>
    public class IRDAManager : MonoBehaviour
    {
        /// <summary>
        /// Device-state icons; the code always sets them as an opposite pair, one active and one
        /// hidden.
        /// </summary>
        public GameObject IconaDeviceDisconnesso;
        public GameObject IconaDeviceConnesso;

        /// <summary>
        /// Interface-state icons, toggled as an opposite pair by CheckInterfacePresence.
        /// </summary>
        public GameObject IconaConnessioneKO;
        public GameObject IconaConnessioneOK;

        public GUIManager GuiManager;

        /// <summary>
        /// Shared by every routine in this class and handed to both API objects; each routine
        /// overwrites Catch before starting work, so the handler in effect is whichever routine set
        /// it last.
        /// </summary>
        public static CoRoutinePro CoRoutine = new CoRoutinePro();

        public GameObject PanelIstruzioniAggiornamento;
        /// <summary>
        /// Hidden while no interface is present, shown once the port is open, and hidden again
        /// after a manual disconnect.
        /// </summary>
        public GameObject BtnRimozioneSicura;
        public GameObject PanelRimozioneSicura;

        public string OutputString; //For testing
        public static IRDAManager Instance;

        UnitySerialPort _unitySerialPort;

        public delegate void DeviceFoundEventHandler();
        /// <summary>
        /// Raised by DeviceSearch and CheckDeviceConnected once an active API version is in place;
        /// Start wires it to OnDeviceFound.
        /// </summary>
        public static event DeviceFoundEventHandler DeviceFoundEvent;

        public delegate void DeviceNotFoundEventHandler();
        /// <summary>
        /// Raised on a failed test, an unsupported firmware/model pair, after an exit command and
        /// whenever a forwarded command throws; Start wires it to OnDeviceNotFound.
        /// </summary>
        public static event DeviceNotFoundEventHandler DeviceNotFoundEvent;

        public delegate void IrdaLost();
        public static event IrdaLost IrdaLostConnectionEvent;

        /// <summary>
        /// Holds "Close Port" while the port is open and "Open Port" otherwise, refreshed by Update
        /// each frame.
        /// </summary>
        string PortOpenStatus;

        /// <summary>
        /// Record of the current device as loaded or created by OnDeviceFound, mirrored into
        /// Globals.ConnectedDevice.
        /// </summary>
        Device _connectedDevice;

        /// <summary>
        /// Used for the test and exit commands whatever the firmware; its commandRun flag gates the
        /// connection check and the exit command.
        /// </summary>
        IrdaApiBase _irdaApiBase = null;
        /// <summary>
        /// Chosen from firmware and model and null until a search succeeds, so the forwarding
        /// coroutines and CheckNewDives can only run after a successful search.
        /// </summary>
        IrdaApiBase _irdaApiActiveVersion = null;

        /// <summary>
        /// True while a search is under way; stops CheckDevicePresence from starting a second one
        /// and is cleared at the end of a search or by the Catch handlers.
        /// </summary>
        bool searchingDevice;
        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            _unitySerialPort = UnitySerialPort.Instance;
            // These serial-port handlers only print in debug mode and leave the data untouched.
            UnitySerialPort.SerialDataParseEvent += UnitySerialPort_SerialDataParseEvent;
            UnitySerialPort.SerialPortSentDataEvent += UnitySerialPort_SerialPortSentDataEvent;
            UnitySerialPort.SerialPortSentLineDataEvent += UnitySerialPort_SerialPortSentLineDataEvent;

            //Event di trovato e non trovato device
            DeviceFoundEvent += OnDeviceFound;
            DeviceNotFoundEvent += OnDeviceNotFound;
            IrdaLostConnectionEvent += OnConnectionIrdaLost;

            // La prima IRDAAPI e' l'unica a non essere dipendente dalla versione, la uso per leggere
            // la versione del fw e capire quale revisione di API devo usare.
            _irdaApiBase = new IrdaApiV0();
            // The base API's timeout marks that instance timed out and frees its commandRun gate
            // (see OnTimeoutBase).
            _irdaApiBase.timeOutTimer.Elapsed += OnTimeoutBase;
            _irdaApiBase.CoRoutine = CoRoutine;
            // Polling starts only after the base API is wired, since the loop leads to
            // TestComunication2 calls on it.
            StartCheckingInterface();
        }

        void Update()
        {
            bool isPortOpen = true;
            // With no port object the method returns before CoRoutine.Update, so searches,
            // connection checks and forwarded commands do not advance until a port object exists
            // again.
            if (_unitySerialPort.SerialPort == null)
            {
                PortOpenStatus = "Open Port";
                return;
            }
            if (_unitySerialPort.SerialPort.IsOpen == isPortOpen)
            {
                PortOpenStatus = "Close Port";
            }
            else
            {
                PortOpenStatus = "Open Port";
            }

            // Advances the shared CoRoutinePro once per frame; every routine started with
            // StartCoRoutine depends on this call to progress.
            CoRoutine.Update();
        }

        void OnApplicationQuit()
        {
            // Polling stops first so no new check starts while the timer handlers are being
            // detached.
            StopCheckingInterface();
            _irdaApiBase.timeOutTimer.Elapsed -= OnTimeoutBase;

            // Detaching OnTimeout and clearing CoRoutine release the active API from this manager.
            if (_irdaApiActiveVersion != null)
            {
                _irdaApiActiveVersion.timeOutTimer.Elapsed -= OnTimeout;
                _irdaApiActiveVersion.CoRoutine = null;
                _irdaApiActiveVersion = null;
            }

            // Blocks the main thread for half a second before the application exits.
            Thread.Sleep(500);
        }

        public void StartCheckingInterface()
        {
            // Started by name so StopCheckingInterface can stop it with the matching string
            // overload; Unity only stops string-started coroutines that way.
            StartCoroutine("CheckInterfacePresence");
        }

        public void StopCheckingInterface()
        {
            // Errors from stopping are swallowed and only printed in debug mode.
            try
            {
                StopCoroutine("CheckInterfacePresence");
            }
            catch (Exception e)
            {
                if (Globals.isDebug)
                {
                    print(e.Message.ToString());
                }
            }
        }

        /// <summary>
        /// Runs forever on Unity's scheduler: refreshes the port list, waits 2 s, then acts on one
        /// of three states. No interface flagged and no port object shows the connect prompt;
        /// interface flagged but no port opens it; an open port shows the OK icons and waits for
        /// CheckDevicePresence, so such a cycle lasts about 7 s (2 s here plus its 5 s).
        /// </summary>
        private IEnumerator CheckInterfacePresence()
        {

            while (true)
            {
                _unitySerialPort.PopulateComPorts();
                yield return
                    new WaitForSeconds(2f);

                if (!Globals.InterfaceFound && _unitySerialPort.SerialPort == null)
                {
                    GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareInterfacciaUSB");
                    IconaConnessioneKO.SetActive(true);
                    IconaConnessioneOK.SetActive(false);
                    BtnRimozioneSicura.SetActive(false);
                }
                else if (_unitySerialPort.SerialPort == null)
                {
                    _unitySerialPort.OpenSerialPort();
                }
                else
                {
                    // A port object that exists but is closed falls through with no UI change
                    // until the next cycle.
                    if (_unitySerialPort.SerialPort.IsOpen)
                    {
                        IconaConnessioneKO.SetActive(false);
                        IconaConnessioneOK.SetActive(true);
                        BtnRimozioneSicura.SetActive(true);
                        // Waiting on the nested coroutine keeps CheckDevicePresence calls from
                        // overlapping across cycles.
                        yield return StartCoroutine(CheckDevicePresence());
                    }
                }
                yield return null;
            }
        }
        /// <summary>
        /// Starts a search when needed, refreshes the device icons and may start a connection
        /// check; the search and check run on CoRoutinePro, so the icons set here reflect the state
        /// before they finish.
        /// </summary>
        private IEnumerator CheckDevicePresence()
        {
            // searchingDevice stops a second search while the previous one is still waiting on the
            // device.
            if (Globals.InterfaceFound && !Globals.DeviceFound && !searchingDevice)
            {
                StartSearchDevice();
            }

            // While a sync is running no connection check is started, so PollingCounter does not
            // grow during a sync.
            if (Globals.DeviceFound)
            {
                IconaDeviceDisconnesso.SetActive(false);
                IconaDeviceConnesso.SetActive(true);
                //Se il Device e Connesso controllo se e ancora connesso
                if (!Globals.IsSynching)
                    CoRoutine.StartCoRoutine(CheckDeviceConnected(), null, 0.025f, true);
            }
            else
            {
                IconaDeviceDisconnesso.SetActive(true);
                IconaDeviceConnesso.SetActive(false);
                // The sync panel is hidden as well, since no device is flagged.
                GuiManager.PanelSincronizza.SetActive(false);
            }
            yield return new WaitForSeconds(5f);
            // PollingCounter is bumped by each CheckDeviceConnected and reset to 0 by
            // OnDeviceFound and OnDeviceNotFound, so with one check per cycle it reaches 12 after
            // twelve cycles with no found/not-found event, roughly 84 s at 7 s each; only the
            // exact value 12 starts the exit command.
            if (Globals.PollingCounter == 12)
            {
                CoRoutine.StartCoRoutine(DisconnectDevice(), null, 0.025f, true);
            }
        }

        /// <summary>
        /// Shows the waiting-for-connection text, then hands DeviceSearch to CoRoutinePro, so the
        /// search advances from Update rather than from Unity's coroutine scheduler.
        /// </summary>
        public void StartSearchDevice()
        {
            GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("InAttesaDiConnessione");
            CoRoutine.StartCoRoutine(DeviceSearch(), null, 0.025f, true);
        }

        /// <summary>
        /// Asks the device for its identity through the base API, then picks the matching API
        /// version; the reply bytes are read little-endian, with bytes 0–3 the serial number, byte
        /// 4 the model and bytes 5–6 the firmware.
        /// </summary>
        private IEnumerator DeviceSearch()
        {
            // Starts as a failed result, so any path that never replaces it ends in the not-found
            // branch.
            IrdaResult<IEnumerable<byte>> testResult = new IrdaResult<IEnumerable<byte>>(false);

            ushort _firmware = 0;
            byte _model = 0;
            uint _sn = 0;

            if (Globals.isDebug)
                Debug.Log("Eseguo il test di comunicazione TestComunication2");

            // If the test throws, this handler clears searchingDevice so later cycles can search
            // again.
            CoRoutine.Catch = (e) =>
            {
                searchingDevice = false;
                return e;
            };

            // Set before the first yield so CheckDevicePresence sees the search in progress.
            searchingDevice = true;
            yield return _irdaApiBase.TestComunication2();

            if (CoRoutine.ReturnVal is Exception)
            {
                var e = CoRoutine.ReturnVal as Exception;

                if (Globals.isDebug)
                    Debug.Log(e.Message + " Errore deviceSearch, testComunication");
                // Execution resumes after this yield with testResult still the failed default, so
                // it falls through to the not-found branch below.
                yield return null;
            }
            else
            {
                // Any other return value is only logged and likewise leaves testResult failed.
                if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<byte>>)
                {
                    testResult = (IrdaResult<IEnumerable<byte>>)CoRoutine.ReturnVal;
                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("unhandled value");
                }
            }


            CoRoutinePro.WaitForSeconds(0.1f);
            // TestComunication2 ha cambiato Catch: un'eccezione da qui in avanti non deve lasciare bloccata la ricerca
            CoRoutine.Catch = (e) => { searchingDevice = false; return e; };
            // Qui se il test ha successo posso leggere la versione firmware

            if (testResult.Result)
            {
                // The reply needs at least 7 bytes; a shorter one throws IndexOutOfRangeException,
                // which the catch rethrows.
                byte[] data = testResult.Data.ToArray();
                try
                {
                    // Firmware is the 16-bit value in bytes 5–6 with byte 6 high: bytes 0x84, 0x03
                    // give 0x0384 = 900, the threshold used below.
                    _firmware = (ushort)((data[6] << 8) | data[5]);
                    OnFWFound(_firmware);

                    _model = data[4];
                    OnModelFound(_model);

                    // Serial number is built from bytes 0–3 with byte 3 highest: bytes 0x10, 0x27,
                    // 0x00, 0x00 give 0x2710 = 10000.
                    _sn = (uint)((data[3] << 24) | (data[2] << 16) | (data[1] << 8) | data[0]);
                    OnSNFound(_sn);
                }
                catch (Exception)
                {
                    throw;
                }

                try
                {
                    // The previous active API is detached first; otherwise its timer would still
                    // call OnTimeout, which writes to whatever instance _irdaApiActiveVersion
                    // points to at that moment.
                    if (_irdaApiActiveVersion != null)
                    {
                        _irdaApiActiveVersion.timeOutTimer.Elapsed -= OnTimeout;
                        _irdaApiActiveVersion.CoRoutine = null;
                        _irdaApiActiveVersion = null;
                    }

                    // Firmware 900 and above always gets IrdaApiV3 with the identity results
                    // prefilled; below 900 the version comes from the compatibility list.
                    if (_firmware >= 900)
                    {
                        _irdaApiActiveVersion = new IrdaApiV3()
                        {
                            resultReadFW = new IrdaResult<int>(_firmware),
                            resultReadSN = new IrdaResult<uint>(_sn),
                            resultModel = new IrdaResult<byte>(_model)
                        };
                    }
                    else
                    {
                        // Needs an entry matching both firmware and model; SingleOrDefault returns
                        // null when there is none and throws when there are several, and that
                        // exception is absorbed by the empty catch below, leaving no active API.
                        DeviceCompatibility compatibleDevice = Globals.DeviceCompatibilityList.SingleOrDefault(s => (s.FirmwareVersion == _firmware && s.Model == _model));
                        if (compatibleDevice != null)
                        {
                            // A RevApi outside 0–3 creates no instance, so the assignments that
                            // follow throw NullReferenceException, which the empty catch absorbs;
                            // the result is the update-instructions path.
                            switch (compatibleDevice.RevApi)
                            {
                                case 0:
                                    _irdaApiActiveVersion = new IrdaApiV0();
                                    break;

                                case 1:
                                    _irdaApiActiveVersion = new IrdaApiV1();
                                    break;

                                case 2:
                                    _irdaApiActiveVersion = new IrdaApiV2();
                                    break;
                                case 3:
                                    _irdaApiActiveVersion = new IrdaApiV3();
                                    break;
                            }
                            _irdaApiActiveVersion.resultReadFW = new IrdaResult<int>(_firmware);
                            _irdaApiActiveVersion.resultReadSN = new IrdaResult<uint>(_sn);
                            _irdaApiActiveVersion.resultModel = new IrdaResult<byte>(_model);
                        }
                    }
                }
                catch (Exception)
                {
                }

                // With an API chosen, its timeout is routed to OnTimeout and it shares CoRoutine
                // before DeviceFoundEvent runs OnDeviceFound, which reads the identity results set
                // above.
                if (_irdaApiActiveVersion != null)
                {
                    _irdaApiActiveVersion.timeOutTimer.Elapsed += OnTimeout;
                    _irdaApiActiveVersion.CoRoutine = CoRoutine;
                    DeviceFoundEvent();
                }
                else
                {
                    // No usable API means the firmware/model pair is not supported, so the
                    // update-instructions panel is opened.
                    GuiManager.OpenPopup(PanelIstruzioniAggiornamento);
                    DeviceNotFoundEvent();
                }

            }
            else
            {

                // Only the debug log depends on the error code; DeviceNotFoundEvent is raised in
                // every failed case.
                if (testResult.ErrorCode != ErrorCodeType.SerialPortNotSet)
                {
                    if (Globals.isDebug)
                        Debug.Log("Nessun Device trovato.");
                }
                DeviceNotFoundEvent();
            }

            // Reached on every path that does not throw, releasing the search guard.
            searchingDevice = false;
        }
        /// <summary>
        /// Periodic check started by CheckDevicePresence while a device is flagged; it repeats the
        /// identity test on the base API and only acts when the reply fails or shows a serial
        /// number different from the connected device, in which case the API version is chosen
        /// again as in DeviceSearch.
        /// </summary>
        private IEnumerator CheckDeviceConnected()
        {
            IrdaResult<IEnumerable<byte>> testResult = new IrdaResult<IEnumerable<byte>>(false);

            ushort _firmware = 0;
            byte _model = 0;
            uint _sn = 0;

            // Pass-through handler: it leaves searchingDevice alone because no search is under way
            // at this point.
            CoRoutine.Catch = (e) =>
                {
                    return e;
                };
            if (Globals.isDebug)
                Debug.Log(" CheckDeviceConnected");

            // Skips the test while the base API is busy with another command, so the two never
            // interleave; the counter is still bumped at the end.
            if (!_irdaApiBase.commandRun)
            {
                yield return _irdaApiBase.TestComunication2();
                if (CoRoutine.ReturnVal is Exception)
                {
                    var e = CoRoutine.ReturnVal as Exception;
                    if (Globals.isDebug)
                        Debug.Log(e.Message + " Errore deviceSearch, testComunication");
                    // As in DeviceSearch, execution continues after this yield with a failed
                    // testResult, leading to the not-found branch.
                    yield return null;
                }
                else
                {
                    if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<byte>>)
                    {
                        testResult = (IrdaResult<IEnumerable<byte>>)CoRoutine.ReturnVal;
                    }
                    else
                    {
                        if (Globals.isDebug)
                            Debug.Log("unhandled value");
                    }
                }

                // Qui se il test ha successo posso leggere la versione firmware
                if (testResult.Result)
                {

                    byte[] data = testResult.Data.ToArray();
                    try
                    {
                        _firmware = (ushort)((data[6] << 8) | data[5]);
                        _model = data[4];
                        _sn = (uint)((data[3] << 24) | (data[2] << 16) | (data[1] << 8) | data[0]);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    if (Globals.isDebug)
                        Debug.Log("DEVICE ANCORA CONNESSO.");

                    // Serials are compared as decimal strings, the same format OnDeviceFound
                    // stores, so bytes 0x10, 0x27, 0, 0 give "10000"; an equal serial, or no
                    // connected record, leaves everything as it is.
                    if (Globals.ConnectedDevice != null && Globals.ConnectedDevice.msserial_number != _sn.ToString())
                    {
                        // Marked as searching so CheckDevicePresence does not start a parallel
                        // search while the API is being chosen again.
                        searchingDevice = true;
                        // un'eccezione da qui in avanti non deve lasciare bloccata la ricerca del dispositivo
                        CoRoutine.Catch = (e) => { searchingDevice = false; return e; };
                        try
                        {
                            if (_irdaApiActiveVersion != null)
                            {
                                _irdaApiActiveVersion.timeOutTimer.Elapsed -= OnTimeout;
                                _irdaApiActiveVersion.CoRoutine = null;
                                _irdaApiActiveVersion = null;
                            }
                            // Same selection rules as DeviceSearch: 900 and above is IrdaApiV3,
                            // otherwise the compatibility list.
                            if (_firmware >= 900)
                            {
                                _irdaApiActiveVersion = new IrdaApiV3()
                                {
                                    resultReadFW = new IrdaResult<int>(_firmware),
                                    resultReadSN = new IrdaResult<uint>(_sn),
                                    resultModel = new IrdaResult<byte>(_model)
                                };
                            }
                            else
                            { 
                                DeviceCompatibility compatibleDevice = Globals.DeviceCompatibilityList.SingleOrDefault(s => (s.FirmwareVersion == _firmware && s.Model == _model));
                                if (compatibleDevice != null)
                                {
                                    switch (compatibleDevice.RevApi)
                                    {
                                        case 0:
                                            _irdaApiActiveVersion = new IrdaApiV0();
                                            break;

                                        case 1:
                                            _irdaApiActiveVersion = new IrdaApiV1();
                                            break;

                                        case 2:
                                            _irdaApiActiveVersion = new IrdaApiV2();
                                            break;
                                        case 3:
                                            _irdaApiActiveVersion = new IrdaApiV3();
                                            break;
                                    }
                                    _irdaApiActiveVersion.resultReadFW = new IrdaResult<int>(_firmware);
                                    _irdaApiActiveVersion.resultReadSN = new IrdaResult<uint>(_sn);
                                    _irdaApiActiveVersion.resultModel = new IrdaResult<byte>(_model);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        if (_irdaApiActiveVersion != null)
                        {
                            _irdaApiActiveVersion.timeOutTimer.Elapsed += OnTimeout;
                            _irdaApiActiveVersion.CoRoutine = CoRoutine;
                            DeviceFoundEvent();
                        }
                        else
                        {
                            GuiManager.OpenPopup(PanelIstruzioniAggiornamento);
                            DeviceNotFoundEvent();
                        }
                        searchingDevice = false;
                    }

                }
                else
                {
                    if (Globals.isDebug)
                        Debug.Log("Nessun Device trovato.");
                    // OnDeviceNotFound resets PollingCounter to 0, and the increment below then
                    // makes it 1.
                    DeviceNotFoundEvent();
                }
            }
            else
            {
                if (Globals.isDebug)
                    Debug.Log("CHECK CONNECTION BUT COMMAND IS RUNNING");
            }
            // Runs on every path that does not throw, including the busy case; after a found or
            // not-found event this leaves the counter at 1.
            Globals.PollingCounter++;
        }


        /// <summary>
        /// Sends ExitPcLink through the base API and then reports the device as gone, whatever the
        /// command returned; when the base API is busy nothing is sent and no event is raised.
        /// </summary>
        private IEnumerator DisconnectDevice()
        {
            IrdaResult<Boolean> testResult = new IrdaResult<Boolean>(false);
            CoRoutine.Catch = (e) =>
                {
                    return e;
                };

            if (!_irdaApiBase.commandRun)
            {
                yield return _irdaApiBase.ExitPcLink();
                DeviceNotFoundEvent();
            }
            else
            {
                if (Globals.isDebug)
                    Debug.Log("CHECK CONNECTION BUT COMMAND IS RUNNING");
            }
        }

        /// <summary>
        /// Asks a running sync to stop through Globals.StopSynch before scheduling the close, so
        /// the sync has the 2-second wait in _disconnectInterface in which to see the flag.
        /// </summary>
        public void DisconnectInterface(GameObject panelRimozioneSicura)
        {
            if (Globals.IsSynching)
                Globals.StopSynch = true;

            CoRoutine.StartCoRoutine(_disconnectInterface(panelRimozioneSicura), null, 0.025f, true);
        }

        /// <summary>
        /// Closes the port only after 2 s, then opens the given safe-removal panel and puts the
        /// status text and button back in the no-interface state.
        /// </summary>
        private IEnumerator _disconnectInterface(GameObject panelRimozioneSicura)
        {

            yield return new WaitForSeconds(2f);
            _unitySerialPort.CloseSerialPort();
            GuiManager.OpenPopup(panelRimozioneSicura);
            GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareInterfacciaUSB");
            BtnRimozioneSicura.SetActive(false);

        }
        void UnitySerialPort_SerialDataParseEvent(List<byte> rawData)
        {
            if (Globals.isDebug)
                print("Data Recieved IRDAManager - " + rawData.Count + " bytes.");
        }

        void UnitySerialPort_SerialPortSentDataEvent(string data)
        {
            if (Globals.isDebug)
                print("Sent data: " + data);
        }

        void UnitySerialPort_SerialPortSentLineDataEvent(string data)
        {
            if (Globals.isDebug)
                print("Sent data as line: " + data);
        }

        /// <summary>
        /// Reads the log headers from the active API right after a device is found; a non-empty
        /// list opens the sync confirmation, an empty or null list does nothing, and an exception
        /// shows the connect-device prompt.
        /// </summary>
        private IEnumerator CheckNewDives()
        {
            IrdaResult<IEnumerable<Evbetro.IrdaApi.Data.HeaderMiniRaw>> dataHeaders =
                new IrdaResult<IEnumerable<Evbetro.IrdaApi.Data.HeaderMiniRaw>>(ErrorCodeType.GenericError);

            CoRoutine.Catch = (e) =>
              {
                  return e;
              };
            yield return _irdaApiActiveVersion.ReadLogHeaders();

            if (CoRoutine.ReturnVal is Exception)
            {
                GameObject.Find("StatusText").GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo"); ;

            }
            else
            {
                if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<Evbetro.IrdaApi.Data.HeaderMiniRaw>>)
                {
                    dataHeaders = (IrdaResult<IEnumerable<Evbetro.IrdaApi.Data.HeaderMiniRaw>>)CoRoutine.ReturnVal;
                   
                    if (dataHeaders.Data != null && dataHeaders.Data.Count() > 0)
                    {
                     

                        if (Globals.isDebug)
                            Debug.Log("Trovati " + dataHeaders.Data.Count() + " headers da scaricare");

                        GuiManager.OpenConfermaSynch();
                    }
                }
            }
        }

        /// <summary>
        /// Timer handler for the base API: marks it timed out and clears commandRun, so the checks
        /// gated on commandRun can run again.
        /// </summary>
        private void OnTimeoutBase(System.Object sender, System.Timers.ElapsedEventArgs e)
        {
            _irdaApiBase.timeoutError = true;
            _irdaApiBase.commandRun = false;
        }


        /// <summary>
        /// Same for the active API; it reads _irdaApiActiveVersion when the timer fires, which is
        /// why an instance's handler is removed before the field is replaced.
        /// </summary>
        private void OnTimeout(System.Object sender, System.Timers.ElapsedEventArgs e)
        {
            _irdaApiActiveVersion.timeoutError = true;
            _irdaApiActiveVersion.commandRun = false;
        }


        /// <summary>
        /// Loads or creates the database record for the device identified by the active API,
        /// publishes it in Globals, writes the status text and then checks for new dives.
        /// </summary>
        public void OnDeviceFound()
        {
            Globals.ConnectedDevice = null;
            // Resetting PollingCounter restarts the twelve-check countdown for the device just
            // found.
            Globals.PollingCounter = 0;
            // Lookup passes both the decimal serial string and the model byte read by the active
            // API.
            _connectedDevice = Device.GetBySerialNumber(Globals.Db, _irdaApiActiveVersion.resultReadSN.Data.ToString(), _irdaApiActiveVersion.resultModel.Data);

            //Recupero il device dal database se già esiste
            if (_connectedDevice != null)
            {

                // Existing device: only the last-synchronisation time is updated, stored with
                // DateTime.ToString in the current culture's format.
                _connectedDevice.msultima_sincronizzazione = DateTime.Now.ToString();
                _connectedDevice.Save();

                Globals.ConnectedDevice = _connectedDevice;
                Globals.DeviceFound = true;
                Globals.LogbookDataSelected = null;

                if (Globals.isDebug)
                    Debug.Log("Device FOUND " + Globals.DeviceFound.ToString());
            }
            else
            {
                //Nuovo dispositivo e non ho mai sincronizzato
                try
                {
                    // New device: the record's name defaults to the serial number until the user
                    // renames it.
                    _connectedDevice = new Device(Globals.Db);
                    _connectedDevice.msfw_version = _irdaApiActiveVersion.resultReadFW.Data.ToString();
                    _connectedDevice.msserial_number = _irdaApiActiveVersion.resultReadSN.Data.ToString();
                    _connectedDevice.mnmodel_type = _irdaApiActiveVersion.resultModel.Data;
                    _connectedDevice.msname = _irdaApiActiveVersion.resultReadSN.Data.ToString();
                    _connectedDevice.msultima_sincronizzazione = System.DateTime.Now.ToString();
                    _connectedDevice.Save();

                    Globals.ConnectedDevice = _connectedDevice;
                    Globals.DeviceFound = true;
                    // NewDeviceFound is set only for a freshly created record.
                    Globals.NewDeviceFound = true;
                }
                catch (Exception ex)
                {
                    // A failed save is only logged; the rename popup in finally still opens.
                    Debug.LogError(ex.Message);
                }
                finally
                {
                    //Apro il popup per assegnare un nome personalizzato
                    GuiManager.OpenCambiaNome();
                }
                if (Globals.isDebug)
                    Debug.Log("New device Found!");
            }
            // The status text uses the name stored in the database, fetched again by serial and
            // model, so a name set earlier is shown instead of the serial.
            GuiManager.Fill_DropDownDevice();
            // Each language id picks a hard-coded phrase; any id without its own case falls back
            // to the same text as id 1.
            switch (Globals.ApplicationPreference.mnID_Lingua)
            {
                case 1:
                    GameObject.Find("StatusText").GetComponent<Text>().text = "Dispositivo " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname  + " collegato";
                    break;
                case 2:
                    GameObject.Find("StatusText").GetComponent<Text>().text = "Device " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname + " connected";
                    break;
                case 3:
                    GameObject.Find("StatusText").GetComponent<Text>().text = "Appareil " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname+ " connecté";
                    break;
                case 4:
                    GameObject.Find("StatusText").GetComponent<Text>().text =   "Angeschlossene " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname+ " gerät";
                    break;
                case 5:
                    GameObject.Find("StatusText").GetComponent<Text>().text =   "Dispositivo " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname + " conectado";
                    break;
                case 6:
                    GameObject.Find("StatusText").GetComponent<Text>().text = "电器 " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname + " 连接的";
                    break;
                default:
                    GameObject.Find("StatusText").GetComponent<Text>().text = "Dispositivo " + Device.GetBySerialNumber(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type).msname + " collegato";
                    break;
            }
            // CheckNewDives needs the active API, which is already set because this handler is
            // raised only from the found branches.
            CoRoutine.StartCoRoutine(CheckNewDives(), null, 0.025f, true);


        }
        /// <summary>
        /// Clears the found and syncing flags, shows the disconnected icon and restarts the polling
        /// countdown.
        /// </summary>
        public void OnDeviceNotFound()
        {
            Globals.DeviceFound = false;
            Globals.IsSynching = false;
            IconaDeviceDisconnesso.SetActive(true);
            IconaDeviceConnesso.SetActive(false);
            Globals.PollingCounter = 0;
            if (Globals.isDebug)
                Debug.Log("Device NOT FOUND " + Globals.DeviceFound.ToString());
        }
        /// <summary>
        /// Drops the interface: closing and nulling the port sends CheckInterfacePresence back to
        /// the connect prompt and stops Update from advancing CoRoutinePro.
        /// </summary>
        public void OnConnectionIrdaLost()
        {
            Globals.InterfaceFound = false;

            if (_unitySerialPort.SerialPort != null)
            {
                if (_unitySerialPort.SerialPort.IsOpen)
                {
                    _unitySerialPort.SerialPort.Close();
                }
                _unitySerialPort.SerialPort = null;

            }

            if (Globals.isDebug)
                Debug.Log("CONNESSIONE PERSA!!!");

            OnDeviceNotFound();

        }
        /// <summary>
        /// The three found helpers only log the decoded identity in debug mode.
        /// </summary>
        private void OnSNFound(uint sn)
        {
            if (Globals.isDebug)
                Debug.Log("Device SN " + sn);
        }
        private void OnFWFound(int fw)
        {
            if (Globals.isDebug)
                Debug.Log("Device FW " + fw);
        }
        private void OnModelFound(uint m)
        {
            if (Globals.isDebug)
                Debug.Log("Model Number " + m);
        }


        /// <summary>
        /// The public forwarding coroutines share one pattern: a pass-through Catch, one call on
        /// the active API, then DeviceNotFoundEvent if the shared ReturnVal holds an exception;
        /// they need a successful search first, since the active API is null before it.
        /// </summary>
        public IEnumerator ReadDataTime()
        {
            CoRoutine.Catch = (e) =>
                {
                    return e;
                };

            yield return _irdaApiActiveVersion.ReadDataTime();

            if (CoRoutine.ReturnVal is Exception)
            {
                DeviceNotFoundEvent();
            }
        }
        public IEnumerator WriteDateTime(DateTime dateTime)
        {

            CoRoutine.Catch = (e) =>
            {
                return e;
            };
            yield return _irdaApiActiveVersion.WriteDateTime(dateTime);
            if (CoRoutine.ReturnVal is Exception)
            {
                DeviceNotFoundEvent();
            }

        }
        public IEnumerator ReadTimeFormat()
        {
            CoRoutine.Catch = (e) =>
            {
                return e;
            };
            yield return _irdaApiActiveVersion.ReadTimeFormat();
            if (CoRoutine.ReturnVal is Exception)
            {
                DeviceNotFoundEvent();
            }
        }

        public IEnumerator WriteTimeFormat(TimeFormatType format)
        {
            CoRoutine.Catch = (e) =>
            {
                return e;
            };
            yield return _irdaApiActiveVersion.WriteTimeFormat(format);
            if (CoRoutine.ReturnVal is Exception)
            {
                DeviceNotFoundEvent();
            }
        }
        public IEnumerator ReadUMSystem()
        {
            CoRoutine.Catch = (e) =>
            {
                return e;
            };
            yield return _irdaApiActiveVersion.ReadUMSystem();
            if (CoRoutine.ReturnVal is Exception)
            {
                DeviceNotFoundEvent();
            }

        }

        public IEnumerator writeUMSystem(UMSystemType umSystem)
        {
            CoRoutine.Catch = (e) =>
            {
                return e;
            };
            yield return _irdaApiActiveVersion.writeUMSystem(umSystem);
            if (CoRoutine.ReturnVal is Exception)
            {
                DeviceNotFoundEvent();
            }
        }
        /// <summary>
        /// Unlike CheckNewDives, a failure here raises DeviceNotFoundEvent instead of changing the
        /// status text.
        /// </summary>
        public IEnumerator ReadLogHeaders()
        {
            CoRoutine.Catch = (e) =>
            {
                return e;
            };
            yield return _irdaApiActiveVersion.ReadLogHeaders();
            if (CoRoutine.ReturnVal is Exception)
            {
                DeviceNotFoundEvent();
            }
        }

        /// <summary>
        /// An exception while reading the given headers also clears the found and syncing flags
        /// through OnDeviceNotFound.
        /// </summary>
        public IEnumerator ReadLog(List<HeaderMiniRaw> headerLogList)
        {
            CoRoutine.Catch = (e) =>
            {
                return e;
            };
            yield return _irdaApiActiveVersion.ReadLog(headerLogList);
            if (CoRoutine.ReturnVal is Exception)
            {
                DeviceNotFoundEvent();
            }

        }

    }
}
