/*
 * Downloads dive logbooks from a connected dive computer and stores them in the local database.
 * Each Download*Logbook coroutine checks the device, the serial port and the busy flag, then sends
 * RD_LOGBOOK with the log id over the min-protocol link. After an ACK it receives the log over
 * XModem and splits the bytes into a fixed-size header and two-byte frames via framesExtrator. The
 * Download*DiveAsync coroutines run the matching logbook coroutine and read its result from
 * CoRoutine.ReturnVal. They turn the header into a dive record and the frames into profile points,
 * which are written as one batched SQL string. Sub-coroutine exceptions are routed through
 * CoRoutine.Catch, checked by message text, and timeouts are rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evbetro;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using Evbetro.IrdaApi.MinProt;
using UnityEngine;

/// <summary>
/// Implements the IrdaApiBase download coroutines on top of base members such as unitySerialPort,
/// commandRun, sendMinProtCommand, receiveXModemData, minProtCommandReceive and xModemDataReceive;
/// each method reads those shared fields only after yielding the sub-coroutine that fills them.
/// </summary>
public class IrdaApiV0 : IrdaApiBase
{
    #region downloadScubaLogbook
    /// <summary>
    /// Coroutine that yields one IrdaResult&lt;ScubaLogbookRaw&gt;. It yields an error code when
    /// the device is missing, the port is unset, a command is running, a NACK arrives or no data is
    /// received, and the parsed header and frames otherwise. Timeouts and XModem receive errors are
    /// thrown as an Exception with the matching message instead of being yielded.
    /// </summary>
    public override System.Collections.IEnumerator DownloadScubaLogbook(ushort id)
    {
        // Starts as GenericError so that any path which does not build a logbook still yields a
        // failure result.
        IrdaResult<ScubaLogbookRaw> result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);

        // Gestisce le eccezioni nelle sub-CoRoutine
        CoRoutine.Catch = e => e;

        // Preconditions are checked in this order, and each failure yields an error result and
        // stops, so no bytes are sent when any of them fails.
        if (!Globals.DeviceFound)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
            yield break;
        }
        if (unitySerialPort.SerialPort == null)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: SerialPort = Null");
            yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.SerialPortNotSet);
            yield break;
        }
        // Evito l'invio di più pacchetti.
        if (commandRun)
        {
            // Refusing here keeps a second request from being written while another exchange still
            // owns the serial link; this method only reads commandRun and never sets it.
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: precedente comando ancora in esecuzione");
            yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.CommunicationBusy);
            yield break;
        }

        // BitConverter.GetBytes on a ushort gives two bytes in the host's byte order, low byte
        // first on little-endian hosts, so id 258 becomes 0x02, 0x01 there.
        List<byte> payload = new List<byte>(BitConverter.GetBytes(id));
        // Yielding the sub-coroutine waits for the reply; its outcome is then read from
        // CoRoutine.ReturnVal, and the reply code from minProtCommandReceive.
        yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);
        // Controllo eccezioni
        if (CoRoutine.ReturnVal is Exception)
        {
            // Only a timeout is rethrown; with any other exception message the coroutine ends here
            // without yielding an IrdaResult.
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {
                UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook.");
                throw new Exception("TimeoutException");
            }
            // su errore di comunicazione aspetto il timeout
        }
        else
        {
            // The device must acknowledge the read request before the XModem transfer starts; any
            // other reply code is handled as a NACK.
            if (minProtCommandReceive == MinProtocol.ACK)
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("ACK ricevuto");

                // Fills xModemDataReceive with the whole log; as with the command above, a failure
                // comes back in CoRoutine.ReturnVal rather than being thrown.
                yield return receiveXModemData(TIMEOUT_XMODEM);
                // Controllo eccezioni
                if (CoRoutine.ReturnVal is Exception)
                {
                    Exception xmodemException = (Exception)CoRoutine.ReturnVal;
                    if (xmodemException.Message == "TimeoutException")
                    {
                        UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("TimeoutException");
                    }
                    // An XModem exception with neither message falls through, and the GenericError
                    // result set at the start is yielded.
                    if (xmodemException.Message == "ReceiveErrorException")
                    {
                        UnityEngine.Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("ReceiveErrorException");
                    }
                }
                else
                {
                    //Estrazione dati dal buffer di comunicazione
                    if (Globals.isDebug) UnityEngine.Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
                    if (xModemDataReceive.Count > 0)
                    {
                        // The first SCUBA_HEADER_RAW_DIMENSION bytes form the header and the rest
                        // are frames; a buffer shorter than the header passes a short list to the
                        // header constructor and an empty list to framesExtrator.
                        var headerRaw = new ScubaHeaderRaw(xModemDataReceive.Take(ScubaHeaderRaw.SCUBA_HEADER_RAW_DIMENSION).ToList());

                        // framesExtrator throws FrameFormatException on an odd byte count or an
                        // unmatched type code, and nothing here catches it.
                        var framesRaw = framesExtrator(xModemDataReceive.Skip(ScubaHeaderRaw.SCUBA_HEADER_RAW_DIMENSION).ToList());

                        result = new IrdaResult<ScubaLogbookRaw>(new ScubaLogbookRaw(headerRaw, framesRaw));
                    }
                    else result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
                }
            }
            else
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("NACK ricevuto ");
                result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
            }

            // Reached on both ACK and NACK, yielding either the parsed logbook or GenericError.
            yield return result;
            yield break;
        }
    }
    #endregion

    #region downloadFreeLogbook
    /// <summary>
    /// Follows the same sequence as DownloadScubaLogbook and sends the same RD_LOGBOOK command, but
    /// parses the header as FreeHeaderRaw and yields IrdaResult&lt;FreeLogbookRaw&gt;.
    /// </summary>
    public override System.Collections.IEnumerator DownloadFreeLogbook(ushort id)
    {
        IrdaResult<FreeLogbookRaw> result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);

        // Gestisce le eccezioni nelle sub-CoRoutine
        CoRoutine.Catch = e => e;

        if (!Globals.DeviceFound)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
            yield break;
        }
        if (unitySerialPort.SerialPort == null)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: SerialPort = Null");
            yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
            yield break;
        }
        // Evito l'invio di più pacchetti.
        if (commandRun)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: precedente comando ancora in esecuzione");
            yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.CommunicationBusy);
            yield break;
        }

        // The id bytes are built exactly as for the scuba logbook, in host byte order.
        List<byte> payload = new List<byte>(BitConverter.GetBytes(id));
        yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);
        // Controllo eccezioni
        if (CoRoutine.ReturnVal is Exception)
        {
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {
                UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook.");
                throw new Exception("TimeoutException");
            }
            // su errore di comunicazione aspetto il timeout
        }
        else
        {
            if (minProtCommandReceive == MinProtocol.ACK)
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("ACK ricevuto");

                yield return receiveXModemData(TIMEOUT_XMODEM);
                // Controllo eccezioni
                if (CoRoutine.ReturnVal is Exception)
                {
                    Exception xmodemException = (Exception)CoRoutine.ReturnVal;
                    if (xmodemException.Message == "TimeoutException")
                    {
                        UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("TimeoutException");
                    }
                    if (xmodemException.Message == "ReceiveErrorException")
                    {
                        UnityEngine.Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("ReceiveErrorException");
                    }
                }
                else
                {
                    //Estrazione dati dal buffer di comunicazione
                    if (Globals.isDebug) UnityEngine.Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
                    if (xModemDataReceive.Count > 0)
                    {
                        // Differs from the scuba split only in the header size,
                        // FREE_HEADER_RAW_DIMENSION, which sets where the frames begin.
                        var headerRaw = new FreeHeaderRaw(xModemDataReceive.Take(FreeHeaderRaw.FREE_HEADER_RAW_DIMENSION).ToList());

                        var framesRaw = framesExtrator(xModemDataReceive.Skip(FreeHeaderRaw.FREE_HEADER_RAW_DIMENSION).ToList());

                        result = new IrdaResult<FreeLogbookRaw>(new FreeLogbookRaw(headerRaw, framesRaw));
                    }
                    else result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
                }
            }
            else
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("NACK ricevuto ");
                result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
            }

            yield return result;
            yield break;
        }
    }
    #endregion

    #region downloadGaugeLogbook
    /// <summary>
    /// Gauge variant of the same exchange; the command code sent is the same RD_LOGBOOK as for the
    /// other two kinds, and only the header parsing and result type differ.
    /// </summary>
    public override System.Collections.IEnumerator DownloadGaugeLogbook(ushort id)
    {
        IrdaResult<GaugeLogbookRaw> result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);

        // Gestisce le eccezioni nelle sub-CoRoutine
        CoRoutine.Catch = e => e;

        if (!Globals.DeviceFound)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
            yield break;
        }
        if (unitySerialPort.SerialPort == null)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: SerialPort = Null");
            yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
            yield break;
        }
        // Evito l'invio di più pacchetti.
        if (commandRun)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: precedente comando ancora in esecuzione");
            yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.CommunicationBusy);
            yield break;
        }

        List<byte> payload = new List<byte>(BitConverter.GetBytes(id));
        yield return sendMinProtCommand(RD_LOGBOOK, payload, TIMEOUT_MIN_PROT);
        // Controllo eccezioni
        if (CoRoutine.ReturnVal is Exception)
        {
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Timeout downloadGaugeLogbook.");
                throw new Exception("TimeoutException");
            }
            // su errore di comunicazione aspetto il timeout
        }
        else
        {
            if (minProtCommandReceive == MinProtocol.ACK)
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("ACK ricevuto");

                yield return receiveXModemData(TIMEOUT_XMODEM);
                // Controllo eccezioni
                if (CoRoutine.ReturnVal is Exception)
                {
                    Exception xmodemException = (Exception)CoRoutine.ReturnVal;
                    if (xmodemException.Message == "TimeoutException")
                    {
                        UnityEngine.Debug.LogError("Timeout downloadGaugeLogbook, receiveXModemData.");
                        throw new Exception("TimeoutException");
                    }
                    if (xmodemException.Message == "ReceiveErrorException")
                    {
                        UnityEngine.Debug.LogError("Errore di ricezione downloadGaugeLogbook, receiveXModemData.");
                        throw new Exception("ReceiveErrorException");
                    }
                }
                else
                {
                    //Estrazione dati dal buffer di comunicazione
                    if (Globals.isDebug) UnityEngine.Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
                    if (xModemDataReceive.Count > 0)
                    {
                        // GAUGE_HEADER_RAW_DIMENSION sets where the frames begin in the received
                        // buffer.
                        var headerRaw = new GaugeHeaderRaw(xModemDataReceive.Take(GaugeHeaderRaw.GAUGE_HEADER_RAW_DIMENSION).ToList());

                        var framesRaw = framesExtrator(xModemDataReceive.Skip(GaugeHeaderRaw.GAUGE_HEADER_RAW_DIMENSION).ToList());

                        // Yielded below only on the ACK path with data; the other paths yield
                        // GenericError.
                        result = new IrdaResult<GaugeLogbookRaw>(new GaugeLogbookRaw(headerRaw, framesRaw));
                    }
                    else result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
                }
            }
            else
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("NACK ricevuto ");
                result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
            }

            yield return result;
            yield break;
        }
    }
    #endregion

    #region framesExtrator

    /// <summary>
    /// Decodes a byte sequence of two-byte frames into typed frame objects, keeping their order; an
    /// empty buffer gives an empty list.
    /// </summary>
    public IEnumerable<IFrameRaw> framesExtrator(IEnumerable<byte> buffer)
    {
        List<IFrameRaw> result = new List<IFrameRaw>();

        // Each frame is exactly two bytes, so an odd length is rejected before any frame is
        // decoded.
        if (buffer.Count()%2 ==1) 
            throw new FrameFormatException();

        // frameCount is fixed from the starting length; for example, 6 bytes give 3 iterations,
        // each consuming two bytes.
        for (int i = 0, frameCount = buffer.Count() / 2; i < frameCount; i++)
        {
            // LEndTo reads a ushort from the front of the current buffer; the loop moves past it
            // by reassigning the buffer after the switch.
            ushort code = buffer.LEndTo<ushort>();
            // The low two bits of the code choose the frame type, and the whole code goes to the
            // frame constructor. For example, 0x01A6 & 3 = 2 selects the FrameRawType whose value
            // is 2; a value with no matching case throws.
            switch ((FrameRawType)(code&3))
            {
                case FrameRawType.ScubaDepthFrame:
                    result.Add(new ScubaDepthFrame(code));
                    break;
                case FrameRawType.FreeDepthFrame:
                    result.Add(new FreeDepthFrame(code));
                    break;
                case FrameRawType.FreeSurfaceFrame:
                    result.Add(new FreeSurfaceFrame(code));
                    break;
                case FrameRawType.TemperatureFrame:
                    result.Add(new TemperatureFrame(code));
                    break;
                    
                default : 
                    throw new FrameFormatException();
            }

            // Dal momento che ogni frame occupa due byte, esegue lo skip di due elementi
            buffer = buffer.Skip(2).ToList();
        }

        // Frames come back in stream order, which later conversions rely on to carry temperature
        // forward.
        return result;
    }

    #endregion

    #region DownloadFreeDiveAsync

    /// <summary>
    /// Downloads one free-dive log and stores it. On success it saves a FreeDive, builds INSERT
    /// rows for its profile points, saves the total elapsed time and runs the batch. The last yield
    /// is a bool that is true only when the second Save succeeded.
    /// </summary>
    public override System.Collections.IEnumerator DownloadFreeDiveAsync(int id)
    {
        IrdaResult<FreeLogbookRaw> result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
        // Stays false on every download error, so callers get false without an exception except on
        // timeout.
        bool res = false;

        // Gestisce le eccezioni nelle sub-CoRoutine
        CoRoutine.Catch = e => e;
         
        // The int id is narrowed to ushort for the request below, so only its low 16 bits are
        // sent; for example, 65537 becomes 1.
        if (Globals.isDebug) UnityEngine.Debug.Log("Inizio download log Free ID: " + id);

        // tentativo di download del dive log
        yield return DownloadFreeLogbook((ushort)id);

        // Controllo eccezioni
        if (CoRoutine.ReturnVal is Exception)
        {
            // Only a timeout propagates; any other exception skips the save and leaves res false.
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("Timeout DownloadFreeDiveAsync.");
                throw new Exception("TimeoutException");
            }
            // su errore di comunicazione aspetto il timeout
        }
        else
        {
            if (Globals.isDebug) UnityEngine.Debug.Log("Download log Free ID " + id + " completato con successo, Inizio salvataggio su DB");

            // The cast expects the last value DownloadFreeLogbook yielded, which is an
            // IrdaResult<FreeLogbookRaw> on each of its result paths.
            result = (IrdaResult<FreeLogbookRaw>)CoRoutine.ReturnVal;
            // Controllo errore download log
            if (!result.Result)
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("Errore durante il download log Free ID: " + id);
            }
            else
            {
                // Preprara il Dive da inserire in DB
                Evbetro.Data.FreeDive freeDive = FreeHeaderRawToFreeDive(result.Data.Header as Evbetro.IrdaApi.Data.FreeHeaderRaw);
                // Saved before the profile rows are built, because every row embeds freeDive.mnID
                // as its ID_FreeDive value.
                freeDive.Save();

                // Conversione dal formato FrameRaw (ricevuto tramite IRDA) in ProfilePoint (formato interno DB)
                ICollection<Evbetro.Data.FreeProfilePoint> data = FrameRawToFreeProfilePoints(result.Data.Frames);

                // All rows go into one string separated by $$$ and run in a single ExecuteNonQuery
                // call after the loop.
                StringBuilder sb = new StringBuilder();
                // totSec is the running sum of point durations and becomes each row's
                // ElapsedSeconds; lastValue holds the sum before the current point.
                double totSec = 0;
                double lastValue = 0;
                foreach (Evbetro.Data.FreeProfilePoint appPP in data)
                {
                    totSec += appPP.Time.TotalSeconds;
                    // A point with a positive duration and zero depth first gets an extra row with
                    // TimeTicks 0 and the previous total, giving the interval a start row and an
                    // end row. For example, durations 2, 2 and 30, with the last at depth 0, give
                    // rows at 2 and 4, then an extra row at 4 and the point's row at 34. A depth
                    // point reading zero also matches.
                    if (appPP.Time.TotalSeconds > 0 && appPP.mnDepth == 0)
                    {
                        // Depth is divided by 10 and any comma decimal separator from the current
                        // culture becomes a dot so the SQL literal parses; raw 125 becomes 12.5.
                        sb.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + freeDive.mnID + "," + appPP.mnSequence + "," + (appPP.mnDepth / 10f).ToString().Replace(",", ".") + "," + appPP.mnTemperature.ToString().Replace(",", ".") + "," + 0 + "," + lastValue + ")$$$");
                    }
                    //inserisco il profilePoint
                    sb.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + freeDive.mnID + "," + appPP.mnSequence + "," + (appPP.mnDepth / 10f).ToString().Replace(",", ".") + "," + appPP.mnTemperature.ToString().Replace(",", ".") + "," + appPP.mnTimeTicks + "," + totSec + ")$$$");

                    // genero una pausa di sincronizzazione della CoRoutine download con quella di gestione della vista download
                    yield return null;
                    // Updated after the yield so the next point sees the total up to and including
                    // this one.
                    lastValue = totSec;
                }

                // A failure while storing the total is swallowed, res stays false, and the profile
                // rows below are still executed.
                try
                {
                    // The cast to int drops the fractional seconds, so 34.6 becomes 34.
                    freeDive.mnTotalElapsedSeconds = (int)totSec;
                    freeDive.Save();
                    res = true;
                }
                catch (Exception)
                {
                    // tempo totale non salvato: il log risulta non scaricato
                }

                // The database is opened only for the batch and closed in finally even if the
                // statement throws; that exception still propagates out of the coroutine.
                Evbetro.Globals.Db.Open();
                try
                {
                    // eseguo query
                    Evbetro.Globals.Db.ExecuteNonQuery(sb.ToString());
                }
                finally
                {
                    // chiudo DB
                    Evbetro.Globals.Db.Close();
                }

                // Fine Save Profilo
                if (Globals.isDebug && res) UnityEngine.Debug.Log("Salvataggio log Free ID " + id + " completato con successo.");
            }
        }
        // Yields the bool outcome; the timeout path throws and never reaches this line.
        yield return res;
    }

    // Prepara un FreeDive pronto per essere scritto in DB dal FreeHeaderRaw ricevuto da IRDA
    private Evbetro.Data.FreeDive FreeHeaderRawToFreeDive(Evbetro.IrdaApi.Data.FreeHeaderRaw freeHeaderRaw)
    {
        // Builds an unsaved FreeDive from header fields and the connected device. The subacqueo
        // id, site id and air temperature are set to 0, and the diver name is looked up from the
        // device's serial number and model type.
        Evbetro.Data.FreeDive freeDive = new Evbetro.Data.FreeDive(Globals.Db);

        freeDive.mnProgressiveNumber = freeHeaderRaw.Id;
        freeDive.mnDiveType = (int)DiveType.Free;
        // Stored as text in day/month/year 24-hour form; in a .NET custom format string, / and :
        // take the current culture's separators.
        freeDive.msDiveStart = freeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
        freeDive.DiveLenght = freeHeaderRaw.DiveTime;
        // Needs Globals.ConnectedDevice to be set, and its mnID is stored as a string.
        freeDive.msID_Device = Globals.ConnectedDevice.mnID.ToString();
        freeDive.mnID_Subacqueo = 0;
        freeDive.msNomeSub = Evbetro.Data.Device.GetSubByDeviceSN(Evbetro.Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type);
        freeDive.mnAirTemperature = 0;


        freeDive.mnID_Sito = 0;

        return freeDive;
    }

    // Dalla lista di IFrameRaw ricevuti da IRDA vengono generati i profile Points da salvare su DB
    protected ICollection<Evbetro.Data.FreeProfilePoint> FrameRawToFreeProfilePoints(IEnumerable<IFrameRaw> frames)
    {
        // Produces points in frame order. Temperature frames emit no point and only set the
        // temperature used by later points, which is 0 until the first one. Scuba depth frames are
        // skipped by the default case.
        List<Evbetro.Data.FreeProfilePoint> result = new List<Evbetro.Data.FreeProfilePoint>();
        float currentTemperature = 0f;
        int currentPointSequence = 0;
        // Every free depth point gets a fixed 2-second duration, while surface points take their
        // own SurfaceTime.
        TimeSpan currentPointSpan = new TimeSpan(0, 0, 2);

        foreach (IFrameRaw frame in frames)
        {
            switch (frame.FrameType)
            {
                case FrameRawType.FreeDepthFrame:
                    FreeDepthFrame currFDF = frame as FreeDepthFrame;
                    result.Add(new Evbetro.Data.FreeProfilePoint(Globals.Db, currentPointSequence, (int)currFDF.Depth, currentTemperature, currentPointSpan));
                    // The sequence counts only emitted points, so frames depth, temperature, depth
                    // get sequences 0 and 1.
                    currentPointSequence++;
                    break;

                case FrameRawType.FreeSurfaceFrame:
                    FreeSurfaceFrame currFSF = frame as FreeSurfaceFrame;
                    // This depth of 0 is what DownloadFreeDiveAsync tests to add its extra
                    // surface-start row.
                    result.Add(new Evbetro.Data.FreeProfilePoint(Globals.Db, currentPointSequence, 0, currentTemperature, currFSF.SurfaceTime));
                    currentPointSequence++;
                    break;

                case FrameRawType.TemperatureFrame:
                    currentTemperature = ((TemperatureFrame)frame).Temperature;
                    break;
                    
                default : 
                    break;
            }
        }
        return result;
    }
    #endregion

    #region DownloadGaugeDiveAsync

    /// <summary>
    /// Gauge counterpart of DownloadFreeDiveAsync, with the same download, save and batch-insert
    /// sequence but without extra surface rows; it yields true only when the second Save succeeds.
    /// </summary>
    public override System.Collections.IEnumerator DownloadGaugeDiveAsync(int id)
    {
        IrdaResult<GaugeLogbookRaw> result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
        // Stays false on download errors and on a failed total save.
        bool res = false;

        // Gestisce le eccezioni nelle sub-CoRoutine
        CoRoutine.Catch = e => e;
         
        if (Globals.isDebug) UnityEngine.Debug.Log("Inizio download log Gauge ID: " + id);

        // tentativo di download del dive log
        yield return DownloadGaugeLogbook((ushort)id);

        // Controllo eccezioni
        if (CoRoutine.ReturnVal is Exception)
        {
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Timeout DownloadGaugeDiveAsync.");
                throw new Exception("TimeoutException");
            }
            // su errore di comunicazione aspetto il timeout
        }
        else
        {
            if (Globals.isDebug) UnityEngine.Debug.Log("Download log Gauge ID " + id + " completato con successo, Inizio salvataggio su DB");

            result = (IrdaResult<GaugeLogbookRaw>)CoRoutine.ReturnVal;
            // Controllo errore download log
            if (!result.Result)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore durante il download log Gauge ID: " + id);
            }
            else
            {
                // Preprara il Dive da inserire in DB
                Evbetro.Data.GaugeDive gaugeDive = GaugeHeaderRawToGaugeDive(result.Data.Header as Evbetro.IrdaApi.Data.GaugeHeaderRaw);
                // Saved first so that gaugeDive.mnID is available as ID_GaugeDive in every row.
                gaugeDive.Save();

                // Conversione dal formato FrameRaw (ricevuto tramite IRDA) in ProfilePoint (formato interno DB)
                ICollection<Evbetro.Data.GaugeProfilePoint> data = FrameRawToGaugeProfilePoints(result.Data.Frames);

                StringBuilder sb = new StringBuilder();
                double totSec = 0;
                // Each point yields exactly one row, and ElapsedSeconds is the running total
                // including the point itself; five 5-second points give 5, 10, 15, 20 and 25.
                foreach (Evbetro.Data.GaugeProfilePoint appPP in data)
                {
                    totSec += appPP.Time.TotalSeconds;
                    sb.Append("INSERT INTO GaugeProfilePoint (ID_GaugeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + gaugeDive.mnID + "," + appPP.mnSequence + "," + (appPP.mnDepth / 10f).ToString().Replace(",", ".") + "," + appPP.mnTemperature.ToString().Replace(",", ".") + "," + appPP.mnTimeTicks + "," + totSec + ")$$$");
                    // genero una pausa di sincronizzazione della CoRoutine download con quella di gestione della vista download
                    yield return null;
                }

                try
                {
                    // Truncated to whole seconds, as in the free-dive path.
                    gaugeDive.mnTotalElapsedSeconds = (int)totSec;
                    gaugeDive.Save();
                    res = true;
                }
                catch (Exception)
                {
                    // tempo totale non salvato: il log risulta non scaricato
                }

                // Same open, execute and close-in-finally pattern as the free-dive path.
                Evbetro.Globals.Db.Open();
                try
                {
                    // eseguo query
                    Evbetro.Globals.Db.ExecuteNonQuery(sb.ToString());
                }
                finally
                {
                    // chiudo DB
                    Evbetro.Globals.Db.Close();
                }

                // Fine Save Profilo
                if (Globals.isDebug && res) UnityEngine.Debug.Log("Salvataggio log Gauge ID " + id + " completato con successo.");
            }
        }
        yield return res;
    }
    // Prepara un GaugeDive pronto per essere scritto in DB dal GaugeHeaderRaw ricevuto da IRDA
    private Evbetro.Data.GaugeDive GaugeHeaderRawToGaugeDive(Evbetro.IrdaApi.Data.GaugeHeaderRaw gaugeHeaderRaw)
    {
        // Same mapping as for free dives apart from the dive type, and air temperature is not set
        // here.
        Evbetro.Data.GaugeDive gaugeDive = new Evbetro.Data.GaugeDive(Globals.Db);

        gaugeDive.mnProgressiveNumber = gaugeHeaderRaw.Id;
        gaugeDive.mnDiveType = (int)DiveType.Gauge;
        gaugeDive.msDiveStart = gaugeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
        gaugeDive.DiveLenght = gaugeHeaderRaw.DiveTime;
        gaugeDive.msID_Device = Globals.ConnectedDevice.mnID.ToString();
        gaugeDive.mnID_Subacqueo = 0;
        gaugeDive.msNomeSub = Evbetro.Data.Device.GetSubByDeviceSN(Evbetro.Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type);


        gaugeDive.mnID_Sito = 0;

        return gaugeDive;
    }

    // Dalla lista di IFrameRaw ricevuti da IRDA vengono generati i profile Points da salvare su DB
    protected ICollection<Evbetro.Data.GaugeProfilePoint> FrameRawToGaugeProfilePoints(IEnumerable<IFrameRaw> frames)
    {
        // Only ScubaDepthFrame entries become points, each with a fixed 5-second duration;
        // free-dive frames fall to the default case and are dropped.
        List<Evbetro.Data.GaugeProfilePoint> result = new List<Evbetro.Data.GaugeProfilePoint>();
        float currentTemperature = 0f;
        int currentPointSequence = 0;
        // This fixed 5-second duration is what the running total in DownloadGaugeDiveAsync adds
        // up, point by point.
        TimeSpan currentPointSpan = new TimeSpan(0, 0, 5);

        foreach (IFrameRaw frame in frames)
        {
            switch (frame.FrameType)
            {
                case FrameRawType.ScubaDepthFrame:
                    ScubaDepthFrame currSDF = frame as ScubaDepthFrame;
                    result.Add(new Evbetro.Data.GaugeProfilePoint(Globals.Db, currentPointSequence, (int)currSDF.Depth, currentTemperature, currentPointSpan));
                    currentPointSequence++;
                    break;

                case FrameRawType.TemperatureFrame:
                    currentTemperature = ((TemperatureFrame)frame).Temperature;
                    break;
                    
                default: 
                    break;
                
            }
        }
        return result;
    }
    #endregion 

    #region DownloadScubaDiveAsync

    /// <summary>
    /// Scuba counterpart of the gauge coroutine; its rows also carry each point's gas in use.
    /// </summary>
    public override System.Collections.IEnumerator DownloadScubaDiveAsync(int id)
    {
        IrdaResult<ScubaLogbookRaw> result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
        bool res = false;

        // Gestisce le eccezioni nelle sub-CoRoutine
        CoRoutine.Catch = e => e;
         
        if (Globals.isDebug) UnityEngine.Debug.Log("Inizio download log Scuba ID: " + id);

        // tentativo di download del dive log
        yield return DownloadScubaLogbook((ushort)id);

        // Controllo eccezioni
        if (CoRoutine.ReturnVal is Exception)
        {
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {
                UnityEngine.Debug.LogError("Timeout DownloadScubaDiveAsync.");
                // Only the timeout is rethrown; other exceptions end with res false.
                throw new Exception("TimeoutException");
            }
            // su errore di comunicazione aspetto il timeout
        }
        else
        {
            if (Globals.isDebug) UnityEngine.Debug.Log("Download log Scuba ID " + id + " completato con successo, Inizio salvataggio su DB");

            result = (IrdaResult<ScubaLogbookRaw>)CoRoutine.ReturnVal;
            // Controllo errore download log
            if (!result.Result)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore durante il download log Scuba ID: " + id);
            }
            else
            {
                // Preprara il Dive da inserire in DB
                Evbetro.Data.ScubaDive scubaDive = ScubaHeaderRawToScubaDive(result.Data.Header as Evbetro.IrdaApi.Data.ScubaHeaderRaw);
                // Saving sets scubaDive.mnID, which every row uses as its ID_ScubaDive value.
                scubaDive.Save();

                // Conversione dal formato FrameRaw (ricevuto tramite IRDA) in ProfilePoint (formato interno DB)
                ICollection<Evbetro.Data.ScubaProfilePoint> data = FrameRawToScubaProfilePoints(result.Data.Frames);

                StringBuilder sb = new StringBuilder();
                double totSec = 0;
                // Rows follow the gauge pattern, with GasInUse written before ElapsedSeconds.
                foreach (Evbetro.Data.ScubaProfilePoint appPP in data)
                {
                    totSec += appPP.Time.TotalSeconds;
                    sb.Append("INSERT INTO ScubaProfilePoint (ID_ScubaDive, Sequence, Depth, Temperature, TimeTicks, GasInUse, ElapsedSeconds) VALUES (" + scubaDive.mnID + "," + appPP.mnSequence + "," + (appPP.mnDepth / 10f).ToString().Replace(",", ".") + "," + appPP.mnTemperature.ToString().Replace(",", ".") + "," + appPP.mnTimeTicks + "," + appPP.mnGasInUse + "," + totSec + ")$$$");
                    // genero una pausa di sincronizzazione della CoRoutine download con quella di gestione della vista download
                    yield return null;
                }

                try
                {
                    scubaDive.mnTotalElapsedSeconds = (int)totSec;
                    scubaDive.Save();
                    // Set only after the second Save returns, so a throw there leaves the yielded
                    // result false.
                    res = true;
                }
                catch (Exception)
                {
                    // tempo totale non salvato: il log risulta non scaricato
                }

                Evbetro.Globals.Db.Open();
                try
                {
                    // eseguo query
                    Evbetro.Globals.Db.ExecuteNonQuery(sb.ToString());
                }
                finally
                {
                    // chiudo DB
                    Evbetro.Globals.Db.Close();
                }
                // Fine Save Profilo


                if (Globals.isDebug && res) UnityEngine.Debug.Log("Salvataggio log Scuba ID " + id + " completato con successo.");

            }
        }
        yield return res;
    }


    // Dalla lista di IFrameRaw ricevuti da IRDA vengono generati i profile Points da salvare su DB
    protected ICollection<Evbetro.Data.ScubaProfilePoint> FrameRawToScubaProfilePoints(IEnumerable<IFrameRaw> frames)
    {
        // Same conversion rules as the gauge version, but each point also keeps the gas value from
        // its frame.
        List<Evbetro.Data.ScubaProfilePoint> result = new List<Evbetro.Data.ScubaProfilePoint>();
        float currentTemperature = 0f;
        int currentPointSequence = 0;
        TimeSpan currentPointSpan = new TimeSpan(0, 0, 5);


        foreach (IFrameRaw frame in frames)
        {
            switch (frame.FrameType)
            {
                case FrameRawType.ScubaDepthFrame:
                    ScubaDepthFrame currSDF = frame as ScubaDepthFrame;
                    // The gas comes from this point's own frame, while the temperature comes from
                    // the last temperature frame seen, or 0 if none has been seen yet.
                    result.Add(new Evbetro.Data.ScubaProfilePoint(Evbetro.Globals.Db, currentPointSequence, (int)currSDF.Depth, currentTemperature, currentPointSpan, currSDF.Gas));
                    currentPointSequence++;
                    break;

                case FrameRawType.TemperatureFrame:
                    currentTemperature = ((TemperatureFrame)frame).Temperature;
                    break;
                    
                default: 
                    break;
                
            }
        }
        return result;
    }

    // Prepara un ScubaDive pronto per essere scritto in DB dal ScubaHeaderRaw ricevuto da IRDA
    private Evbetro.Data.ScubaDive ScubaHeaderRawToScubaDive(Evbetro.IrdaApi.Data.ScubaHeaderRaw scubaHeaderRaw)
    {
        // Maps a scuba header to an unsaved ScubaDive. Flags become 0/1, tissue values are scaled
        // down, PPO2 limits are divided by 10, and a zero surface time is replaced.
        Evbetro.Data.ScubaDive scubaDive = new Evbetro.Data.ScubaDive(Globals.Db);

        scubaDive.mnProgressiveNumber = scubaHeaderRaw.Id;
        // Any nonzero Mode maps to dive type 1, so every nonzero mode is stored the same way.
        scubaDive.mnDiveType = (scubaHeaderRaw.Mode == 0) ? 0 : 1;
        scubaDive.msDiveStart = scubaHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
        scubaDive.DiveLenght = scubaHeaderRaw.DiveTime;
        scubaDive.mnLvlAltitudine = scubaHeaderRaw.Altitude;
        scubaDive.mnLvlSafetyFactor = scubaHeaderRaw.SafetyFactor;
        scubaDive.mnDeepStopEnabled = scubaHeaderRaw.DeepStopEnable ? 1 : 0;
        scubaDive.msID_Device = Globals.ConnectedDevice.mnID.ToString();
        scubaDive.mnID_Subacqueo = 0;
        scubaDive.msNomeSub = Evbetro.Data.Device.GetSubByDeviceSN(Evbetro.Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type);


        scubaDive.mnID_Sito = 0;
        scubaDive.mnCNSStart = scubaHeaderRaw.CnsStart;
        scubaDive.mnRgbm_Enne = scubaHeaderRaw.RgbnEnne;
        scubaDive.mnPMaxPrecedente = scubaHeaderRaw.RgbnPMaxLastDive;
        // A zero surface interval is stored as 24 hours; any other value is kept as is.
        scubaDive.SurfaceTime = (scubaHeaderRaw.SurfaceTime.Ticks == 0) ? new TimeSpan(24, 0, 0) : scubaHeaderRaw.SurfaceTime;

        // Each tissue value is divided by 2^14 = 16384, so raw 16384 becomes 1.0 and raw 24576
        // becomes 1.5.
        double divisor = Math.Pow(2, 14);
        List<double> tissues = new List<double>();

        tissues.Add(scubaHeaderRaw.Tissue1 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue2 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue3 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue4 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue5 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue6 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue7 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue8 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue9 / divisor);

        // Holds nine values, in Tissue1 to Tissue9 order.
        scubaDive.PTissueStart = tissues.ToArray();
        // The gas arrays have three slots; only the first two come from the header, and the third
        // is always 0.
        scubaDive.MixPercOssigeno = new int[] { scubaHeaderRaw.Gas1O2Perc, scubaHeaderRaw.Gas2O2Perc, 0 };
        // The raw limit is in tenths, so raw 14 becomes 1.4.
        scubaDive.MixPPO2Max = new float[] { (float)scubaHeaderRaw.Gas1PPO2Max / 10, (float)scubaHeaderRaw.Gas2PPO2Max / 10, 0 };

        // Header flags are stored as integers, 1 for true and 0 for false.
        scubaDive.mnStopMode = ((scubaHeaderRaw.StopMode) ? 1 : 0);
        scubaDive.mnDecoStopViolation = scubaHeaderRaw.DecoStopViolation ? 1 : 0;
        scubaDive.mnDecoStopTempViolation = scubaHeaderRaw.DecoStopTempViolation ? 1 : 0;
        scubaDive.mnStartSpeedFactorAlarmStatus = scubaHeaderRaw.StartSpeedFactorAlarmStatus ? 1 : 0;

        return scubaDive;
    }

    #endregion
}
