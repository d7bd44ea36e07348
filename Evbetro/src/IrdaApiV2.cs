/*
 * Downloads dive logs from a connected device over a serial link and stores them in the local
 * database, using Unity-style coroutines whose outcome is read from CoRoutine.ReturnVal after each
 * yield. Each Download…Logbook coroutine checks the device, the port and the busy flag, sends
 * RD_LOGBOOK with the log id and, on an ACK, receives an XModem payload that is split into a
 * fixed-size header and two-byte frames decoded by framesExtrator. The Download…DiveAsync
 * coroutines run the matching logbook download, map the header to a dive record and the frames to
 * profile points, save the dive, batch-insert the points and yield a bool. Timeouts surface as
 * thrown exceptions rather than as results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evbetro;
using Evbetro.IrdaApi.Data;
using Evbetro.IrdaApi.Interface;
using Evbetro.IrdaApi.MinProt;
using Evbetro.Data;
using Evbetro.IrdaApi.Extension;
using Evbetro.Algo;
using Evbetro.IrdaApi;

/// <summary>
/// Overrides the IrdaApiBase download coroutines for the header layouts named ...Raw1. It relies on
/// base members for the serial port, the busy flag, the last MIN protocol reply and the received
/// XModem bytes. Callers must run one command at a time: a command started while commandRun is set
/// only yields CommunicationBusy.
/// </summary>
public class IrdaApiV2 : IrdaApiBase
{
    #region I0X version handling

    /// <summary>
    /// Scarica logbook Free
    /// </summary>
    /// <param name="id">Id del logbook</param>
    /// <returns>IrdaResult</returns>
    /// <include file='includeIrdaApi.xml' path='docs/IrdaApi[@name="DownloadFreeLogbook"]/*' />
    public override System.Collections.IEnumerator DownloadFreeLogbook(ushort id)
    {
        // Starts as a GenericError result, so any path below that sets nothing else still yields a
        // failure rather than a null result.
        IrdaResult<FreeLogbookRaw> resutl = new IrdaResult<FreeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError);


        // Installs a handler that hands back any exception unchanged; the checks after each nested
        // yield then look for an Exception in CoRoutine.ReturnVal instead of letting it escape.
        CoRoutine.Catch = (System.Exception e) => { return e; };


        // Each precondition check yields one failure result and ends the coroutine, so callers
        // always receive an IrdaResult here and never an exception.
        if (!Globals.DeviceFound)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<FreeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError); yield break;
        }

        if (unitySerialPort.SerialPort == null)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: SerialPort = Null");
            yield return new IrdaResult<FreeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.SerialPortNotSet);
            yield break;
        }

        // Refuses to interleave with a running command, because the shared receive state
        // (minProtCommandReceive, xModemDataReceive) would be overwritten by a second exchange.
        if (commandRun)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: precedente comando ancora in esecuzione");
            yield return new IrdaResult<FreeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.CommunicationBusy);
            yield break;
        }

        //Setup del comando da mandare
        IList<byte> param = new List<byte>(BitConverter.GetBytes(id));

        //Invio comando Download Free
        yield return sendMinProtCommand(RD_LOGBOOK, param, TIMEOUT_MIN_PROT);

        // After the send, ReturnVal holds either an exception or the send's outcome; a timeout is
        // rethrown as a plain Exception whose Message the caller compares by string.
        if (CoRoutine.ReturnVal is Exception)
        {
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {

                UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            //Ho ricevuto l'ack
            if (minProtCommandReceive == MinProtocol.ACK)
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("ACK ricevuto");

                //Torno in ricezione per la ricezione del pacchetto XModem

                yield return receiveXModemData(TIMEOUT_XMODEM);

                // A second check for the XModem stage, which can also report a receive error; both
                // known messages are rethrown so the caller sees which stage failed.
                if (CoRoutine.ReturnVal is Exception)
                {
                    Exception e = (Exception)CoRoutine.ReturnVal;

                    if (e.Message == "TimeoutException")
                    {
                        UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("TimeoutException");
                    }
                    else if (e.Message == "ReceiveErrorException")
                    {
                        UnityEngine.Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("ReceiveErrorException");
                    }
                }
                else
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);

                    // An empty payload counts as a failure even after an ACK, because there is no
                    // header to parse.
                    if (xModemDataReceive.Count > 0)
                    {

                        // The first FREE_HEADER_RAW_DIMENSION bytes form the header. If the
                        // payload is shorter, Take returns only the bytes that exist and Skip
                        // leaves nothing, so framesExtrator gets an empty list and returns no
                        // frames.
                        FreeHeaderRaw1 header = new FreeHeaderRaw1(xModemDataReceive.Take(FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION).ToList());
                        // Everything after the header is the frame stream, two bytes per frame; an
                        // odd remainder makes framesExtrator throw FrameFormatException.
                        IEnumerable<IFrameRaw> frames = framesExtrator(xModemDataReceive.Skip(FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION).ToList());
                        resutl = new IrdaResult<FreeLogbookRaw>(new FreeLogbookRaw(header, frames));
                    }
                    else resutl = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
                }
            }
            else
            {//Nack
                // Any reply other than ACK is handled as a refusal and leaves a GenericError
                // result.
                if (Globals.isDebug) UnityEngine.Debug.Log("NACK ricevuto ");
                resutl = new IrdaResult<FreeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError);
            }
            // Yields the result only on the non-exception path, where it is either the parsed
            // logbook or a GenericError.
            yield return resutl;
        }
    }

    /// <summary>
    /// Scarica logbook Gauge
    /// </summary>
    /// <param name="id">Id del logbook</param>
    /// <returns>IrdaResult</returns>
    /// <include file='includeIrdaApi.xml' path='docs/IrdaApi[@name="DownloadGaugeLogbook"]/*' />
    public override System.Collections.IEnumerator DownloadGaugeLogbook(ushort id)
    {
        // Follows the same send, ACK, XModem and split sequence as DownloadFreeLogbook, but parses
        // a GaugeHeaderRaw1 header.
        IrdaResult<GaugeLogbookRaw> resutl = new IrdaResult<GaugeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError);


        CoRoutine.Catch = (System.Exception e) => { return e; };


        if (!Globals.DeviceFound)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<GaugeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError); yield break;
        }

        if (unitySerialPort.SerialPort == null)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: SerialPort = Null");
            yield return new IrdaResult<GaugeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.SerialPortNotSet);
            yield break;
        }
        if (commandRun)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: precedente comando ancora in esecuzione");
            yield return new IrdaResult<GaugeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.CommunicationBusy);
            yield break;
        }

        //Setup del comando da mandare
        IList<byte> param = new List<byte>(BitConverter.GetBytes(id));

        //Invio comando Download
        yield return sendMinProtCommand(RD_LOGBOOK, param, TIMEOUT_MIN_PROT);


        // Only a timeout message is rethrown here; the XModem stage below also rethrows receive
        // errors.
        if (CoRoutine.ReturnVal is Exception)
        {
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Timeout downloadGaugeLogbook.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            //Ho ricevuto l'ack
            if (minProtCommandReceive == MinProtocol.ACK)
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("ACK ricevuto");

                //Torno in ricezione per la ricezione del pacchetto XModem

                yield return receiveXModemData(TIMEOUT_XMODEM);
                if (CoRoutine.ReturnVal is Exception)
                {
                    Exception e = (Exception)CoRoutine.ReturnVal;

                    if (e.Message == "TimeoutException")
                    {
                        UnityEngine.Debug.LogError("Timeout downloadGaugeLogbook, receiveXModemData.");
                        throw new Exception("TimeoutException");
                    }
                    else if (e.Message == "ReceiveErrorException")
                    {
                        UnityEngine.Debug.LogError("Errore di ricezione downloadGaugeLogbook, receiveXModemData.");
                        throw new Exception("ReceiveErrorException");
                    }
                }
                else
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);

                    if (xModemDataReceive.Count > 0)
                    {
                        // The header size comes from GAUGE_HEADER_RAW_DIMENSION, so the frame
                        // stream starts at a different offset than for Free logs.
                        GaugeHeaderRaw1 header = new GaugeHeaderRaw1(xModemDataReceive.Take(GaugeHeaderRaw1.GAUGE_HEADER_RAW_DIMENSION).ToList());
                        IEnumerable<IFrameRaw> frames = framesExtrator(xModemDataReceive.Skip(GaugeHeaderRaw1.GAUGE_HEADER_RAW_DIMENSION).ToList());
                        resutl = new IrdaResult<GaugeLogbookRaw>(new GaugeLogbookRaw(header, frames));
                    }
                    else resutl = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
                }
            }
            else
            {//Nack
                if (Globals.isDebug) UnityEngine.Debug.Log("NACK ricevuto ");
                resutl = new IrdaResult<GaugeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError);
            }
            yield return resutl;
        }
    }

    /// <summary>
    /// Scuba counterpart of DownloadFreeLogbook: the same request and error handling, parsing a
    /// ScubaHeaderRaw1 and yielding an IrdaResult&lt;ScubaLogbookRaw&gt;.
    /// </summary>
    public override System.Collections.IEnumerator DownloadScubaLogbook(ushort id)
    {
        IrdaResult<ScubaLogbookRaw> resutl = new IrdaResult<ScubaLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError);


        CoRoutine.Catch = (System.Exception e) => { return e; };


        if (!Globals.DeviceFound)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<ScubaLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError); yield break;
        }

        if (unitySerialPort.SerialPort == null)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: SerialPort = Null");
            yield return new IrdaResult<ScubaLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.SerialPortNotSet);
            yield break;
        }

        if (commandRun)
        {
            if (Globals.isDebug) UnityEngine.Debug.LogError("Errore: precedente comando ancora in esecuzione");
            yield return new IrdaResult<ScubaLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.CommunicationBusy);
            yield break;
        }

        //Setup del comando da mandare
        IList<byte> param = new List<byte>(BitConverter.GetBytes(id));

        //Invio comando Download
        yield return sendMinProtCommand(RD_LOGBOOK, param, TIMEOUT_MIN_PROT);

        if (CoRoutine.ReturnVal is Exception)
        {
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {

                UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            //Ho ricevuto l'ack
            if (minProtCommandReceive == MinProtocol.ACK)
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("ACK ricevuto");

                //Torno in ricezione per la ricezione del pacchetto XModem

                yield return receiveXModemData(TIMEOUT_XMODEM);

                if (CoRoutine.ReturnVal is Exception)
                {
                    Exception e = (Exception)CoRoutine.ReturnVal;

                    if (e.Message == "TimeoutException")
                    {
                        UnityEngine.Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("TimeoutException");
                    }
                    else if (e.Message == "ReceiveErrorException")
                    {
                        UnityEngine.Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
                        throw new Exception("ReceiveErrorException");
                    }
                }
                else
                {
                    if (Globals.isDebug) UnityEngine.Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);

                    if (xModemDataReceive.Count > 0)
                    {
                        // Splits at SCUBA_HEADER_RAW_DIMENSION; the Scuba frames decoded later
                        // also carry the gas in use.
                        ScubaHeaderRaw1 header = new ScubaHeaderRaw1(xModemDataReceive.Take(ScubaHeaderRaw1.SCUBA_HEADER_RAW_DIMENSION).ToList());
                        IEnumerable<IFrameRaw> frames = framesExtrator(xModemDataReceive.Skip(ScubaHeaderRaw1.SCUBA_HEADER_RAW_DIMENSION).ToList());
                        resutl = new IrdaResult<ScubaLogbookRaw>(new ScubaLogbookRaw(header, frames));
                    }
                    else resutl = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
                }
            }
            else
            {//Nack
                if (Globals.isDebug) UnityEngine.Debug.Log("NACK ricevuto ");
                resutl = new IrdaResult<ScubaLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError);
            }
            yield return resutl;
        }

    }

    /// <summary>
    /// Decodes a byte stream into typed frames, two bytes per frame in stream order, and returns
    /// them as a list. The low two bits of each 16-bit word select the frame type, and the whole
    /// word goes to that frame's constructor.
    /// </summary>
    public IEnumerable<IFrameRaw> framesExtrator(IEnumerable<byte> buffer)
    {
        List<IFrameRaw> listFrameRaw = new List<IFrameRaw>();

        // A stream of odd length cannot be cut into whole two-byte frames and is rejected. For
        // example, 7 bytes throws, while 6 bytes gives 3 frames.
        if ((buffer.Count() % 2) == 1) throw new FrameFormatException();

        //Calcolo il numero dei frames
        int frameNumber = buffer.Count() / 2;

        for (int i = 0; i < frameNumber; i++)
        {
            // Reads one 16-bit word from the front of the remaining buffer; the Skip(2) at the end
            // of the loop moves the front forward for the next pass.
            ushort byteFrame = buffer.LEndTo<ushort>();
            //Estrapolo la chiave dell'enum
            switch ((FrameRawType)(byteFrame & 0x0003))
            {
                // The masked value (byteFrame & 0x0003) can only be 0 to 3, and each of the four
                // cases here handles one frame type.
                case FrameRawType.ScubaDepthFrame:
                    listFrameRaw.Add(new ScubaDepthFrame(byteFrame));
                    break;

                case FrameRawType.FreeDepthFrame:
                    listFrameRaw.Add(new FreeDepthFrame(byteFrame));
                    break;

                case FrameRawType.FreeSurfaceFrame:
                    listFrameRaw.Add(new FreeSurfaceFrame(byteFrame));
                    break;

                case FrameRawType.TemperatureFrame:
                    listFrameRaw.Add(new TemperatureFrame(byteFrame));
                    break;

                // A masked value that matches none of the four cases aborts the whole decode, so
                // no partial frame list is returned.
                default:
                    throw new FrameFormatException();
            }

            // Materialises the rest of the buffer with ToList so the next LEndTo reads from a
            // concrete list two bytes further on, instead of from a growing chain of Skip calls.
            buffer = buffer.Skip(2).ToList();
        }

        return listFrameRaw;
    }

    #endregion



    //-------ADC EXTRA



    /// <summary>
    /// Scarica le informazioni e il profilo del log Free e lo salva sull'archivio del db.
    /// Effettua chiamate asincrone
    /// </summary>
    /// <param name="id">Id del log da scaricare</param>
    /// <returns>N/A</returns>
    /// <include file='includeIrdaApi.xml' path='docs/IrdaApi[@name="DownloadFreeDiveAsync"]/*' />
    public override System.Collections.IEnumerator DownloadFreeDiveAsync(int id)
    {
        // Holds the nested download's result once it has been cast from CoRoutine.ReturnVal.
        IrdaResult<FreeLogbookRaw> irdaResult = new IrdaResult<FreeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError);
        // The yielded outcome: true only when the dive's total time was saved in the final Save
        // below.
        bool result = false;

        CoRoutine.Catch = (System.Exception e) => { return e; };

        if (Globals.isDebug) UnityEngine.Debug.Log("Inizio download log Free ID: " + id);

        // Runs the logbook download as a nested coroutine; its last yielded value, the IrdaResult
        // or an exception, is then read from CoRoutine.ReturnVal.
        yield return DownloadFreeLogbook((ushort)id);


        // Only a timeout is rethrown; any other result goes on to the cast below.
        if (CoRoutine.ReturnVal is Exception)
        {
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("Timeout DownloadFreeDiveAsync.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            if (Globals.isDebug) UnityEngine.Debug.Log("Download log Free ID " + id + " completato con successo, Inizio salvataggio su DB");

            // On this path ReturnVal is expected to be the IrdaResult yielded by
            // DownloadFreeLogbook, including its failure results for busy, missing port or no
            // device.
            irdaResult = (IrdaResult<FreeLogbookRaw>)CoRoutine.ReturnVal;

            // A failed download saves nothing and leaves result false, which is yielded at the
            // end.
            if (!irdaResult.Result)
            {
                if (Globals.isDebug) UnityEngine.Debug.Log("Errore durante il download log Free ID: " + id);

            }
            else
            {
                // Estraggo header e aggiungo l'immersione al DB

                FreeDive freeDive = FreeHeaderRawToFreeDive(irdaResult.Data.Header as FreeHeaderRaw1);
                // Saves the dive before any profile rows are built, because each row uses
                // freeDive.mnID as its ID_FreeDive, read after this Save.
                freeDive.Save();

                // Estraggo i frame e aggiungo i punti di profilo al DB
                ICollection<FreeProfilePoint> freeProfilePoints = FrameRawToFreeProfilePoints(irdaResult.Data.Frames);

                StringBuilder sqlInsert = new StringBuilder();

                // totSec is the running total of elapsed seconds up to and including the current
                // point; prevTotalSec is the total before it.
                double totSec = 0;
                double prevTotalSec = 0;
                foreach (FreeProfilePoint p in freeProfilePoints)
                {
                    totSec += p.Time.TotalSeconds;
                    // Any point with positive time and zero depth (surface frames give such
                    // points) gets an extra row with TimeTicks 0 at the previous total, so the
                    // surface interval has both a start row and an end row. Example: three 2 s
                    // depth points give 6 s; a 30 s surface point then adds one row at 6 and
                    // another at 36.
                    if (p.Time.TotalSeconds > 0 && p.mnDepth == 0)
                    {
                        // Depth is divided by 10 (so 123 becomes 12.3), and commas are replaced
                        // with dots so that cultures using a comma decimal separator still write
                        // SQL numeric literals. Statements are joined with a $$$ marker and sent
                        // as one string.
                        sqlInsert.Append(
                            "INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + freeDive.mnID + "," +
                            p.mnSequence + "," + (p.mnDepth / 10f).ToString().Replace(",", ".") + "," + p.mnTemperature.ToString().Replace(",", ".") + ",0," + prevTotalSec + ")$$$");
                    }

                    // Writes the row for the point itself at the cumulative total, which includes
                    // this point's own duration.
                    sqlInsert.Append(
                        "INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + freeDive.mnID + "," +
                        p.mnSequence + "," + (p.mnDepth / 10f).ToString().Replace(",", ".") + "," + p.mnTemperature.ToString().Replace(",", ".") + "," +
                        p.mnTimeTicks + "," + totSec + ")$$$");

                    // Yields once per point so that building a long profile is spread over
                    // successive coroutine steps instead of blocking.
                    yield return null;

                    // Updated after the yield so the next surface point's start row uses the total
                    // reached before that point.
                    prevTotalSec = totSec;
                }

                // Stores the rounded-down total and sets result only if this second Save succeeds;
                // a failure is swallowed and leaves result false, although the profile rows are
                // still inserted below.
                try
                {
                    freeDive.mnTotalElapsedSeconds = (int)totSec;
                    freeDive.Save();
                    result = true;
                }
                catch (Exception) { } // tempo totale non salvato: il log risulta non scaricato

                // Opens the connection only for the batch insert; the finally block closes it even
                // when ExecuteNonQuery throws, and that exception still leaves the coroutine.
                Globals.Db.Open();
                try
                {
                    Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                }
                finally
                {
                    Globals.Db.Close();
                }

                if (Globals.isDebug && result) UnityEngine.Debug.Log("Salvataggio log Free ID " + id + " completato con successo.");
            }
        }
        // Yields a bool, unlike the logbook downloads, which yield an IrdaResult.
        yield return result;
    }

    /// <summary>
    /// Metodo che estrae un freeDive da un frame raw
    /// </summary>
    private FreeDive FreeHeaderRawToFreeDive(FreeHeaderRaw1 freeHeaderRaw)
    {
        // Builds an unsaved Free dive from the header. The start date is formatted as
        // day/month/year with a 24-hour time; the diver id, air temperature and site id are set to
        // 0, and the diver name is looked up by the connected device's serial number and model
        // type.
        return new FreeDive(Globals.Db)
        {
            mnProgressiveNumber = freeHeaderRaw.Id,
            mnDiveType = (int)DiveType.Free,
            msDiveStart = freeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss"),

            DiveLenght = freeHeaderRaw.DiveTime,

            msID_Device = Globals.ConnectedDevice.mnID.ToString(),
            mnID_Subacqueo = 0,
            msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type),

            mnAirTemperature = 0,

            mnID_Sito = 0
        };
    }

    /// <summary>
    /// Metodo che estrae profiliPoint da una interfaccia di IFrameRaw, aggiorna anche la temperatura max e min.
    /// </summary>
    /// <param name="frames">Lista di interfaccia IFrameRaw</param>
    /// <returns>Lista di FreeProfilePoint</returns>
    protected ICollection<FreeProfilePoint> FrameRawToFreeProfilePoints(IEnumerable<IFrameRaw> frames)
    {
        List<FreeProfilePoint> freeProfilePoints = new List<FreeProfilePoint>();

        // Temperature frames only update this value, which is carried into every later point;
        // points before the first temperature frame get 0.
        float currentTemperature = 0;
        // Sequence number for profile points only, so temperature frames leave no gaps. For
        // example, depth, temperature, depth gives sequences 0 and 1.
        int index = 0;

        // Each Free depth frame is stored as a fixed 2 s sample, and these durations add up to the
        // elapsed time in the caller.
        TimeSpan duration = new TimeSpan(0, 0, 2);

        foreach (IFrameRaw frame in frames)
        {
            switch (frame.FrameType)
            {
                // Depth is cast to int as stored by the frame; the caller divides it by 10 when
                // writing SQL.
                case FrameRawType.FreeDepthFrame:
                    FreeDepthFrame v = frame as FreeDepthFrame;
                    freeProfilePoints.Add(new FreeProfilePoint(Globals.Db, index, (int)v.Depth, currentTemperature, duration));
                    index++;
                    break;

                // A surface frame becomes a zero-depth point whose duration is the frame's own
                // SurfaceTime; the caller uses this to add its start row.
                case FrameRawType.FreeSurfaceFrame:
                    FreeSurfaceFrame s = frame as FreeSurfaceFrame;
                    freeProfilePoints.Add(new FreeProfilePoint(Globals.Db, index, 0, currentTemperature, s.SurfaceTime));
                    index++;
                    break;

                // Nuova funzionalità temperatura
                case FrameRawType.TemperatureFrame:
                    // Frame types with no case here, such as ScubaDepthFrame, produce no point and
                    // are skipped without error.
                    TemperatureFrame t = frame as TemperatureFrame;
                    // Setto la temperatura corrente.
                    currentTemperature = t.Temperature;
                    break;
            }
        }

        return freeProfilePoints;
    }

    /// <summary>
    /// Scarica le informazioni e il profilo del log Gauge e lo salva sull'archivio del db.
    /// Effettua chiamate asincrone
    /// </summary>
    /// <param name="id">Id del log da scaricare</param>
    /// <returns>N/A</returns>
    /// <include file='includeIrdaApi.xml' path='docs/IrdaApi[@name="DownloadGaugeDiveAsync"]/*' />
    public override System.Collections.IEnumerator DownloadGaugeDiveAsync(int id)
    {
        // Same flow as DownloadFreeDiveAsync, but it maps Gauge headers and frames and writes no
        // extra surface rows.
        IrdaResult<GaugeLogbookRaw> irdaResult = new IrdaResult<GaugeLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError);
        bool result = false;

        CoRoutine.Catch = (System.Exception e) => { return e; };

        if (Globals.isDebug) UnityEngine.Debug.Log("Inizio download log Gauge ID: " + id);

        // A timeout from this nested download is rethrown below as a plain TimeoutException
        // exception.
        yield return DownloadGaugeLogbook((ushort)id);

        if (CoRoutine.ReturnVal is Exception)
        {
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Timeout DownloadGaugeDiveAsync.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            if (Globals.isDebug) UnityEngine.Debug.Log("Download log Gauge ID " + id + " completato con successo, Inizio salvataggio su DB");

            irdaResult = (IrdaResult<GaugeLogbookRaw>)CoRoutine.ReturnVal;

            if (!irdaResult.Result)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore durante il download log Gauge ID: " + id);
            }
            else
            {
                // Estraggo header e aggiungo l'immersione al DB
                GaugeDive gaugeDive = GaugeHeaderRawToGaugeDive(irdaResult.Data.Header as GaugeHeaderRaw1);
                // Saved first so that gaugeDive.mnID can be used as ID_GaugeDive in every profile
                // row.
                gaugeDive.Save();

                // Estraggo i frame e aggiungo i punti di profilo al DB
                ICollection<GaugeProfilePoint> gaugeProfilePoints = FrameRawToGaugeProfilePoints(irdaResult.Data.Frames);

                StringBuilder sqlInsert = new StringBuilder();
                double totSec = 0;
                foreach (GaugeProfilePoint p in gaugeProfilePoints)
                {
                    // Running total in seconds. With the fixed 5 s samples, the nth point
                    // (counting from 1) gets ElapsedSeconds 5·n, for example 5, 10, 15.
                    totSec += p.Time.TotalSeconds;
                    sqlInsert.Append(
                        "INSERT INTO GaugeProfilePoint (ID_GaugeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + gaugeDive.mnID + "," +
                        p.mnSequence + "," + (p.mnDepth / 10f).ToString().Replace(",", ".") + "," +
                        p.mnTemperature.ToString().Replace(",", ".") + "," + p.mnTimeTicks + "," + totSec + ")$$$");

                    // One coroutine step per point, as in the Free download.
                    yield return null;
                }

                // result becomes true only if the dive with its total elapsed seconds is saved;
                // the profile rows are inserted either way.
                try
                {
                    gaugeDive.mnTotalElapsedSeconds = (int)totSec;
                    gaugeDive.Save();
                    result = true;
                }
                catch (Exception) { } // tempo totale non salvato: il log risulta non scaricato

                Globals.Db.Open();
                try
                {
                    Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                }
                finally
                {
                    Globals.Db.Close();
                }

                if (Globals.isDebug && result) UnityEngine.Debug.Log("Salvataggio log Gauge ID " + id + " completato con successo.");
            }
        }

        // Yields false when the download failed or the final Save threw.
        yield return result;

    }

    /// <summary>
    /// Metodo che estrae un gaugeDive da un frame raw
    /// </summary>
    private GaugeDive GaugeHeaderRawToGaugeDive(GaugeHeaderRaw1 gaugeHeaderRaw)
    {
        // Builds an unsaved Gauge dive from the header, using the same date format and
        // device/diver lookup as the Free mapping; the diver and site ids are set to 0.
        return new GaugeDive(Globals.Db)
        {
            mnProgressiveNumber = gaugeHeaderRaw.Id,
            mnDiveType = (int)DiveType.Gauge,
            msDiveStart = gaugeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss"),

            DiveLenght = gaugeHeaderRaw.DiveTime,

            msID_Device = Globals.ConnectedDevice.mnID.ToString(),
            mnID_Subacqueo = 0,
            msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type),

            mnID_Sito = 0
        };
    }

    /// <summary>
    /// Metodo che estrae profiliPoint da una interfaccia di IFrameRaw, aggiorna anche la temperatura max e min.
    /// </summary>
    /// <param name="frames">Lista di interfaccia IFrameRaw</param>
    /// <returns>Lista di GaugeProfilePoint</returns>
    protected ICollection<GaugeProfilePoint> FrameRawToGaugeProfilePoints(IEnumerable<IFrameRaw> frames)
    {
        List<GaugeProfilePoint> gaugeProfilePoints = new List<GaugeProfilePoint>();

        float currentTemperature = 0;
        int index = 0;

        // Gauge samples are counted as 5 s each, against 2 s for Free dives.
        TimeSpan duration = new TimeSpan(0, 0, 5);

        foreach (IFrameRaw frame in frames)
        {
            switch (frame.FrameType)
            {
                // Gauge dives are built from ScubaDepthFrame frames; Free depth and surface frames
                // produce no points here.
                case FrameRawType.ScubaDepthFrame:
                    ScubaDepthFrame v = frame as ScubaDepthFrame;
                    gaugeProfilePoints.Add(new GaugeProfilePoint(Globals.Db, index, (int)v.Depth, currentTemperature, duration));
                    index++;
                    break;

                // Nuova funzionalità temperatura
                case FrameRawType.TemperatureFrame:
                    // Sets the temperature carried into the following points, which starts at 0.
                    TemperatureFrame t = frame as TemperatureFrame;
                    // Setto la temperatura corrente.
                    currentTemperature = t.Temperature;
                    break;
            }
        }

        return gaugeProfilePoints;
    }

    /// <summary>
    /// Scarica le informazioni e il profilo del log Scuba e lo salva sull'archivio del db.
    /// Effettua chiamate asincrone
    /// </summary>
    /// <param name="id">Id del log da scaricare</param>
    /// <returns>N/A</returns>
    /// <include file='includeIrdaApi.xml' path='docs/IrdaApi[@name="DownloadScubaDiveAsync"]/*' />
    public override System.Collections.IEnumerator DownloadScubaDiveAsync(int id)
    {
        IrdaResult<ScubaLogbookRaw> irdaResult = new IrdaResult<ScubaLogbookRaw>(Evbetro.IrdaApi.ErrorCodeType.GenericError);
        bool result = false;

        CoRoutine.Catch = (System.Exception e) => { return e; };

        if (Globals.isDebug) UnityEngine.Debug.Log("Inizio download log Scuba ID: " + id);

        // Scuba counterpart: it downloads, maps the header through ScubaHeaderRawToScubaDive, and
        // writes the gas in use with each profile row.
        yield return DownloadScubaLogbook((ushort)id);

        if (CoRoutine.ReturnVal is Exception)
        {
            if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException")
            {
                UnityEngine.Debug.LogError("Timeout DownloadScubaDiveAsync.");
                throw new Exception("TimeoutException");
            }
        }
        else
        {
            if (Globals.isDebug) UnityEngine.Debug.Log("Download log Scuba ID " + id + " completato con successo, Inizio salvataggio su DB");

            irdaResult = (IrdaResult<ScubaLogbookRaw>)CoRoutine.ReturnVal;

            if (!irdaResult.Result)
            {
                if (Globals.isDebug) UnityEngine.Debug.LogError("Errore durante il download log Scuba ID: " + id);
            }
            else
            {
                // Estraggo header e aggiungo l'immersione al DB
                ScubaDive scubaDive = ScubaHeaderRawToScubaDive(irdaResult.Data.Header as ScubaHeaderRaw1);
                scubaDive.Save();

                // Estraggo i frame e aggiungo i punti di profilo al DB
                ICollection<ScubaProfilePoint> scubaProfilePoints = FrameRawToScubaProfilePoints(irdaResult.Data.Frames);

                StringBuilder sqlInsert = new StringBuilder();
                double totSec = 0;
                foreach (ScubaProfilePoint p in scubaProfilePoints)
                {
                    totSec += p.Time.TotalSeconds;
                    // Same formatting rules as the other profile inserts, plus the GasInUse column
                    // taken from each point.
                    sqlInsert.Append(
                        "INSERT INTO ScubaProfilePoint (ID_ScubaDive, Sequence, Depth, Temperature, TimeTicks, GasInUse, ElapsedSeconds) VALUES (" + scubaDive.mnID + "," + p.mnSequence + "," +
                        (p.mnDepth / 10f).ToString().Replace(",", ".") + "," + p.mnTemperature.ToString().Replace(",", ".") + "," +
                        p.mnTimeTicks + "," + p.mnGasInUse + "," + totSec + ")$$$");

                    yield return null;
                }

                // The dive counts as saved only if this update of the total elapsed seconds
                // succeeds.
                try
                {
                    scubaDive.mnTotalElapsedSeconds = (int)totSec;
                    scubaDive.Save();
                    result = true;
                }
                catch (Exception) { } // tempo totale non salvato: il log risulta non scaricato

                Globals.Db.Open();
                try
                {
                    Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
                }
                finally
                {
                    Globals.Db.Close();
                }

                if (Globals.isDebug && result) UnityEngine.Debug.Log("Salvataggio log Scuba ID " + id + " completato con successo.");

            }
        }
        // Yields true or false, as with the Free and Gauge downloads.
        yield return result;
    }

    /// <summary>
    /// Metodo che estrae profiliPoint da una interfaccia di IFrameRaw, aggiorna anche la temperatura max e min.
    /// </summary>
    /// <param name="frames">Lista di interfaccia IFrameRaw</param>
    /// <returns>Lista di ScubaProfilePoint</returns>
    protected ICollection<ScubaProfilePoint> FrameRawToScubaProfilePoints(IEnumerable<IFrameRaw> frames)
    {
        List<ScubaProfilePoint> scubaProfilePoints = new List<ScubaProfilePoint>();

        float currentTemperature = 0;
        int index = 0;

        // Scuba samples use the same fixed 5 s duration as Gauge samples.
        TimeSpan duration = new TimeSpan(0, 0, 5);

        foreach (IFrameRaw frame in frames)
        {
            switch (frame.FrameType)
            {
                case FrameRawType.ScubaDepthFrame:
                    ScubaDepthFrame v = frame as ScubaDepthFrame;
                    // Carries the frame's gas selection into the point along with depth, the
                    // current temperature and the duration.
                    scubaProfilePoints.Add(new ScubaProfilePoint(Globals.Db, index, (int)v.Depth, currentTemperature, duration, v.Gas));
                    index++;
                    break;

                // Nuova funzionalità temperatura
                case FrameRawType.TemperatureFrame:
                    TemperatureFrame t = frame as TemperatureFrame;
                    // Setto la temperatura corrente.
                    currentTemperature = t.Temperature;
                    break;


            }
        }

        return scubaProfilePoints;
    }

    /// <summary>
    /// Metodo che estrae un scubaDive da un frame raw
    /// </summary>
    private ScubaDive ScubaHeaderRawToScubaDive(ScubaHeaderRaw1 scubaHeaderRaw)
    {
        // Copies header fields into an unsaved ScubaDive and turns flags and scaled values into
        // the forms the record stores.
        ScubaDive scubaDive = new ScubaDive(Globals.Db);
        scubaDive.mnProgressiveNumber = scubaHeaderRaw.Id;
        // Only Mode 0 maps to open circuit; any other value is recorded as closed circuit.
        scubaDive.mnDiveType = (scubaHeaderRaw.Mode == 0) ? (int)DiveType.OpenCircuit : (int)DiveType.ClosedCircuit;

        scubaDive.msDiveStart = scubaHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");

        scubaDive.DiveLenght = scubaHeaderRaw.DiveTime;

        scubaDive.mnLvlAltitudine = scubaHeaderRaw.Altitude;
        scubaDive.mnLvlSafetyFactor = scubaHeaderRaw.SafetyFactor;
        scubaDive.mnDeepStopEnabled = (scubaHeaderRaw.DeepStopEnable) ? 1 : 0;

        scubaDive.msID_Device = Globals.ConnectedDevice.mnID.ToString();
        scubaDive.mnID_Subacqueo = 0;
        scubaDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type);
        scubaDive.mnID_Sito = 0;

        scubaDive.mnCNSStart = scubaHeaderRaw.CnsStart;
        scubaDive.mnRgbm_Enne = scubaHeaderRaw.RgbnEnne;
        scubaDive.mnPMaxPrecedente = scubaHeaderRaw.RgbnPMaxLastDive;
        // A zero surface time from the header is replaced with 24 hours, so a recorded surface
        // interval is never zero.
        scubaDive.SurfaceTime = (scubaHeaderRaw.SurfaceTime.Ticks == 0) ? new TimeSpan(24, 0, 0) : scubaHeaderRaw.SurfaceTime;

        // The nine tissue values are kept in header order, Tissue1 first, as the dive's starting
        // tissue array.
        List<double> tl = new List<double>();
        tl.Add(scubaHeaderRaw.Tissue1);
        tl.Add(scubaHeaderRaw.Tissue2);
        tl.Add(scubaHeaderRaw.Tissue3);
        tl.Add(scubaHeaderRaw.Tissue4);
        tl.Add(scubaHeaderRaw.Tissue5);
        tl.Add(scubaHeaderRaw.Tissue6);
        tl.Add(scubaHeaderRaw.Tissue7);
        tl.Add(scubaHeaderRaw.Tissue8);
        tl.Add(scubaHeaderRaw.Tissue9);
        scubaDive.PTissueStart = tl.ToArray();

        // Three gas slots, of which the header fills two; the third is always 0.
        scubaDive.MixPercOssigeno = new int[3] { scubaHeaderRaw.Gas1O2Perc, scubaHeaderRaw.Gas2O2Perc, 0 };
        // The header holds PPO2 max in tenths, so 14 becomes 1.4; the third slot stays 0.
        scubaDive.MixPPO2Max = new float[3] { scubaHeaderRaw.Gas1PPO2Max / 10f, scubaHeaderRaw.Gas2PPO2Max / 10f, 0 };

        // Boolean header flags are stored as 1 or 0.
        scubaDive.mnStopMode = (scubaHeaderRaw.StopMode) ? 1 : 0;
        scubaDive.mnDecoStopViolation = (scubaHeaderRaw.DecoStopViolation) ? 1 : 0;
        scubaDive.mnDecoStopTempViolation = (scubaHeaderRaw.DecoStopTempViolation) ? 1 : 0;
        scubaDive.mnStartSpeedFactorAlarmStatus = (scubaHeaderRaw.StartSpeedFactorAlarmStatus) ? 1 : 0;

        return scubaDive;
    }
}
