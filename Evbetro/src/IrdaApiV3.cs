/*
 * Downloads free, gauge and scuba dive logbooks from the connected device over the serial link,
 * decodes them and stores them in the local database. Each Download…DiveAsync coroutine runs the
 * matching Download…Logbook coroutine. That coroutine sends an RD_LOGBOOK command carrying the
 * dive id, waits for ACK, receives an XModem block, and splits it into a fixed-size header plus
 * 16-bit frames through framesExtrator. The header becomes a dive record that is saved first. The
 * frames become profile points, whose insert statements are batched, and the dive's total elapsed
 * time is saved before the batch runs. Results travel as yielded values read from
 * CoRoutine.ReturnVal after each nested yield; commandRun, minProtCommandReceive and
 * xModemDataReceive come from the base class.
 */
using Evbetro;
using Evbetro.Data;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using Evbetro.IrdaApi.MinProt;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Implements the base class's logbook and dive download coroutines for one header and frame layout
/// (FreeHeaderRaw1, GaugeHeaderRaw1, ScubaHeaderRaw3, ScubaDepthFrame3); callers get results from
/// what the coroutines yield, not from a return value.
/// </summary>
public class IrdaApiV3 : IrdaApiBase
{
  /// <summary>
  /// Yields one IrdaResult&lt;FreeLogbookRaw&gt; on every path except two. A send failure other
  /// than a timeout ends with nothing yielded. A timeout from either transfer step is rethrown as
  /// an Exception whose message is "TimeoutException".
  /// </summary>
  public override IEnumerator DownloadFreeLogbook(ushort id)
  {
    IrdaResult<FreeLogbookRaw> result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);

    #region Set try\catch;
    // The handler hands the exception back unchanged, and every check after a nested yield looks
    // for an Exception in CoRoutine.ReturnVal. It has to be set before the first nested yield.
    CoRoutine.Catch = e => e;
    #endregion

    // A lost device ends the coroutine at once; the serial port and busy checks below never run.
    if (!Globals.DeviceFound)
    {
      if (Globals.isDebug)
        Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
      yield break;
    }
    if (unitySerialPort.SerialPort == null)
    {
      if (Globals.isDebug)
        Debug.LogError("Errore: SerialPort = Null");
      yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
    }
    else if (commandRun)
    {
      if (Globals.isDebug)
        Debug.LogError("Errore: precedente comando ancora in esecuzione");
      yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.CommunicationBusy);
    }
    else
    {
      // The ushort id becomes its two bytes in the machine's byte order; on a little-endian
      // machine id 258 gives { 0x02, 0x01 }.
      List<byte> data = new List<byte>(BitConverter.GetBytes(id));
      // Control comes back only when the command step ends; its outcome is read from
      // CoRoutine.ReturnVal and minProtCommandReceive.
      yield return sendMinProtCommand(RD_LOGBOOK, data, TIMEOUT_MIN_PROT);
      // Only a timeout is turned into a thrown exception; any other failure leaves without
      // yielding a result.
      if (CoRoutine.ReturnVal is Exception)
      {
        if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
        {
          Debug.LogError("Timeout DownloadScubaLogbook.");
          throw new Exception("TimeoutException");
        }
        yield break;
      }
      // Any reply other than ACK, not only NACK, lands in the GenericError branch.
      if (minProtCommandReceive == MinProtocol.ACK)
      {
        if (Globals.isDebug)
          Debug.Log("ACK ricevuto");
        yield return receiveXModemData(TIMEOUT_XMODEM);
        // An exception with any other message matches neither test below, so the coroutine falls
        // through and yields the initial GenericError result.
        if (CoRoutine.ReturnVal is Exception)
        {
          Exception returnVal = CoRoutine.ReturnVal as Exception;
          if (returnVal.Message == "TimeoutException")
          {
            Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
            throw new Exception("TimeoutException");
          }
          if (returnVal.Message == "ReceiveErrorException")
          {
            Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
            throw new Exception("ReceiveErrorException");
          }
        }
        else
        {
          if (Globals.isDebug)
            Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
          // An empty transfer counts as a failure; a non-empty one is trusted to hold at least the
          // header.
          if (xModemDataReceive.Count > 0)
          {
            // The first FREE_HEADER_RAW_DIMENSION bytes form the header. Everything after them
            // must split into whole 16-bit frames, or framesExtrator throws FrameFormatException
            // out of this coroutine.
            FreeHeaderRaw1 frameHeaderRaw = new FreeHeaderRaw1(xModemDataReceive.Take(FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION).ToList());
            IEnumerable<IFrameRaw> frames = framesExtrator(xModemDataReceive.Skip(FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION).ToList());
            result = new IrdaResult<FreeLogbookRaw>(new FreeLogbookRaw(frameHeaderRaw, frames));
          }
          else
            result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
        }
      }
      else
      {
        if (Globals.isDebug)
          Debug.Log("NACK ricevuto ");
        result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
      }
      // Yielded last, so CoRoutine.ReturnVal holds this result for the caller once the coroutine
      // finishes.
      yield return result;
    }
  }

  /// <summary>
  /// Same sequence as DownloadFreeLogbook, yielding IrdaResult&lt;GaugeLogbookRaw&gt; and splitting
  /// the block at GAUGE_HEADER_RAW_DIMENSION.
  /// </summary>
  public override IEnumerator DownloadGaugeLogbook(ushort id)
  {
    IrdaResult<GaugeLogbookRaw> result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);

    #region Set try\catch;
    CoRoutine.Catch = e => e;
    #endregion

    if (!Globals.DeviceFound)
    {
      if (Globals.isDebug)
        Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
      yield break;
    }
    if (unitySerialPort.SerialPort == null)
    {
      if (Globals.isDebug)
        Debug.LogError("Errore: SerialPort = Null");
      yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
    }
    else if (commandRun)
    {
      if (Globals.isDebug)
        Debug.LogError("Errore: precedente comando ancora in esecuzione");
      yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.CommunicationBusy);
    }
    else
    {
      List<byte> data = new List<byte>(BitConverter.GetBytes(id));
      yield return sendMinProtCommand(RD_LOGBOOK, data, TIMEOUT_MIN_PROT);
      if (CoRoutine.ReturnVal is Exception)
      {
        if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
        {
          // Unlike the XModem timeout below, this log line depends on the debug flag, but the
          // exception is thrown either way.
          if (Globals.isDebug)
            Debug.LogError("Timeout downloadGaugeLogbook.");
          throw new Exception("TimeoutException");
        }
        yield break;
      }
      if (minProtCommandReceive == MinProtocol.ACK)
      {
        if (Globals.isDebug)
          Debug.Log("ACK ricevuto");
        yield return receiveXModemData(TIMEOUT_XMODEM);
        if (CoRoutine.ReturnVal is Exception)
        {
          Exception returnVal = CoRoutine.ReturnVal as Exception;
          if (returnVal.Message == "TimeoutException")
          {
            Debug.LogError("Timeout downloadGaugeLogbook, receiveXModemData.");
            throw new Exception("TimeoutException");
          }
          if (returnVal.Message == "ReceiveErrorException")
          {
            Debug.LogError("Errore di ricezione downloadGaugeLogbook, receiveXModemData.");
            throw new Exception("ReceiveErrorException");
          }
        }
        else
        {
          if (Globals.isDebug)
            Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
          if (xModemDataReceive.Count > 0)
          {
            // Gauge logbooks use the GaugeHeaderRaw1 layout; the bytes after it go to the same
            // frame decoder as the other logbook kinds.
            GaugeHeaderRaw1 frameHeaderRaw = new GaugeHeaderRaw1(xModemDataReceive.Take(GaugeHeaderRaw1.GAUGE_HEADER_RAW_DIMENSION).ToList());
            IEnumerable<IFrameRaw> frames = framesExtrator(xModemDataReceive.Skip(GaugeHeaderRaw1.GAUGE_HEADER_RAW_DIMENSION).ToList());
            result = new IrdaResult<GaugeLogbookRaw>(new GaugeLogbookRaw(frameHeaderRaw, frames));
          }
          else
            result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
        }
      }
      else
      {
        if (Globals.isDebug)
          Debug.Log("NACK ricevuto ");
        result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
      }
      yield return result;
    }
  }

  /// <summary>
  /// Same sequence as DownloadFreeLogbook, yielding IrdaResult&lt;ScubaLogbookRaw&gt; and reading a
  /// ScubaHeaderRaw3 header.
  /// </summary>
  public override IEnumerator DownloadScubaLogbook(ushort id)
  {
    IrdaResult<ScubaLogbookRaw> result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);

    #region Set try\catch;
    CoRoutine.Catch = e => e;
    #endregion

    if (!Globals.DeviceFound)
    {
      if (Globals.isDebug)
        Debug.LogError("Errore: Device lost.");
            yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
      yield break;
    }
    if (unitySerialPort.SerialPort == null)
    {
      if (Globals.isDebug)
        Debug.LogError("Errore: SerialPort = Null");
      yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.SerialPortNotSet);
    }
    else if (commandRun)
    {
      if (Globals.isDebug)
        Debug.LogError("Errore: precedente comando ancora in esecuzione");
      yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.CommunicationBusy);
    }
    else
    {
      List<byte> data = new List<byte>(BitConverter.GetBytes(id));
      yield return sendMinProtCommand(RD_LOGBOOK, data, TIMEOUT_MIN_PROT);
      if (CoRoutine.ReturnVal is Exception)
      {
        if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
        {
          Debug.LogError("Timeout DownloadScubaLogbook.");
          throw new Exception("TimeoutException");
        }
        yield break;
      }
      if (minProtCommandReceive == MinProtocol.ACK)
      {
        if (Globals.isDebug)
          Debug.Log("ACK ricevuto");
        yield return receiveXModemData(TIMEOUT_XMODEM);
        if (CoRoutine.ReturnVal is Exception)
        {
          Exception returnVal = CoRoutine.ReturnVal as Exception;
          if (returnVal.Message == "TimeoutException")
          {
            Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
            throw new Exception("TimeoutException");
          }
          if (returnVal.Message == "ReceiveErrorException")
          {
            Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
            throw new Exception("ReceiveErrorException");
          }
        }
        else
        {
          if (Globals.isDebug)
            Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
          if (xModemDataReceive.Count > 0)
          {
            // SCUBA_HEADER_RAW_DIMENSION bytes are taken for the header; the rest are decoded as
            // frames.
            ScubaHeaderRaw3 frameHeaderRaw = new ScubaHeaderRaw3(xModemDataReceive.Take(ScubaHeaderRaw3.SCUBA_HEADER_RAW_DIMENSION).ToList());
            IEnumerable<IFrameRaw> frames = framesExtrator(xModemDataReceive.Skip(ScubaHeaderRaw3.SCUBA_HEADER_RAW_DIMENSION).ToList());
            result = new IrdaResult<ScubaLogbookRaw>(new ScubaLogbookRaw(frameHeaderRaw, frames));
          }
          else
            result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
        }
      }
      else
      {
        if (Globals.isDebug)
          Debug.Log("NACK ricevuto ");
        result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
      }
      yield return result;
    }
  }

  /// <summary>
  /// Decodes a buffer of 16-bit words into typed frames, one frame per word, in buffer order. An
  /// empty buffer gives an empty list, and any failing word throws, so no partial list is returned.
  /// </summary>
  public IEnumerable<IFrameRaw> framesExtrator(IEnumerable<byte> buffer)
  {
    List<IFrameRaw> iframeRawList = new List<IFrameRaw>();
    // Every frame is two bytes, so an odd length such as 7 is rejected before any frame is built;
    // 6 bytes give 3 frames.
    if (buffer.Count() % 2 == 1)
      throw new FrameFormatException();
    int frameCount = buffer.Count() / 2;
    for (int index = 0; index < frameCount; ++index)
    {
      // Reads the word at the current front of the buffer; the Skip below is what moves on to the
      // next word.
      ushort frameRawBuffer = buffer.LEndTo<ushort>();
      // The low two bits of the word pick the frame kind, and the whole word, type bits included,
      // is handed to that frame's constructor.
      switch ((FrameRawType) (frameRawBuffer & 3))
      {
        case FrameRawType.ScubaDepthFrame:
          iframeRawList.Add(new ScubaDepthFrame3(frameRawBuffer));
          break;
        case FrameRawType.FreeDepthFrame:
          iframeRawList.Add(new FreeDepthFrame(frameRawBuffer));
          break;
        case FrameRawType.FreeSurfaceFrame:
          iframeRawList.Add(new FreeSurfaceFrame(frameRawBuffer));
          break;
        case FrameRawType.TemperatureFrame:
          iframeRawList.Add(new TemperatureFrame(frameRawBuffer));
          break;
        default:
          throw new FrameFormatException();
      }
      // Drops the word just decoded so the next iteration reads the following two bytes.
      buffer = buffer.Skip(2).ToList();
    }
    return iframeRawList;
  }

  /// <summary>
  /// Downloads one free-dive logbook and stores it, finally yielding true only if the dive's total
  /// elapsed time was saved. A download timeout is rethrown. Any other download error, or an
  /// unsuccessful result, yields false without touching the database.
  /// </summary>
  public override IEnumerator DownloadFreeDiveAsync(int id)
  {
    IrdaResult<FreeLogbookRaw> logbookRaw = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
    bool result = false;
            
    #region Set try\catch;
    CoRoutine.Catch = e => e;
    #endregion

    if (Globals.isDebug)
      Debug.Log("Inizio download log Free ID: " + id);
    yield return DownloadFreeLogbook((ushort) id);
    // An exception with a message other than "TimeoutException" skips both branches and yields
    // false.
    if (CoRoutine.ReturnVal is Exception)
    {
      if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
      {
        if (Globals.isDebug)
          Debug.Log("Timeout DownloadFreeDiveAsync.");
        throw new Exception("TimeoutException");
      }
    }
    else
    {
      if (Globals.isDebug)
        Debug.Log("Download log Free ID " + id + " completato con successo, Inizio salvataggio su DB");
      // The cast relies on DownloadFreeLogbook having yielded an IrdaResult<FreeLogbookRaw> as its
      // final value.
      logbookRaw = (IrdaResult<FreeLogbookRaw>) CoRoutine.ReturnVal;
      if (!logbookRaw.Result)
      {
        if (Globals.isDebug)
          Debug.Log("Errore durante il download log Free ID: " + id);
      }
      else
      {
        // The dive is saved before the profile rows are built, because every insert statement uses
        // freeDive.mnID.
        FreeDive freeDive = FreeHeaderRawToFreeDive(logbookRaw.Data.Header as FreeHeaderRaw1);
        freeDive.Save();
        ICollection<FreeProfilePoint> freeProfilePoints = FrameRawToFreeProfilePoints(logbookRaw.Data.Frames);
        StringBuilder stringBuilder = new StringBuilder();
        double totSec = 0.0;
        double prevTotSec = 0.0;
        // totSec is the running sum of point durations, and prevTotSec is the sum before the
        // current point. Example: depth 2 s, depth 2 s, surface 30 s gives totSec 2, 4 and 34.
        foreach (FreeProfilePoint freeProfilePoint in freeProfilePoints)
        {
          totSec += freeProfilePoint.Time.TotalSeconds;
          // A surface point with a positive duration also gets an extra row at the start of its
          // interval (TimeTicks 0, ElapsedSeconds = prevTotSec). In the example above that row
          // sits at 4 s, before the usual row at 34 s, and both rows share the same Sequence.
          if (freeProfilePoint.Time.TotalSeconds > 0.0 && freeProfilePoint.mnDepth == 0)
            stringBuilder.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + freeDive.mnID.ToString() + "," + freeProfilePoint.mnSequence.ToString() + "," + (freeProfilePoint.mnDepth / 10f).ToString().Replace(",", ".") + "," + freeProfilePoint.mnTemperature.ToString().Replace(",", ".") + ",0," + prevTotSec.ToString() + ")$$$");
          // Depth is stored divided by 10, so 125 becomes 12.5. Commas are replaced with dots so
          // decimal numbers formatted in a comma-decimal culture still read as numbers in the SQL.
          // Each statement ends with "$$$", and all of them go out in one string.
          stringBuilder.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + freeDive.mnID.ToString() + "," + freeProfilePoint.mnSequence.ToString() + "," + (freeProfilePoint.mnDepth / 10f).ToString().Replace(",", ".") + "," + freeProfilePoint.mnTemperature.ToString().Replace(",", ".") + "," + freeProfilePoint.mnTimeTicks.ToString() + "," + totSec.ToString() + ")$$$");
          // Gives control back once per profile point, so a long profile is spread over many
          // steps.
          yield return null;
          prevTotSec = totSec;
        }
        try
        {
          // The cast truncates, so 34.9 s is stored as 34.
          freeDive.mnTotalElapsedSeconds = (int) totSec;
          freeDive.Save();
          result = true;
        }
        catch (Exception ex)
        {
          // tempo totale non salvato: il log risulta non scaricato
        }
        // The batch runs even when the total-time save above failed. If ExecuteNonQuery throws,
        // the exception leaves the coroutine after finally has closed the connection.
        Globals.Db.Open();
        try
        {
          Globals.Db.ExecuteNonQuery(stringBuilder.ToString());
        }
        finally
        {
          Globals.Db.Close();
        }
        if (Globals.isDebug && result)
          Debug.Log("Salvataggio log Free ID " + id + " completato con successo.");
      }
    }
    // The final yielded value is the bool that callers read from CoRoutine.ReturnVal.
    yield return result;
  }

  /// <summary>
  /// Builds an unsaved free-dive record from the header. Diver id, site and air temperature are set
  /// to zero. The diver name is looked up from the connected device's serial number and model.
  /// </summary>
  private FreeDive FreeHeaderRawToFreeDive(FreeHeaderRaw1 freeHeaderRaw)
  {
    FreeDive freeDive = new FreeDive(Globals.Db);
    freeDive.mnProgressiveNumber = freeHeaderRaw.Id;
    freeDive.mnDiveType = (int)DiveType.Free;
    // The start time is stored as text in day/month/year order with a 24-hour clock.
    freeDive.msDiveStart = freeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
    freeDive.DiveLenght = freeHeaderRaw.DiveTime;
    freeDive.msID_Device = Globals.ConnectedDevice.mnID.ToString();
    freeDive.mnID_Subacqueo = 0;
    freeDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type);
    freeDive.mnAirTemperature = 0.0f;
    freeDive.mnID_Sito = 0;
    return freeDive;
  }

  /// <summary>
  /// Turns frames into profile points in frame order. A temperature frame only updates the
  /// temperature carried onto later points, starting from 0. Example: Temp 25, Depth, Surface, Temp
  /// 24, Depth gives sequences 0, 1, 2 with temperatures 25, 25, 24.
  /// </summary>
  protected ICollection<FreeProfilePoint> FrameRawToFreeProfilePoints(IEnumerable<IFrameRaw> frames)
  {
    List<FreeProfilePoint> freeProfilePointList = new List<FreeProfilePoint>();
    float temperature = 0.0f;
    int sequence = 0;
    // Free depth frames carry no time of their own; each counts as a fixed 2-second sample.
    TimeSpan duration = new TimeSpan(0, 0, 2);
    foreach (IFrameRaw frame in frames)
    {
      switch (frame.FrameType)
      {
        case FrameRawType.FreeDepthFrame:
          FreeDepthFrame freeDepthFrame = frame as FreeDepthFrame;
          // Sequence advances only when a point is added, so temperature frames leave no gaps.
          freeProfilePointList.Add(new FreeProfilePoint(Globals.Db, sequence, (int) freeDepthFrame.Depth, temperature, duration));
          ++sequence;
          break;
        case FrameRawType.FreeSurfaceFrame:
          FreeSurfaceFrame freeSurfaceFrame = frame as FreeSurfaceFrame;
          // Surface frames become zero-depth points lasting their own SurfaceTime;
          // DownloadFreeDiveAsync uses exactly such points to add the extra start-of-interval row.
          freeProfilePointList.Add(new FreeProfilePoint(Globals.Db, sequence, 0, temperature, freeSurfaceFrame.SurfaceTime));
          ++sequence;
          break;
        case FrameRawType.TemperatureFrame:
          // Frame kinds not listed here, such as scuba depth frames, are skipped.
          temperature = (frame as TemperatureFrame).Temperature;
          break;
      }
    }
    return freeProfilePointList;
  }

  /// <summary>
  /// Gauge counterpart of DownloadFreeDiveAsync, with the same yields and failure paths, but every
  /// profile point becomes exactly one row.
  /// </summary>
  public override IEnumerator DownloadGaugeDiveAsync(int id)
  {
    IrdaResult<GaugeLogbookRaw> logbookRaw = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
    bool result = false;
            
    #region Set try\catch;
    CoRoutine.Catch = e => e;
    #endregion

    if (Globals.isDebug)
      Debug.Log("Inizio download log Gauge ID: " + id);
    yield return DownloadGaugeLogbook((ushort) id);
    if (CoRoutine.ReturnVal is Exception)
    {
      if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
      {
        if (Globals.isDebug)
          Debug.LogError("Timeout DownloadGaugeDiveAsync.");
        throw new Exception("TimeoutException");
      }
    }
    else
    {
      if (Globals.isDebug)
        Debug.Log("Download log Gauge ID " + id + " completato con successo, Inizio salvataggio su DB");
      logbookRaw = (IrdaResult<GaugeLogbookRaw>) CoRoutine.ReturnVal;
      if (!logbookRaw.Result)
      {
        if (Globals.isDebug)
          Debug.LogError("Errore durante il download log Gauge ID: " + id);
      }
      else
      {
        // Saved first so gaugeDive.mnID is available to the insert statements built below.
        GaugeDive gaugeDive = GaugeHeaderRawToGaugeDive(logbookRaw.Data.Header as GaugeHeaderRaw1);
        gaugeDive.Save();
        ICollection<GaugeProfilePoint> profilePoints = FrameRawToGaugeProfilePoints(logbookRaw.Data.Frames);
        StringBuilder stringBuilder = new StringBuilder();
        double totSec = 0.0;
        foreach (GaugeProfilePoint gaugeProfilePoint in profilePoints)
        {
          totSec += gaugeProfilePoint.Time.TotalSeconds;
          // Same row format as the free dive, with depth divided by 10 and commas replaced in the
          // decimal numbers; ElapsedSeconds is the running total, including the current point.
          stringBuilder.Append("INSERT INTO GaugeProfilePoint (ID_GaugeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + gaugeDive.mnID.ToString() + "," + gaugeProfilePoint.mnSequence.ToString() + "," + (gaugeProfilePoint.mnDepth / 10f).ToString().Replace(",", ".") + "," + gaugeProfilePoint.mnTemperature.ToString().Replace(",", ".") + "," + gaugeProfilePoint.mnTimeTicks.ToString() + "," + totSec.ToString() + ")$$$");
          yield return null;
        }
        try
        {
          // Any failure here is logged and leaves result false, yet the profile batch below still
          // runs.
          gaugeDive.mnTotalElapsedSeconds = (int) totSec;
          gaugeDive.Save();
          result = true;
        }
        catch (Exception ex)
        {
          // tempo totale non salvato: il log risulta non scaricato
          Debug.Log(ex.Message);
        }
        // The connection is opened only for the batch and closed in finally, even if the batch
        // throws.
        Globals.Db.Open();
        try
        {
          Globals.Db.ExecuteNonQuery(stringBuilder.ToString());
        }
        finally
        {
          Globals.Db.Close();
        }
        if (Globals.isDebug && result)
          Debug.Log("Salvataggio log Gauge ID " + id + " completato con successo.");
      }
    }
    yield return result;
  }

  /// <summary>
  /// Maps the gauge header onto an unsaved dive record. It does not set an air temperature, unlike
  /// the free-dive mapping.
  /// </summary>
  private GaugeDive GaugeHeaderRawToGaugeDive(GaugeHeaderRaw1 gaugeHeaderRaw)
  {
    GaugeDive gaugeDive = new GaugeDive(Globals.Db);
    // Any failure while reading the header or looking up the diver name is logged and rethrown to
    // DownloadGaugeDiveAsync.
    try
    {
      gaugeDive.mnProgressiveNumber = gaugeHeaderRaw.Id;
      gaugeDive.mnDiveType = (int)DiveType.Gauge;
      gaugeDive.msDiveStart = gaugeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
      gaugeDive.DiveLenght = gaugeHeaderRaw.DiveTime;
      gaugeDive.msID_Device = Globals.ConnectedDevice.mnID.ToString();
      gaugeDive.mnID_Subacqueo = 0;
      gaugeDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type);
      gaugeDive.mnID_Sito = 0;
    }
    catch (Exception ex)
    {
      Debug.LogError(ex.Message);
      // un'immersione riempita a metà non si salva: l'errore passa al download
      throw;
    }
    return gaugeDive;
  }

  /// <summary>
  /// Builds gauge profile points from scuba depth frames, carrying the last temperature forward
  /// from 0. Free-dive frames are ignored.
  /// </summary>
  protected ICollection<GaugeProfilePoint> FrameRawToGaugeProfilePoints(IEnumerable<IFrameRaw> frames)
  {
    List<GaugeProfilePoint> gaugeProfilePointList = new List<GaugeProfilePoint>();
    float temperature = 0.0f;
    int sequence = 0;
    // Gauge samples count as a fixed 5 seconds each, so 12 depth frames add up to 60 seconds of
    // elapsed time.
    TimeSpan duration = new TimeSpan(0, 0, 5);
    foreach (IFrameRaw frame in frames)
    {
      switch (frame.FrameType)
      {
        case FrameRawType.ScubaDepthFrame:
          ScubaDepthFrame3 scubaDepthFrame3 = frame as ScubaDepthFrame3;
          gaugeProfilePointList.Add(new GaugeProfilePoint(Globals.Db, sequence, (int) scubaDepthFrame3.Depth, temperature, duration));
          ++sequence;
          break;
        case FrameRawType.TemperatureFrame:
          temperature = (frame as TemperatureFrame).Temperature;
          break;
      }
    }
    return gaugeProfilePointList;
  }

  /// <summary>
  /// Scuba counterpart of DownloadFreeDiveAsync. It logs the download timeout even outside debug
  /// mode, and each row also stores the gas in use.
  /// </summary>
  public override IEnumerator DownloadScubaDiveAsync(int id)
  {
    IrdaResult<ScubaLogbookRaw> logbookRaw = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
    bool result = false;
    
    #region Set try\catch;
    CoRoutine.Catch = e => e;
    #endregion

    // Cast to ushort, so only the low 16 bits of id reach the device.
    yield return DownloadScubaLogbook((ushort) id);
    if (CoRoutine.ReturnVal is Exception)
    {
      if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
      {
        Debug.LogError("Timeout DownloadScubaDiveAsync.");
        throw new Exception("TimeoutException");
      }
    }
    else
    {
      if (Globals.isDebug)
        Debug.Log("Download log Scuba ID " + id + " completato con successo, Inizio salvataggio su DB");
      logbookRaw = (IrdaResult<ScubaLogbookRaw>) CoRoutine.ReturnVal;
      if (!logbookRaw.Result)
      {
        if (Globals.isDebug)
          Debug.LogError("Errore durante il download log Scuba ID: " + id);
      }
      else
      {
        ScubaDive scubaDive = ScubaHeaderRawToScubaDive(logbookRaw.Data.Header as ScubaHeaderRaw3);
        // Saved before the rows are built because every insert uses scubaDive.mnID.
        scubaDive.Save();
        ICollection<ScubaProfilePoint> profilePoints = FrameRawToScubaProfilePoints(logbookRaw.Data.Frames);
        StringBuilder stringBuilder = new StringBuilder();
        double totSec = 0.0;
        foreach (ScubaProfilePoint scubaProfilePoint in profilePoints)
        {
          totSec += scubaProfilePoint.Time.TotalSeconds;
          // Same layout as the other profiles plus a GasInUse column taken from each depth frame.
          stringBuilder.Append("INSERT INTO ScubaProfilePoint (ID_ScubaDive, Sequence, Depth, Temperature, TimeTicks, GasInUse, ElapsedSeconds) VALUES (" + scubaDive.mnID.ToString() + "," + scubaProfilePoint.mnSequence.ToString() + "," + (scubaProfilePoint.mnDepth / 10f).ToString().Replace(",", ".") + "," + scubaProfilePoint.mnTemperature.ToString().Replace(",", ".") + "," + scubaProfilePoint.mnTimeTicks.ToString() + "," + scubaProfilePoint.mnGasInUse.ToString() + "," + totSec.ToString() + ")$$$");
          yield return null;
        }
        try
        {
          scubaDive.mnTotalElapsedSeconds = (int) totSec;
          scubaDive.Save();
          result = true;
        }
        catch (Exception ex)
        {
          // tempo totale non salvato: il log risulta non scaricato
        }
        Globals.Db.Open();
        try
        {
          Globals.Db.ExecuteNonQuery(stringBuilder.ToString());
        }
        finally
        {
          Globals.Db.Close();
        }
        if (Globals.isDebug && result)
          Debug.Log("Salvataggio log Scuba ID " + id + " completato con successo.");
      }
    }
    yield return result;
  }

  /// <summary>
  /// Same walk as the gauge version, with 5-second samples and the carried temperature; in
  /// addition, each point records the gas from its ScubaDepthFrame3.
  /// </summary>
  protected ICollection<ScubaProfilePoint> FrameRawToScubaProfilePoints(IEnumerable<IFrameRaw> frames)
  {
    List<ScubaProfilePoint> scubaProfilePointList = new List<ScubaProfilePoint>();
    float temperature = 0.0f;
    int sequence = 0;
    TimeSpan duration = new TimeSpan(0, 0, 5);
    foreach (IFrameRaw frame in frames)
    {
      switch (frame.FrameType)
      {
        case FrameRawType.ScubaDepthFrame:
          ScubaDepthFrame3 scubaDepthFrame3 = frame as ScubaDepthFrame3;
          scubaProfilePointList.Add(new ScubaProfilePoint(Globals.Db, sequence, (int) scubaDepthFrame3.Depth, temperature, duration, scubaDepthFrame3.Gas));
          ++sequence;
          break;
        case FrameRawType.TemperatureFrame:
          temperature = (frame as TemperatureFrame).Temperature;
          break;
      }
    }
    return scubaProfilePointList;
  }

  /// <summary>
  /// Maps the scuba header onto an unsaved dive record. Mode 0 gives dive type 0, and any other
  /// mode gives 1. A zero SurfaceTime is stored as 24 hours. The nine tissue values become a
  /// nine-element array. Three gas O2 percentages are kept as-is, and PPO2 maxima are divided by
  /// 10, so 14 becomes 1.4. Header booleans become 1 or 0.
  /// </summary>
  private ScubaDive ScubaHeaderRawToScubaDive(ScubaHeaderRaw3 scubaHeaderRaw)
  {
    return new ScubaDive(Globals.Db)
    {
      mnProgressiveNumber = scubaHeaderRaw.Id,
      mnDiveType = scubaHeaderRaw.Mode == 0 ? 0 : 1,
      msDiveStart = scubaHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss"),
      DiveLenght = scubaHeaderRaw.DiveTime,
      mnLvlAltitudine = scubaHeaderRaw.Altitude,
      mnLvlSafetyFactor = scubaHeaderRaw.SafetyFactor,
      mnDeepStopEnabled = !scubaHeaderRaw.DeepStopEnable ? 0 : 1,
      msID_Device = Globals.ConnectedDevice.mnID.ToString(),
      mnID_Subacqueo = 0,
      msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type),
      mnID_Sito = 0,
      mnCNSStart = scubaHeaderRaw.CnsStart,
      mnRgbm_Enne = scubaHeaderRaw.RgbnEnne,
      mnPMaxPrecedente = scubaHeaderRaw.RgbnPMaxLastDive,
      SurfaceTime = scubaHeaderRaw.SurfaceTime.Ticks == 0L ? new TimeSpan(24, 0, 0) : scubaHeaderRaw.SurfaceTime,
      PTissueStart = new List<double>()
      {
        scubaHeaderRaw.Tissue1,
        scubaHeaderRaw.Tissue2,
        scubaHeaderRaw.Tissue3,
        scubaHeaderRaw.Tissue4,
        scubaHeaderRaw.Tissue5,
        scubaHeaderRaw.Tissue6,
        scubaHeaderRaw.Tissue7,
        scubaHeaderRaw.Tissue8,
        scubaHeaderRaw.Tissue9
      }.ToArray(),
      MixPercOssigeno = new int[3]
      {
        scubaHeaderRaw.Gas1O2Perc,
        scubaHeaderRaw.Gas2O2Perc,
        scubaHeaderRaw.Gas3O2Perc
      },
      MixPPO2Max = new float[3]
      {
        scubaHeaderRaw.Gas1PPO2Max / 10f,
        scubaHeaderRaw.Gas2PPO2Max / 10f,
        scubaHeaderRaw.Gas3PPO2Max / 10f
      },
      mnStopMode = scubaHeaderRaw.StopMode ? 1 : 0,
      mnDecoStopViolation = scubaHeaderRaw.DecoStopViolation ? 1 : 0,
      mnDecoStopTempViolation = scubaHeaderRaw.DecoStopTempViolation ? 1 : 0,
      mnStartSpeedFactorAlarmStatus = scubaHeaderRaw.StartSpeedFactorAlarmStatus ? 1 : 0
    };
  }
}
