/*
 * Drives a device over a serial link with two protocols: short MinProtocol request/reply frames
 * for commands and settings, and XModem transfers for bulk data such as the logbook header table.
 * Each public operation is a coroutine that follows the same steps. It checks the port and the
 * shared busy flag, sends one command through sendMinProtCommand, and yields once per frame until
 * a receive callback clears commandRun. It then decodes the ACK payload into an IrdaResult, which
 * it yields. Errors from nested routines are read back from CoRoutine.ReturnVal as Exception
 * objects, told apart by their Message text. ReadLogHeaders and ReadLog form the sync flow:
 * identify and store the device, list the headers not yet imported, then pass each one to the
 * virtual download methods, which are empty in this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Evbetro.Data;
using Evbetro.IrdaApi.MinProt;
using Evbetro.IrdaApi.XModem;
using Evbetro.IrdaApi.Utils;
using System.Diagnostics;
using Evbetro.IrdaApi.Exceptions;
using Evbetro.IrdaApi.Data;
using Debug = UnityEngine.Debug;
using Evbetro.IrdaApi.Extension;

namespace Evbetro.IrdaApi
{
    /// <summary>
    /// Link state is held in instance fields: the busy flag, the timeout timer and the last reply.
    /// So one instance carries one command exchange at a time, and every public routine refuses to
    /// start while another is in progress.
    /// </summary>
    public class IrdaApiBase
    {
        #region Command Constant

        /// <summary>
        /// Command identifiers sent as the command byte of a MinProtCommand. Each constant value
        /// fits in a byte, which lets these int constants be passed where sendMinProtCommand takes
        /// a byte. The values must match the codes the device decodes.
        /// </summary>
        protected const int TEST_CONNECTION = 0x00;
        protected const int RD_FW_VERSION = 0x01;
        protected const int RD_HARDWARE_VERSION = 0x02;
        protected const int WR_HARDWARE_VERSION = 0x03;
        protected const int WR_EVBETRO_SN = 0x04;
        protected const int RD_EVBETRO_SN = 0x05;
        protected const int WR_ACS_SN = 0x06;
        protected const int RD_ACS_SN = 0x07;
        protected const int RESET_BATTERY_CHANGE = 0x08;
        protected const int RD_BATTERY_CHANGE = 0x09;
        protected const int WR_TIMECALIB_VALUE = 0x0A;
        protected const int RD_TIMECALIB_VALUE = 0x0B;
        protected const int WR_MEMORY = 0x0C;
        protected const int RD_PRESSURE = 0x0D;
        protected const int RD_TEMPERATURE = 0x0E;
        protected const int RD_AUTOZERO = 0x0F;
        protected const int WR_UM_SYSTEM = 0x10;
        protected const int RD_UM_SYSTEM = 0x11;
        protected const int RD_SYSTEM_TIME = 0x12;
        protected const int WR_SYSTEM_TIME = 0x13;
        protected const int WR_TIME_FORMAT = 0x14;
        protected const int RD_TIME_FORMAT = 0x15;
        protected const int RD_VBATTERY_RAW = 0x16;
        protected const int RD_HIST_MAXDEPTH = 0x17;
        protected const int RD_HIST_DIVETIME = 0x18;
        protected const int RESET_ALGO = 0x19;
        protected const int GO_TO_SLEEP_MODE = 0x1A;
        protected const int REBOOT_DEVICE = 0x1B;
        protected const int START_BOOTLOADER = 0x1C;
        protected const int EXIT_PCLINK = 0x1D;
        protected const int SOFT_FACTORY_RESET = 0x1E;
        protected const int HARD_FACTORY_RESET = 0x1F;
        /// <summary>
        /// RD_HEADER_LOGBOOK is answered first with an ACK frame and then with an XModem transfer
        /// carrying the header table, as DownloadHeaderMini shows.
        /// </summary>
        protected const int RD_MEMORY = 0x20;
        protected const int RD_HEADER_LOGBOOK = 0x21;
        protected const int RD_LOGBOOK = 0x22;
        /// <summary>
        /// Numbering jumps here from 0x22 to 0x26 and then to 0x2A. RD_MODEL is the code
        /// ReadModelEvbetro sends.
        /// </summary>
        protected const int RD_MODEL = 0x26;
        protected const int WR_DATE_FORMAT = 0x2A;
        protected const int RD_DATE_FORMAT = 0x2B;

        #endregion

        // Properties
        protected UnitySerialPort unitySerialPort = UnitySerialPort.Instance;

        // Timeouts
        protected const int TIMEOUT_MIN_PROT = 3000; //< timeout in ms		
        /// <summary>
        /// TIMEOUT_XMODEM is also the restart interval used by onXModemPacketReceive. During a
        /// transfer it therefore limits the silence between two packets, not the length of the
        /// whole transfer. TIMEOUT_MIN_PROT bounds the wait for a single MinProtocol reply.
        /// </summary>
        protected const int TIMEOUT_XMODEM = 5000; //< timeout in ms

        // Attributes
        private XModemProtocol xModem512 = null;
        /// <summary>
        /// Each protocol object lives only inside the using block of the routine that creates it.
        /// The field keeps a reference so event handlers can reach the live instance during the
        /// transfer; for example, onXModemReceiveEnd reads xModem512.
        /// </summary>
        private XModemProtocol xModem128 = null;
        private MinProtocol minProt = null;
        /// <summary>
        /// A single lock object guards _commandRun. The wait loops and the protocol callbacks all
        /// read and write the flag under the same lock.
        /// </summary>
        private object commandRunLock = new object();
        /// <summary>
        /// Busy flag, set when a command is sent and cleared by the reply, end or error callback.
        /// While it is set, every public command routine yields CommunicationBusy instead of
        /// sending.
        /// </summary>
        private bool _commandRun = false;
        /// <summary>
        /// Set only by onXModemErrorReceive and reset at the start of receiveXModemData. It is
        /// checked after the wait loop, and only after the timeout check.
        /// </summary>
        private bool xModemReceiveError = false;
        /// <summary>
        /// Payload of the last MinProtocol reply, replaced by every reply. Decoders index it
        /// directly, so a reply shorter than the layout they expect raises
        /// IndexOutOfRangeException.
        /// </summary>
        private byte[] minProtPayloadReceive = null;
        /// <summary>
        /// Command byte of the last reply. Routines compare it with MinProtocol.ACK, and any other
        /// value is handled the same way as a NACK.
        /// </summary>
        protected byte minProtCommandReceive;
        /// <summary>
        /// Bytes of the last completed XModem receive, after de-stuffing. It is replaced by a new
        /// list at each end of transfer, and DownloadHeaderMini consumes it by slicing.
        /// </summary>
        protected List<byte> xModemDataReceive;

        /// <summary>
        /// Filled by ReadLogHeaders from the identification payload. Other code can read the serial
        /// number, model and firmware from these fields after a sync without sending another
        /// command.
        /// </summary>
        public IrdaResult<uint> resultReadSN;
        public IrdaResult<byte> resultModel;
        public IrdaResult<int> resultReadFW;

        // Augments
        public bool timeoutError = false;
        /// <summary>
        /// One timer is shared by every command. Each routine sets Interval, starts the timer after
        /// sending and stops it after the wait. timeoutError is only looked at once the wait loop
        /// has ended.
        /// </summary>
        public System.Timers.Timer timeOutTimer = new System.Timers.Timer();
        /// <summary>
        /// Coroutine runner through which nested routines pass results: ReturnVal carries the last
        /// value or exception, and Catch decides how exceptions are handled. Every routine replaces
        /// Catch on entry, so the routine entered most recently sets the active hook.
        /// </summary>
        public CoRoutinePro CoRoutine;

        /// <summary>
        /// Lock-protected wrapper around _commandRun. The wait loops poll it once per frame until a
        /// callback lowers it.
        /// </summary>
        public bool commandRun
        {
            get
            {
                lock (commandRunLock) { return _commandRun; }
            }
            set
            {
                lock (commandRunLock) { _commandRun = value; }
            }
        }

        // Funtions

        protected IEnumerator sendMinProtCommand(byte command, int timeoutMs)
        {
            // This overload sends a command with no payload. Any Exception left in ReturnVal by
            // the inner call becomes a new Exception whose Message is "TimeoutException". Callers
            // depend on that exact text.
            CoRoutine.Catch = e =>
            {
                UnityEngine.Debug.Log("eccezione in sendMinProtCommand 1");
                return e;
            };
            yield return sendMinProtCommand(command, null, timeoutMs);
            // Any exception from the inner call, not only a timeout, leaves here with the same
            // message. So the callers' Message == "TimeoutException" test matches whenever
            // ReturnVal is an Exception.
            if (CoRoutine.ReturnVal is Exception)
                throw new Exception("TimeoutException");
        }

        /// <summary>
        /// Sends one command frame, then yields once per frame until onMinProtReceive clears
        /// commandRun. The MinProtocol instance is disposed when the wait ends or when an exception
        /// leaves the using block.
        /// </summary>
        protected IEnumerator sendMinProtCommand(byte command, IEnumerable<byte> payload, int timeoutMs)
        {
            if (Globals.isDebug)
                UnityEngine.Debug.Log("sendMinProtCommand --- serial port " + unitySerialPort.SerialPort.IsOpen.ToString() + " command run " + commandRun.ToString());

            CoRoutine.Catch = e =>
            {
                UnityEngine.Debug.LogError("eccezione in sendMinProtCommand 2");
                return e;
            };

            // onMinProtReceive is given to the constructor, so the reply to this command is
            // written into minProtCommandReceive and minProtPayloadReceive.
            using (minProt = new MinProtocol(unitySerialPort.SerialPort, onMinProtReceive))
            {
                // Reset before sending, so a timeout flag left by the previous command cannot fail
                // this one.
                timeoutError = false;

                // Interval is set while the timer is stopped, so the new value applies from the
                // Start call below.
                timeOutTimer.Interval = timeoutMs;

                // payload.ToArray() turns any IEnumerable into the array the frame needs. A null
                // payload uses the constructor that takes only the command.
                if (payload != null)
                    minProt.Send(new MinProtCommand(command, payload.ToArray()));
                else
                    minProt.Send(new MinProtCommand(command));

                // comando in corso solo se inviato: un invio fallito non lascia occupata la comunicazione
                commandRun = true;
                // The timer starts only after Send returns, so time spent writing the frame is not
                // counted against timeoutMs.
                timeOutTimer.Start();

                // Cooperative wait: each yield hands control back for one frame. The loop only
                // ends when commandRun becomes false.
                while (commandRun)
                    yield return null;

                // Stopped before the flags are checked, so it does not keep counting into the next
                // command's setup.
                timeOutTimer.Stop();

                // The exception thrown here is passed back through CoRoutine.Catch. Callers then
                // find it in ReturnVal instead of receiving it as an unwound throw.
                if (timeoutError)
                {
                    if (Globals.isDebug)
                        UnityEngine.Debug.LogError("Timeout sendMinProtCommand");
                    throw new Exception("TimeoutException");
                }
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Risposta ricevuta correttamente");
            }
        }

        /// <summary>
        /// Receive callback. It stores the command byte and payload first and only then clears
        /// commandRun, so the waiting routine never sees the flag lowered while the reply fields
        /// still hold the previous command's data.
        /// </summary>
        private void onMinProtReceive(object sender, CommandReceiveEventArg e)
        {
            if (Globals.isDebug)
                UnityEngine.Debug.Log("onMinProtReceive sollevato");
            minProtCommandReceive = e.FrameCommand.Command;
            minProtPayloadReceive = e.FrameCommand.Payload;
            commandRun = false;
        }

        /// <summary>
        /// Receives a bulk transfer in 512-byte XModem packets, after an earlier ACK has opened it.
        /// timeoutMs covers the wait until the first packet. Each received packet then restarts the
        /// timer with TIMEOUT_XMODEM.
        /// </summary>
        protected IEnumerator receiveXModemData(int timeoutMs)
        {
            CoRoutine.Catch = e =>
            {
                return e;
            };

            using (xModem512 = new XModemProtocol(unitySerialPort.SerialPort, PacketType.PacketLen512))
            {
                xModemReceiveError = false;

                // Handlers are attached before Receive() starts the transfer, so no end, error or
                // packet event can fire before a handler is listening.
                xModem512.ReceiveEnd += onXModemReceiveEnd;
                xModem512.ErrorReceive += onXModemErrorReceive;
                xModem512.ReceivePacket += onXModemPacketReceive;

                // commandRun is raised after Receive() is called. It stays true until
                // onXModemReceiveEnd or onXModemErrorReceive lowers it.
                xModem512.Receive();
                commandRun = true;
                timeOutTimer.Interval = timeoutMs;
                timeOutTimer.Start();

                while (commandRun)
                    yield return null;

                timeOutTimer.Stop();

                // The timeout is checked before the receive error, so a run that ends with both
                // flags set reports TimeoutException.
                if (timeoutError)
                {
                    if (Globals.isDebug)
                        UnityEngine.Debug.Log("receiveXModemData TimeoutException");
                    throw new Exception("TimeoutException");
                }
                if (xModemReceiveError)
                {
                    if (Globals.isDebug)
                        UnityEngine.Debug.Log("receiveXModemData ReceiveErrorException");
                    throw new Exception("ReceiveErrorException");
                }
            }
        }

        /// <summary>
        /// End-of-transfer callback. DeStuffingResult runs first so that DataReceived holds the
        /// processed bytes. They are then copied into a new list before the busy flag drops and the
        /// waiting routine resumes.
        /// </summary>
        private void onXModemReceiveEnd(object sender, EventArgs e)
        {
            if (Globals.isDebug)
                UnityEngine.Debug.Log("onXModemReceiveEnd");
            xModem512.DeStuffingResult();
            xModemDataReceive = xModem512.DataReceived.ToList();
            commandRun = false;
        }

        /// <summary>
        /// Error callback. It raises xModemReceiveError and lowers the busy flag, so
        /// receiveXModemData leaves its loop and throws "ReceiveErrorException".
        /// </summary>
        private void onXModemErrorReceive(object sender, EventArgs e)
        {
            if (Globals.isDebug)
                UnityEngine.Debug.Log("onXModemErrorReceive");
            xModemReceiveError = true;
            commandRun = false;
        }

        /// <summary>
        /// Per-packet callback. Stopping, setting and restarting the timer resets its countdown, so
        /// a long transfer only times out after TIMEOUT_XMODEM ms pass with no packet.
        /// </summary>
        private void onXModemPacketReceive(object sender, EventArgs e)
        {
            if (Globals.isDebug)
                UnityEngine.Debug.Log("onXModemPacketReceive");
            timeOutTimer.Stop();
            timeOutTimer.Interval = TIMEOUT_XMODEM;
            timeOutTimer.Start();
        }

        /// <summary>
        /// Sends data in 128-byte XModem packets and waits on the same busy flag and timer as the
        /// receive path. On failure it throws TimeoutException and ReceiveErrorException objects
        /// rather than plain Exceptions told apart by Message.
        /// </summary>
        private IEnumerator sendXModemData(IEnumerable<byte> data, int timeoutMs)
        {
            using (xModem128 = new XModemProtocol(unitySerialPort.SerialPort, PacketType.PacketLen128))
            {
                // Here the busy flag is raised before Send, so the link counts as busy while the
                // packets are being written.
                commandRun = true;

                xModem128.Send(data);

                timeOutTimer.Interval = timeoutMs;
                timeOutTimer.Start();

                while (commandRun == true)
                    yield return null;

                timeOutTimer.Stop();

                if (timeoutError == true)
                    throw new TimeoutException();
                if (xModemReceiveError == true)
                    throw new ReceiveErrorException();
            }
        }

        /// <summary>
        /// Checks the link by sending TEST_CONNECTION and yields an IrdaResult&lt;bool&gt;. The
        /// result is true on ACK and GenericError on any other reply; the guards yield
        /// SerialPortNotSet or CommunicationBusy.
        /// </summary>
        public IEnumerator TestComunication()
        {
            // This initial value is never yielded: each guard yields its own new result, and the
            // reply branch replaces this one before yielding it.
            IrdaResult<bool> result = new IrdaResult<bool>(false);

            if (Globals.isDebug)
                UnityEngine.Debug.Log("testComunication --- serial port: " + (unitySerialPort.SerialPort != null && unitySerialPort.SerialPort.IsOpen).ToString() + " - command run: " + commandRun.ToString());
            // Exceptions from the nested send are kept as values instead of being rethrown, so the
            // step after the yield can inspect ReturnVal.
            CoRoutine.Catch = e =>
            {
                return e;
            };
            // A null port is reported before the busy check. Neither guard sends anything to the
            // device.
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: Nessuna porta seriale aperta");
                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            yield return sendMinProtCommand(TEST_CONNECTION, TIMEOUT_MIN_PROT);
            if (CoRoutine.ReturnVal is Exception)
            {
                // Because the two-argument overload gives every nested exception this message,
                // this branch runs for any failure of the send. The routine then rethrows to its
                // own caller instead of yielding a result.
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout comunicazione con il target."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                // Only the reply's command byte decides success here; the payload is ignored.
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }

                    result = new IrdaResult<bool>(true);
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Same exchange as TestComunication, but an ACK yields the reply payload as bytes.
        /// ReadLogHeaders decodes that payload into serial number, model and firmware.
        /// </summary>
        public IEnumerator TestComunication2()
        {
            IrdaResult<IEnumerable<byte>> result = new IrdaResult<IEnumerable<byte>>(false);

            if (Globals.isDebug)
                UnityEngine.Debug.Log("testComunication --- serial port: " + (unitySerialPort.SerialPort != null && unitySerialPort.SerialPort.IsOpen).ToString() + " - command run: " + commandRun.ToString());
            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: Nessuna porta seriale aperta");
                yield return new IrdaResult<IEnumerable<byte>>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<IEnumerable<byte>>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            yield return sendMinProtCommand(TEST_CONNECTION, TIMEOUT_MIN_PROT);
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout comunicazione con il target."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }

                    // The ACK payload becomes the result data. ReadLogHeaders later indexes bytes
                    // 0 to 6 of it.
                    result = new IrdaResult<IEnumerable<byte>>(minProtPayloadReceive);
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<IEnumerable<byte>>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Reads the logbook header table. It sends RD_HEADER_LOGBOOK and, after an ACK, receives
        /// the table over XModem and cuts it into HeaderMiniRaw records.
        /// </summary>
        public IEnumerator DownloadHeaderMini()
        {
            var result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);

            CoRoutine.Catch = e =>
            {
                return e;
            };
            // Unlike the other commands, this one first requires Globals.DeviceFound and yields
            // GenericError when no device is known.
            if (!Globals.DeviceFound)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.LogError("Errore: Device lost.");
                yield return new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);
                yield break;
            }
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.LogError("Errore: SerialPort = Null");
                yield return new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.LogError("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            // The command itself only asks for the table. Its ACK carries no header data.
            yield return sendMinProtCommand(RD_HEADER_LOGBOOK, TIMEOUT_MIN_PROT);
            //Controlla se ci sono state eccezioni dentro il comando
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.LogError("Timeout downloadHeaderMini."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("ACK ricevuto");
                    // The header bytes arrive in this following XModem receive, which shares the
                    // busy flag and timer with the command just finished.
                    yield return receiveXModemData(TIMEOUT_XMODEM);
                    if (CoRoutine.ReturnVal is Exception)
                    {
                        var e = (Exception)CoRoutine.ReturnVal;
                        // The two Message texts map to the two failures receiveXModemData can
                        // raise. Each is rethrown under the same text, so the caller's ReturnVal
                        // test sees it.
                        if (e.Message == "TimeoutException")
                        {
                            
                            UnityEngine.Debug.LogError("Timeout downloadHeaderMini, receiveXModemData.");
                            result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.TimeoutComunication);
                            throw new Exception("TimeoutException");
                        }
                        if (e.Message == "ReceiveErrorException")
                        {
                            UnityEngine.Debug.LogError("Errore di ricezione downloadHeaderMini, receiveXModemData.");
                            result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);
                            throw new Exception("ReceiveErrorException");
                        }
                    }
                    else
                    {
                        if (Globals.isDebug) UnityEngine.Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count.ToString());
                        // An empty transfer yields GenericError rather than an empty success.
                        if (xModemDataReceive.Count > 0)
                        {
                            var headerList = new List<HeaderMiniRaw>();
                            // Integer division decides the record count. With D =
                            // HEADER_MINI_RAW_DIMENSION and a transfer of 2D+3 bytes, iter is 2
                            // and the 3 trailing bytes are dropped.
                            var iter = xModemDataReceive.Count() / HeaderMiniRaw.HEADER_MINI_RAW_DIMENSION;
                            for (int i= 0;i< iter;i++)
                            {
                                // Each pass reads the first D bytes and rebuilds the list without
                                // them, so records are produced in the order the device sent them.
                                headerList.Add(new HeaderMiniRaw(xModemDataReceive.Take(HeaderMiniRaw.HEADER_MINI_RAW_DIMENSION)));
                                xModemDataReceive = xModemDataReceive.Skip(HeaderMiniRaw.HEADER_MINI_RAW_DIMENSION).ToList();
                            }


                            // Records with Id 0 are removed. A table made only of such records
                            // yields an empty list, not GenericError.
                            headerList = headerList.Where(h => h.Id != 0).ToList();

                            result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(headerList);
                        }
                        else { result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError); }
                        
                    }

                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Reads the model code: the first byte of the ACK payload becomes the result.
        /// </summary>
        public IEnumerator ReadModelEvbetro()
        {
            IrdaResult<byte> result = new IrdaResult<byte>(ErrorCodeType.GenericError);
            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("creata altra porta seriale");
                yield return new IrdaResult<byte>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                yield return new IrdaResult<byte>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            yield return sendMinProtCommand(RD_MODEL, TIMEOUT_MIN_PROT);
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout comunicazione con il target."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }
                    // Only byte 0 is read. An empty payload raises IndexOutOfRangeException, which
                    // this routine does not catch.
                    result = new IrdaResult<byte>(minProtPayloadReceive[0]);
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }
                    result = new IrdaResult<byte>(ErrorCodeType.GenericError);
                }

                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Reads the 32-bit device serial number from a four-byte ACK payload.
        /// </summary>
        public IEnumerator ReadSNEvbetro()
        {
            IrdaResult<uint> result = new IrdaResult<uint>(ErrorCodeType.GenericError);

            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {                
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("creata altra porta seriale");
                yield return new IrdaResult<uint>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                yield return new IrdaResult<uint>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            yield return sendMinProtCommand(RD_EVBETRO_SN, TIMEOUT_MIN_PROT);
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout comunicazione con il target."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }
                    // Little-endian: byte 0 is the least significant. A payload of 78 56 34 12
                    // gives 0x12345678.
                    result = new IrdaResult<uint>(
                        ((uint)minProtPayloadReceive[3] << 24) |
                        ((uint)minProtPayloadReceive[2] << 16) |
                        ((uint)minProtPayloadReceive[1] << 8) |
                        (minProtPayloadReceive[0]));
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }
                    result = new IrdaResult<uint>(ErrorCodeType.GenericError);
                }

                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Writes a 32-bit serial number and yields true once the device ACKs it.
        /// </summary>
        public IEnumerator WriteSNEvbetro(uint serialNumber)
        {
            IrdaResult<bool> result = new IrdaResult<bool>(false);
            // Clears any ACK left from an earlier command before this one starts, so only this
            // command's reply can mark success.
            minProtCommandReceive = MinProtocol.NACK;

            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("creata altra porta seriale");
                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            // Inverse of ReadSNEvbetro: 0x12345678 is sent as 78 56 34 12, low byte first.
            var payload = new byte[] {
                (byte)(serialNumber), (byte)(serialNumber >> 8),
                (byte)(serialNumber >> 16), (byte)(serialNumber >> 24)};
            yield return sendMinProtCommand(WR_EVBETRO_SN, payload, TIMEOUT_MIN_PROT);

            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException") {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout comunicazione con il target."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }

                    result = new IrdaResult<bool>(true);
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Reads the firmware version as a 16-bit value built from payload bytes 0 and 1.
        /// </summary>
        public IEnumerator ReadVersionFW()
        {
            IrdaResult<int> result = new IrdaResult<int>(ErrorCodeType.GenericError);
            // Clears a stale ACK before sending, as in WriteSNEvbetro.
            minProtCommandReceive = MinProtocol.NACK;

            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("creata altra porta seriale");
                yield return new IrdaResult<int>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                yield return new IrdaResult<int>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            yield return sendMinProtCommand(RD_FW_VERSION, TIMEOUT_MIN_PROT);
            
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout comunicazione con il target."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }

                    // Little-endian 16-bit: a payload starting 05 01 gives 0x0105, which is 261.
                    result = new IrdaResult<int>((minProtPayloadReceive[1] << 8) | (minProtPayloadReceive[0]));
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<int>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Reads the device clock. Unlike the other readers, on a timeout it yields a
        /// TimeoutComunication result instead of throwing.
        /// </summary>
        public IEnumerator ReadDataTime()
        {
            IrdaResult<DateTime> result = new IrdaResult<DateTime>(ErrorCodeType.GenericError);

            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: SerialPort = Null");
                yield return new IrdaResult<DateTime>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<DateTime>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            yield return sendMinProtCommand(RD_SYSTEM_TIME, TIMEOUT_MIN_PROT);
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout comunicazione con il target."); }
                    // The caller receives a result value here, so ReturnVal is an IrdaResult and
                    // not an Exception.
                    yield return new IrdaResult<DateTime>(ErrorCodeType.TimeoutComunication);
                    yield break;
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }
                    // Month is at index 2, so the year takes bytes 0 and 1. This is the same
                    // layout WriteDateTime sends.
                    var year = minProtPayloadReceive.LEndTo<ushort>();
                    var month = minProtPayloadReceive[2];
                    var day = minProtPayloadReceive[3];
                    var hour = minProtPayloadReceive[4];
                    var min = minProtPayloadReceive[5];
                    var sec = minProtPayloadReceive[6];
                    // DateTime throws ArgumentOutOfRangeException for fields out of range, such as
                    // month 0 or hour 24. That exception is not caught in this routine.
                    var dt = new DateTime(year, month, day, hour, min, sec);
                    result = new IrdaResult<DateTime>(dt);

                    if (Globals.isDebug)
                        UnityEngine.Debug.Log("Read DateTime " + dt);
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<DateTime>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Sends the clock as seven bytes: year low byte, year high byte, month, day, hour, minute,
        /// second. Milliseconds and DateTime.Kind are not sent.
        /// </summary>
        public IEnumerator WriteDateTime(DateTime dateTime)
        {
            IrdaResult<bool> result = new IrdaResult<bool>(false);

            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: SerialPort = Null");
                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            // Only the year needs two bytes. Every other field's range ends at 59 or below, so a
            // single byte holds it.
            var payload = new byte[]
            {
                (byte)(dateTime.Year), (byte)(dateTime.Year >> 8),
                (byte)(dateTime.Month),
                (byte)(dateTime.Day),
                (byte)(dateTime.Hour),
                (byte)(dateTime.Minute),
                (byte)(dateTime.Second),
            };
            yield return sendMinProtCommand(WR_SYSTEM_TIME, payload, TIMEOUT_MIN_PROT);

            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout writeDateTime."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }

                    result = new IrdaResult<bool>(true);
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Reads the unit system as a single byte cast to UMSystemType.
        /// </summary>
        public IEnumerator ReadUMSystem()
        {
            IrdaResult<UMSystemType> result = new IrdaResult<UMSystemType>(ErrorCodeType.GenericError);

            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: SerialPort = Null");
                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            yield return sendMinProtCommand(RD_UM_SYSTEM, TIMEOUT_MIN_PROT);
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout writeDateTime."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }
                    // An enum cast does not check that the byte names a defined member, so an
                    // unknown code passes through as a number.
                    var umSystem = (UMSystemType)minProtPayloadReceive[0];
                    result = new IrdaResult<UMSystemType>(umSystem);

                    if (Globals.isDebug)
                        UnityEngine.Debug.Log("Read UM System " + umSystem);
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<UMSystemType>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Sends the unit system as a one-byte payload. The ACK is the only sign of success;
        /// nothing is read back.
        /// </summary>
        public IEnumerator writeUMSystem(UMSystemType umSystem)
        {
            IrdaResult<bool> result = new IrdaResult<bool>(false);

            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: SerialPort = Null");
                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            // The enum is cast to one byte, the form ReadUMSystem reads back from payload byte 0.
            var payload = new byte[] { (byte)umSystem };
            yield return sendMinProtCommand(WR_UM_SYSTEM, payload, TIMEOUT_MIN_PROT);

            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout writeDateTime."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }

                    result = new IrdaResult<bool>(true);
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Reads the time format as one byte cast to TimeFormatType, like ReadUMSystem.
        /// </summary>
        public IEnumerator ReadTimeFormat()
        {
            IrdaResult<TimeFormatType> result = new IrdaResult<TimeFormatType>(ErrorCodeType.GenericError);

            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: SerialPort = Null");
                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            yield return sendMinProtCommand(RD_TIME_FORMAT, TIMEOUT_MIN_PROT);
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout writeDateTime."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }
                    var format = (TimeFormatType)minProtPayloadReceive[0];
                    result = new IrdaResult<TimeFormatType>(format);

                    if (Globals.isDebug)
                        UnityEngine.Debug.Log("Read time format " + format);
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<TimeFormatType>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Writes the time format as a one-byte payload and yields true on ACK.
        /// </summary>
        public IEnumerator WriteTimeFormat(TimeFormatType format)
        {
            IrdaResult<bool> result = new IrdaResult<bool>(false);

            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: SerialPort = Null");
                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            var payload = new byte[] { (byte)format };
            yield return sendMinProtCommand(WR_TIME_FORMAT, payload, TIMEOUT_MIN_PROT);
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout writeDateTime."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }

                    result = new IrdaResult<bool>(true);

                    if (Globals.isDebug)
                        UnityEngine.Debug.Log("Write time format.");
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Reads the hardware version as a 16-bit little-endian value from payload bytes 0 and 1,
        /// decoded the same way as the firmware version.
        /// </summary>
        public IEnumerator ReadVersionHardware()
        {
            IrdaResult<int> result = new IrdaResult<int>(ErrorCodeType.GenericError);
            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: SerialPort = Null");
                yield return new IrdaResult<int>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<int>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            yield return sendMinProtCommand(RD_HARDWARE_VERSION, TIMEOUT_MIN_PROT);
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout writeDateTime."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }
                    var version = (minProtPayloadReceive[1] << 8) | (minProtPayloadReceive[0]);
                    result = new IrdaResult<int>(version);

                    if (Globals.isDebug)
                        UnityEngine.Debug.Log("Read Version Hardware " + version);
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<int>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Sends EXIT_PCLINK with no payload and yields true on ACK. No reply data is read.
        /// </summary>
        public IEnumerator ExitPcLink()
        {
            IrdaResult<bool> result = new IrdaResult<bool>(false);

            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (unitySerialPort.SerialPort == null)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: SerialPort = Null");
                yield return new IrdaResult<bool>(ErrorCodeType.SerialPortNotSet);
                yield break;
            }
            if (commandRun == true)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.Log("Errore: precedente comando ancora in esecuzione");
                yield return new IrdaResult<bool>(ErrorCodeType.CommunicationBusy);
                yield break;
            }
            yield return sendMinProtCommand(EXIT_PCLINK, TIMEOUT_MIN_PROT);
            if (CoRoutine.ReturnVal is Exception)
            {
                if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
                {
                    //gestione exception
                    if (Globals.isDebug) { UnityEngine.Debug.Log("Timeout writeDateTime."); }
                    throw new Exception("TimeoutException");
                }
            }
            else
            {
                if (minProtCommandReceive == MinProtocol.ACK)
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("ACK ricevuto"); }

                    result = new IrdaResult<bool>(true);

                    if (Globals.isDebug)
                        UnityEngine.Debug.Log("Exit PC Link");
                }
                else
                {
                    if (Globals.isDebug) { UnityEngine.Debug.Log("NACK ricevuto "); }

                    result = new IrdaResult<bool>(ErrorCodeType.GenericError);
                }
                yield return result;
                yield break;
            }
        }

        /// <summary>
        /// Sync step one. It identifies the connected device, records it in the database, then
        /// downloads the header table and yields only the headers that still need importing.
        /// </summary>
        public IEnumerator ReadLogHeaders()
        {
            List<HeaderMiniRaw> headerLogList = new List<HeaderMiniRaw>();
            var result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);
            var testResult = new IrdaResult<IEnumerable<byte>>(false);
            UInt16 versionFw = 0;
            byte model = 0;
            UInt32 serialNumber = 0;
            bool error = false;
            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (Globals.isDebug) UnityEngine.Debug.Log("Start CoRoutine ReadLogHeaders");
            // Both flags must already be set. Otherwise nothing is sent, a localized prompt is
            // written to the StatusText object, and the initial GenericError result is yielded.
            if (Globals.InterfaceFound && Globals.DeviceFound)
            {
                //verificare di avere una connessione valida
                var deviceReadResult = new IrdaResult<IEnumerable<HeaderMiniRaw>>(ErrorCodeType.GenericError);

                // TestComunication2 returns the identification payload on ACK. The three branches
                // below separate a thrown error, a proper result and any other value.
                yield return TestComunication2();
                if (CoRoutine.ReturnVal is Exception)
                {
                    var ex = CoRoutine.ReturnVal as Exception;
                    if (Globals.isDebug) UnityEngine.Debug.Log(ex.Message + " Errore deviceSearch, testComunication");
                    error = true;
                    // After an error, testResult keeps its initial false value, so identification
                    // and the header download are skipped. The error flag then leads to the throw
                    // at the end.
                    yield return null;
                }
                else if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<byte>>)
                {
                    testResult = (IrdaResult<IEnumerable<byte>>)CoRoutine.ReturnVal;
                }
                else
                {
                    error = true;
                    if (Globals.isDebug) UnityEngine.Debug.Log("unhandled value");
                }


                CoRoutinePro.WaitForSeconds(0.1f);

                // A false result covers both a NACK (GenericError) and the error branches above.
                if (testResult.Result)
                {
                    // B0 D9 03 00 00 00 00 05
                    byte[] v = testResult.Data.ToArray();


                    // Payload layout: bytes 0 to 3 hold the serial number little-endian, byte 4
                    // the model, and bytes 5 and 6 the firmware little-endian. For 01 00 00 00 07
                    // 03 02 this gives serialNumber 1, model 7 and versionFw 0x0203, which is 515.
                    versionFw = (ushort)((v[6] << 8) | v[5]);
                    model = v[4];
                    serialNumber = ((uint)v[3] << 24) | ((uint)v[2] << 16) | ((uint)v[1] << 8) | (v[0]);

                    // The lookup key is the serial number as decimal text together with the model
                    // byte.
                    Device device = Device.GetBySerialNumber(Globals.Db, serialNumber.ToString(), model);
                    if (device != null)
                    {
                        // For a device already stored, only the last-sync time is refreshed. Its
                        // stored firmware and name are left as they are.
                        device.msultima_sincronizzazione = DateTime.Now.ToString();
                        device.Save();
                        Globals.ConnectedDevice = device;
                        Globals.DeviceFound = true;
                        Globals.LogbookDataSelected = null;
                        if (Globals.isDebug) UnityEngine.Debug.Log("Device FOUND " + Globals.DeviceFound.ToString());
                    }
                    else
                    {
                        // A new device is stored with its serial number as its name. If any step
                        // throws, the error is logged and ConnectedDevice is not replaced.
                        try
                        {
                            device = new Device(Globals.Db);
                            device.msfw_version = versionFw.ToString();
                            device.msserial_number = serialNumber.ToString();
                            device.mnmodel_type = model;
                            device.msname = serialNumber.ToString();
                            device.msultima_sincronizzazione = DateTime.Now.ToString();
                            device.Save();
                            Globals.ConnectedDevice = device;
                            Globals.DeviceFound = true;
                        }
                        catch (Exception ex)
                        {
                            UnityEngine.Debug.LogError(ex.Message);
                        }
                        if (Globals.isDebug) UnityEngine.Debug.Log("New device Found!");
                    }

                    // Cached in the public result fields for later reads.
                    resultReadFW = new IrdaResult<int>(versionFw);
                    resultReadSN = new IrdaResult<uint>(serialNumber);
                    resultModel = new IrdaResult<byte>(model);
                    // END LETTURA DEVICE

                    yield return DownloadHeaderMini();
                    if (CoRoutine.ReturnVal is Exception)
                    {
                        var ex = CoRoutine.ReturnVal as Exception;
                        if (Globals.isDebug) UnityEngine.Debug.LogError(ex.Message + " Impossibile leggere Log");
                        error = true;
                    }
                    else if (CoRoutine.ReturnVal is IrdaResult<IEnumerable<HeaderMiniRaw>>)
                    {
                        // Yielded by DownloadHeaderMini as its final value. Its Data is null on
                        // any error result.
                        var downloadHeaderResult = (IrdaResult<IEnumerable<HeaderMiniRaw>>)CoRoutine.ReturnVal;
                        if (Globals.isDebug) UnityEngine.Debug.Log("--- HEADER " + downloadHeaderResult.Result.ToString() + " | " + downloadHeaderResult.Data + " | " + (downloadHeaderResult.Data == null ? 0 : downloadHeaderResult.Data.Count()));
                        headerLogList.Clear();
                        // Headers are filtered only when some arrived and no stop was requested.
                        // Otherwise the result wraps the cleared, empty list.
                        if (downloadHeaderResult.Data != null && downloadHeaderResult.Data.Count() > 0 && !Globals.StopSynch)
                        {
                            // The three fill calls run before the filter below reads
                            // Globals.ConnectedDevice.ProgressiveNumberDiveCollection.
                            FreeDive.fillFreeDive();
                            GaugeDive.fillGaugeDive();
                            ScubaDive.fillScubaDive();
                            foreach (var header in downloadHeaderResult.Data)
                            {
                                if (Globals.isDebug) UnityEngine.Debug.Log("HEADER ID " + header.Id.ToString());
                                // A header is kept only if its Id is not among the device's stored
                                // progressive numbers and it has at least one profile sample.
                                // Dives already imported and empty dives are left out.
                                if (Globals.ConnectedDevice.ProgressiveNumberDiveCollection
                                    .Where(prog => prog == header.Id).Count() == 0
                                     && header.ProfileSampleNumber > 0)
                                    headerLogList.Add(header);
                            }
                        }
                        
                        result = new IrdaResult<IEnumerable<HeaderMiniRaw>>(headerLogList);
                    }
                    else
                    {
                        if (Globals.isDebug) UnityEngine.Debug.LogError("unhandled value");
                        error = true;
                    }
                }
            }
            else
            {
                // messaggio per l'utente: collegare il device
                UnityEngine.GameObject.Find("StatusText").GetComponent<UnityEngine.UI.Text>().text = I2.Loc.LocalizationManager.GetTranslation("CollegareUnDispositivo");
            }

            // A stop request takes priority over an error: the sync flags are reset and the
            // routine yields its result instead of throwing.
            if (Globals.StopSynch)
            {
                Globals.StopSynch = false;
                error = false;
                Globals.IsSynching = false;
            }
            // Every failure leaves as an Exception with the message "TimeoutException", whatever
            // its cause, after IsSynching is cleared.
            if (error == true)
            {
                Globals.IsSynching = false;
                throw new Exception("TimeoutException");
            }
            yield return result;

        }

        /// <summary>
        /// Sync step two. It downloads each listed header in order, advances Globals.Progress,
        /// refreshes the dive lists and the scroller, and yields true only if the last download
        /// attempted reported success.
        /// </summary>
        public IEnumerator ReadLog(List<HeaderMiniRaw> headerLogList)
        {
            int logRead = 0;
            bool error = false;
            bool result = false;
            CoRoutine.Catch = e =>
            {
                return e;
            };
            if (Globals.isDebug) UnityEngine.Debug.Log("Start CoRoutine ReadLog");
            // Progress restarts at 0 for every call.
            Globals.Progress = 0;
            // A lost device counts as an error, so the routine still refreshes the lists below and
            // then throws.
            if (!Globals.DeviceFound)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.LogError("Errore: Device lost.");
                error = true;
            }
            else if (headerLogList.Count == 0)
            {
                if (Globals.isDebug) { UnityEngine.Debug.Log("ZERO HEADER"); }
                // An empty list is not an error; the routine yields false.
                CoRoutinePro.WaitForSeconds(0.1f);
            }
            else
            {

                //progress value for slider fill value
                float gaugeFullValue = 1;
                int logCount;
                logCount = headerLogList.Count;
                // Each header adds 1/count to Globals.Progress before its download. With 4 headers
                // the step is 0.25, and the value reaches 1.0 as the fourth header starts.
                float progress = gaugeFullValue / logCount;

                foreach (var logbook in headerLogList)
                {
                    Globals.Progress += progress;
                    CoRoutinePro.WaitForSeconds(0.1f);
                    // Headers with no profile samples are skipped, but they still advance progress
                    // and logRead.
                    if (logbook.ProfileSampleNumber > 0)
                    {
                        yield return DownloadLogAsync(logbook);
                        if (CoRoutine.ReturnVal is Exception)
                        {
                            var ex = CoRoutine.ReturnVal as Exception;
                            if (Globals.isDebug) UnityEngine.Debug.LogError(ex.Message + " Impossibile leggere Log");
                            error = true;
                            // The first failing header ends the loop, and later headers are not
                            // attempted.
                            break;
                        }
                        else if (CoRoutine.ReturnVal is bool)
                        {
                            result = (bool)CoRoutine.ReturnVal;
                            // A false from a download is an error like an exception, so partial
                            // syncs stop at the first dive that fails.
                            if (result != true)
                            {
                                if (Globals.isDebug) UnityEngine.Debug.LogError("Impossibile leggere Log");
                                error = true;
                                break;
                            }
                        }
                        else
                        {
                            if (Globals.isDebug) UnityEngine.Debug.LogError("unhandled value");
                            error = true;
                            break;
                        }
                    }
                    // Counts the headers visited, whether skipped or downloaded.
                    logRead++;
                }
            }
            if (Globals.isDebug) UnityEngine.Debug.Log("---- LETTURA LOGBOOK TERMINATA");
			
			// Runs whether the downloads succeeded or not, and before any throw below, so the dive
			// lists and the ScrollerController view show whatever was stored.
			FreeDive.fillFreeDive();
            GaugeDive.fillGaugeDive();
            ScubaDive.fillScubaDive();
            UnityEngine.GameObject.Find("ScrollerController")
                .GetComponent<ScrollerController>().Reload();
			
            // A stop request resets the sync state and yields false without throwing, even after
            // an error.
            if (Globals.StopSynch)
            {
                Globals.StopSynch = false;
                Globals.IsSynching = false;
                error = false;
                result = false;
            }
            // Errors are rethrown only after the UI refresh above, with IsSynching cleared first.
            if (error == true)
            {
                Globals.IsSynching = false;
                throw new Exception("TimeoutException");
            }

            yield return result;
        }

        /// <summary>
        /// Downloads one dive chosen by header type and yields a bool. A lost device or a pending
        /// stop yields false without calling any download.
        /// </summary>
        private IEnumerator DownloadLogAsync(HeaderMiniRaw headerMini)
        {
            bool result = false;
            CoRoutine.Catch = e =>
            {
                return e;
            };

            if (!Globals.DeviceFound)
            {
                if (Globals.isDebug)
                    UnityEngine.Debug.LogError("Errore: Device lost.");
                result = false;
            }
            else if (Globals.StopSynch)
            {
                result = false;
            }
            else
            {
                // Air and Ean headers share the scuba download, while Free and Gauge each have
                // their own. The header Id is passed as int.
                switch (headerMini.Type)
                {
                    case HeaderRawType.Air:
                    case HeaderRawType.Ean:
                        yield return DownloadScubaDiveAsync(headerMini.Id);
                        break;
                    case HeaderRawType.Free:
                        yield return DownloadFreeDiveAsync(headerMini.Id);
                        break;
                    case HeaderRawType.Gauge:
                        yield return DownloadGaugeDiveAsync(headerMini.Id);
                        break;
                }

                // An exception from the download becomes false, so ReadLog sees a plain failure
                // rather than the exception.
                if (CoRoutine.ReturnVal is Exception)
                {
                    Exception ex = (Exception)CoRoutine.ReturnVal;
                    if (Globals.isDebug) UnityEngine.Debug.LogError("DownloadLogAsync - " + ex.Message);
                    result = false;
                }
                else
                {
                    // The cast requires the download method's last yielded value to be a bool.
                    result = (bool)CoRoutine.ReturnVal;
                }


            }
            yield return result;
        }

        /// <summary>
        /// Virtual downloads, empty in this class: they yield nothing. DownloadLogAsync calls the
        /// three *DiveAsync methods. The *Logbook variants take a UInt16 id where the *DiveAsync
        /// ones take an int.
        /// </summary>
        public virtual IEnumerator DownloadScubaLogbook(UInt16 id)
        {
            yield break;
        }

        public virtual IEnumerator DownloadFreeLogbook(UInt16 id)
        {
            yield break;
        }

        public virtual IEnumerator DownloadGaugeLogbook(UInt16 id)
        {
            yield break;
        }

        /// <summary>
        /// Called by DownloadLogAsync for Free headers. An override must end by yielding a bool.
        /// </summary>
        public virtual IEnumerator DownloadFreeDiveAsync(int id)
        {
            yield break;
        }

        /// <summary>
        /// Called by DownloadLogAsync for Gauge headers. An override must end by yielding a bool.
        /// </summary>
        public virtual IEnumerator DownloadGaugeDiveAsync(int id)
        {
            yield break;
        }

        /// <summary>
        /// Called by DownloadLogAsync for Air and Ean headers. An override must end by yielding a
        /// bool.
        /// </summary>
        public virtual IEnumerator DownloadScubaDiveAsync(int id)
        {
            yield break;
        }
    }
}
