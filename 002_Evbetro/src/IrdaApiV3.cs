using Evbetro;
using Evbetro.Data;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Data;
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class IrdaApiV3 : IrdaApiBase
{
  public override IEnumerator DownloadFreeLogbook(ushort id)
  {
    IrdaApiV3 irdaApiV3 = this;
    IrdaResult<FreeLogbookRaw> result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);

    #region Set try\catch;
    CoRoutine.Catch = (Func<Exception, object>) (e => (object) e);
    #endregion

    if (!Globals.DeviceFound)
    {
      if (Globals.isDebug)
        Debug.LogError((object) "Errore: Device lost.");
            yield return (object)new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
      yield break;
    }
    if (irdaApiV3.unitySerialPort.SerialPort == null)
    {
      if (Globals.isDebug)
        Debug.LogError((object) "Errore: SerialPort = Null");
      yield return (object) new IrdaResult<FreeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
    }
    else if (irdaApiV3.commandRun)
    {
      if (Globals.isDebug)
        Debug.LogError((object) "Errore: precedente comando ancora in esecuzione");
      yield return (object) new IrdaResult<FreeLogbookRaw>(ErrorCodeType.CommunicationBusy);
    }
    else
    {
      List<byte> data = new List<byte>((IEnumerable<byte>) BitConverter.GetBytes(id));
      yield return (object) irdaApiV3.sendMinProtCommand((byte) 34, (IEnumerable<byte>) data, IrdaApiV3.TIMEOUT_MIN_PROT);
      if (CoRoutine.ReturnVal is Exception)
      {
        if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
        {
          Debug.LogError((object) "Timeout DownloadScubaLogbook.");
          throw new Exception("TimeoutException");
        }
        yield break;
      }
      if (irdaApiV3.minProtCommandReceive == (ushort) 33)
      {
        if (Globals.isDebug)
          Debug.Log((object) "ACK ricevuto");
        yield return (object) irdaApiV3.receiveXModemData(IrdaApiV3.TIMEOUT_XMODEM);
        if (CoRoutine.ReturnVal is Exception)
        {
          Exception returnVal = CoRoutine.ReturnVal as Exception;
          if (returnVal.Message == "TimeoutException")
          {
            Debug.LogError((object) "Timeout DownloadScubaLogbook, receiveXModemData.");
            throw new Exception("TimeoutException");
          }
          if (returnVal.Message == "ReceiveErrorException")
          {
            Debug.LogError((object) "Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
            throw new Exception("ReceiveErrorException");
          }
        }
        else
        {
          if (Globals.isDebug)
            Debug.Log((object) ("xModemDataReceive.Count " + (object) irdaApiV3.xModemDataReceive.Count));
          if (irdaApiV3.xModemDataReceive.Count > 0)
          {
            FreeHeaderRaw1 frameHeaderRaw = new FreeHeaderRaw1(irdaApiV3.xModemDataReceive.Take<byte>(38).ToList<byte>());
            IEnumerable<IFrameRaw> frames = irdaApiV3.framesExtrator(irdaApiV3.xModemDataReceive.Skip<byte>(38).ToList<byte>());
            result = new IrdaResult<FreeLogbookRaw>(new FreeLogbookRaw((IHeaderRaw) frameHeaderRaw, frames));
          }
          else
            result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
        }
      }
      else
      {
        if (Globals.isDebug)
          Debug.Log((object) "NACK ricevuto ");
        result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
      }
      yield return (object) result;
    }
  }

  public override IEnumerator DownloadGaugeLogbook(ushort id)
  {
    IrdaApiV3 irdaApiV3 = this;
    IrdaResult<GaugeLogbookRaw> result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);

    #region Set try\catch;
    CoRoutine.Catch = (Func<Exception, object>) (e => (object) e);
    #endregion

    if (!Globals.DeviceFound)
    {
      if (Globals.isDebug)
        Debug.LogError((object) "Errore: Device lost.");
            yield return (object)new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
      yield break;
    }
    if (irdaApiV3.unitySerialPort.SerialPort == null)
    {
      if (Globals.isDebug)
        Debug.LogError((object) "Errore: SerialPort = Null");
      yield return (object) new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
    }
    else if (irdaApiV3.commandRun)
    {
      if (Globals.isDebug)
        Debug.LogError((object) "Errore: precedente comando ancora in esecuzione");
      yield return (object) new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.CommunicationBusy);
    }
    else
    {
      List<byte> data = new List<byte>((IEnumerable<byte>) BitConverter.GetBytes(id));
      yield return (object) irdaApiV3.sendMinProtCommand((byte) 34, (IEnumerable<byte>) data, IrdaApiV3.TIMEOUT_MIN_PROT);
      if (CoRoutine.ReturnVal is Exception)
      {
        if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
        {
          if (Globals.isDebug)
            Debug.LogError((object) "Timeout downloadGaugeLogbook.");
          throw new Exception("TimeoutException");
        }
        yield break;
      }
      if (irdaApiV3.minProtCommandReceive == (ushort) 33)
      {
        if (Globals.isDebug)
          Debug.Log((object) "ACK ricevuto");
        yield return (object) irdaApiV3.receiveXModemData(IrdaApiV3.TIMEOUT_XMODEM);
        if (CoRoutine.ReturnVal is Exception)
        {
          Exception returnVal = CoRoutine.ReturnVal as Exception;
          if (returnVal.Message == "TimeoutException")
          {
            Debug.LogError((object) "Timeout downloadGaugeLogbook, receiveXModemData.");
            throw new Exception("TimeoutException");
          }
          if (returnVal.Message == "ReceiveErrorException")
          {
            Debug.LogError((object) "Errore di ricezione downloadGaugeLogbook, receiveXModemData.");
            throw new Exception("ReceiveErrorException");
          }
        }
        else
        {
          if (Globals.isDebug)
            Debug.Log((object) ("xModemDataReceive.Count " + (object) irdaApiV3.xModemDataReceive.Count));
          if (irdaApiV3.xModemDataReceive.Count > 0)
          {
            GaugeHeaderRaw1 frameHeaderRaw = new GaugeHeaderRaw1(irdaApiV3.xModemDataReceive.Take<byte>(40).ToList<byte>());
            IEnumerable<IFrameRaw> frames = irdaApiV3.framesExtrator(irdaApiV3.xModemDataReceive.Skip<byte>(40).ToList<byte>());
            result = new IrdaResult<GaugeLogbookRaw>(new GaugeLogbookRaw((IHeaderRaw) frameHeaderRaw, frames));
          }
          else
            result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
        }
      }
      else
      {
        if (Globals.isDebug)
          Debug.Log((object) "NACK ricevuto ");
        result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
      }
      yield return (object) result;
    }
  }

  public override IEnumerator DownloadScubaLogbook(ushort id)
  {
    IrdaApiV3 irdaApiV3 = this;
    IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw> result = new IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw>(ErrorCodeType.GenericError);

    #region Set try\catch;
    CoRoutine.Catch = (Func<Exception, object>) (e => (object) e);
    #endregion

    if (!Globals.DeviceFound)
    {
      if (Globals.isDebug)
        Debug.LogError((object) "Errore: Device lost.");
            yield return (object)new IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw>(ErrorCodeType.GenericError);
      yield break;
    }
    if (irdaApiV3.unitySerialPort.SerialPort == null)
    {
      if (Globals.isDebug)
        Debug.LogError((object) "Errore: SerialPort = Null");
      yield return (object) new IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw>(ErrorCodeType.SerialPortNotSet);
    }
    else if (irdaApiV3.commandRun)
    {
      if (Globals.isDebug)
        Debug.LogError((object) "Errore: precedente comando ancora in esecuzione");
      yield return (object) new IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw>(ErrorCodeType.CommunicationBusy);
    }
    else
    {
      List<byte> data = new List<byte>((IEnumerable<byte>) BitConverter.GetBytes(id));
      yield return (object) irdaApiV3.sendMinProtCommand((byte) 34, (IEnumerable<byte>) data, IrdaApiV3.TIMEOUT_MIN_PROT);
      if (CoRoutine.ReturnVal is Exception)
      {
        if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
        {
          Debug.LogError((object) "Timeout DownloadScubaLogbook.");
          throw new Exception("TimeoutException");
        }
        yield break;
      }
      if (irdaApiV3.minProtCommandReceive == (ushort) 33)
      {
        if (Globals.isDebug)
          Debug.Log((object) "ACK ricevuto");
        yield return (object) irdaApiV3.receiveXModemData(IrdaApiV3.TIMEOUT_XMODEM);
        if (CoRoutine.ReturnVal is Exception)
        {
          Exception returnVal = CoRoutine.ReturnVal as Exception;
          if (returnVal.Message == "TimeoutException")
          {
            Debug.LogError((object) "Timeout DownloadScubaLogbook, receiveXModemData.");
            throw new Exception("TimeoutException");
          }
          if (returnVal.Message == "ReceiveErrorException")
          {
            Debug.LogError((object) "Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
            throw new Exception("ReceiveErrorException");
          }
        }
        else
        {
          if (Globals.isDebug)
            Debug.Log((object) ("xModemDataReceive.Count " + (object) irdaApiV3.xModemDataReceive.Count));
          if (irdaApiV3.xModemDataReceive.Count > 0)
          {
            ScubaHeaderRaw3 frameHeaderRaw = new ScubaHeaderRaw3(irdaApiV3.xModemDataReceive.Take<byte>(92).ToList<byte>());
            IEnumerable<IFrameRaw> frames = irdaApiV3.framesExtrator(irdaApiV3.xModemDataReceive.Skip<byte>(92).ToList<byte>());
            result = new IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw>(new Evbetro.IrdaApi.Data.ScubaLogbookRaw((IHeaderRaw) frameHeaderRaw, frames));
          }
          else
            result = new IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw>(ErrorCodeType.GenericError);
        }
      }
      else
      {
        if (Globals.isDebug)
          Debug.Log((object) "NACK ricevuto ");
        result = new IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw>(ErrorCodeType.GenericError);
      }
      yield return (object) result;
    }
  }

  public IEnumerable<IFrameRaw> framesExtrator(IEnumerable<byte> buffer)
  {
    List<IFrameRaw> iframeRawList = new List<IFrameRaw>();
    if (buffer.Count<byte>() % 2 == 1)
      throw new FrameFormatException();
    int num = buffer.Count<byte>() / 2;
    for (int index = 0; index < num; ++index)
    {
      ushort frameRawBuffer = buffer.LEndTo<ushort>();
      switch ((FrameRawType) (frameRawBuffer & 3))
      {
        case FrameRawType.ScubaDepthFrame:
          iframeRawList.Add((IFrameRaw) new ScubaDepthFrame3(frameRawBuffer));
          break;
        case FrameRawType.FreeDepthFrame:
          iframeRawList.Add((IFrameRaw) new FreeDepthFrame(frameRawBuffer));
          break;
        case FrameRawType.FreeSurfaceFrame:
          iframeRawList.Add((IFrameRaw) new FreeSurfaceFrame(frameRawBuffer));
          break;
        case FrameRawType.TemperatureFrame:
          iframeRawList.Add((IFrameRaw) new TemperatureFrame(frameRawBuffer));
          break;
        default:
          throw new FrameFormatException();
      }
      buffer = buffer.Skip<byte>(2).ToList<byte>();
    }
    return (IEnumerable<IFrameRaw>) iframeRawList;
  }

  public override IEnumerator DownloadFreeDiveAsync(int id)
  {
    IrdaApiV3 irdaApiV3 = this;
    IrdaResult<FreeLogbookRaw> logbookRaw = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
    bool result = false;
            
    #region Set try\catch;
    CoRoutine.Catch = (Func<Exception, object>) (e => (object) e);
    #endregion

    if (Globals.isDebug)
      Debug.Log((object) ("Inizio download log Free ID: " + (object) id));
    yield return (object) irdaApiV3.DownloadFreeLogbook((ushort) id);
    if (CoRoutine.ReturnVal is Exception)
    {
      if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
      {
        if (Globals.isDebug)
          Debug.Log((object) "Timeout DownloadFreeDiveAsync.");
        throw new Exception("TimeoutException");
      }
    }
    else
    {
      if (Globals.isDebug)
        Debug.Log((object) ("Download log Free ID " + (object) id + " completato con successo, Inizio salvataggio su DB"));
      logbookRaw = (IrdaResult<FreeLogbookRaw>) CoRoutine.ReturnVal;
      if (!logbookRaw.Result)
      {
        if (Globals.isDebug)
          Debug.Log((object) ("Errore durante il download log Free ID: " + (object) id));
      }
      else
      {
        FreeDive freeDive = irdaApiV3.FreeHeaderRawToFreeDive(logbookRaw.Data.Header as FreeHeaderRaw1);
        freeDive.Save();
        ICollection<FreeProfilePoint> freeProfilePoints = irdaApiV3.FrameRawToFreeProfilePoints((IEnumerable<IFrameRaw>) logbookRaw.Data.Frames);
        StringBuilder stringBuilder = new StringBuilder();
        double totSec = 0.0;
        double num1 = 0.0;
        foreach (FreeProfilePoint freeProfilePoint in (IEnumerable<FreeProfilePoint>) freeProfilePoints)
        {
          totSec += freeProfilePoint.Time.TotalSeconds;
          if (freeProfilePoint.Time.TotalSeconds > 0.0 && (double) freeProfilePoint.mnDepth == 0.0)
            stringBuilder.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + freeDive.mnID.ToString() + "," + freeProfilePoint.mnSequence.ToString() + "," + (freeProfilePoint.mnDepth / 10f).ToString().Replace(",", ".") + "," + freeProfilePoint.mnTemperature.ToString().Replace(",", ".") + ",0," + num1.ToString() + ")$$$");
          stringBuilder.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + freeDive.mnID.ToString() + "," + freeProfilePoint.mnSequence.ToString() + "," + (freeProfilePoint.mnDepth / 10f).ToString().Replace(",", ".") + "," + freeProfilePoint.mnTemperature.ToString().Replace(",", ".") + "," + freeProfilePoint.mnTimeTicks.ToString() + "," + totSec.ToString() + ")$$$");
          yield return (object) null;
          num1 = totSec;
        }
        try
        {
          freeDive.mnTotalElapsedSeconds = (int) totSec;
          freeDive.Save();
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
          Debug.Log((object) ("Salvataggio log Free ID " + (object) id + " completato con successo."));
      }
    }
    yield return (object) result;
  }

  private FreeDive FreeHeaderRawToFreeDive(FreeHeaderRaw1 freeHeaderRaw)
  {
    FreeDive freeDive = new FreeDive(Globals.Db);
    freeDive.mnProgressiveNumber = (int) freeHeaderRaw.Id;
    freeDive.mnDiveType = 2;
    freeDive.msDiveStart = freeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
    freeDive.DiveLenght = freeHeaderRaw.DiveTime;
    freeDive.msID_Device = Globals.ConnectedDevice.mnID.ToString();
    freeDive.mnID_Subacqueo = 0;
    freeDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type);
    freeDive.mnAirTemperature = 0.0f;
    freeDive.mnID_Sito = 0;
    return freeDive;
  }

  protected ICollection<FreeProfilePoint> FrameRawToFreeProfilePoints(IEnumerable<IFrameRaw> frames)
  {
    List<FreeProfilePoint> freeProfilePointList = new List<FreeProfilePoint>();
    float temperature = 0.0f;
    int sequence = 0;
    TimeSpan timeTicks = new TimeSpan(0, 0, 2);
    foreach (IFrameRaw frame in frames)
    {
      switch (frame.FrameType)
      {
        case FrameRawType.FreeDepthFrame:
          FreeDepthFrame freeDepthFrame = frame as FreeDepthFrame;
          freeProfilePointList.Add(new FreeProfilePoint(Globals.Db, sequence, (int) freeDepthFrame.Depth, temperature, timeTicks));
          ++sequence;
          break;
        case FrameRawType.FreeSurfaceFrame:
          FreeSurfaceFrame freeSurfaceFrame = frame as FreeSurfaceFrame;
          freeProfilePointList.Add(new FreeProfilePoint(Globals.Db, sequence, 0, temperature, freeSurfaceFrame.SurfaceTime));
          ++sequence;
          break;
        case FrameRawType.TemperatureFrame:
          temperature = (frame as TemperatureFrame).Temperature;
          break;
      }
    }
    return (ICollection<FreeProfilePoint>) freeProfilePointList;
  }

  public override IEnumerator DownloadGaugeDiveAsync(int id)
  {
    IrdaApiV3 irdaApiV3 = this;
    IrdaResult<GaugeLogbookRaw> logbookRaw = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
    bool result = false;
            
    #region Set try\catch;
    CoRoutine.Catch = (Func<Exception, object>) (e => (object) e);
    #endregion

    if (Globals.isDebug)
      Debug.Log((object) ("Inizio download log Gauge ID: " + (object) id));
    yield return (object) irdaApiV3.DownloadGaugeLogbook((ushort) id);
    if (CoRoutine.ReturnVal is Exception)
    {
      if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
      {
        if (Globals.isDebug)
          Debug.LogError((object) "Timeout DownloadGaugeDiveAsync.");
        throw new Exception("TimeoutException");
      }
    }
    else
    {
      if (Globals.isDebug)
        Debug.Log((object) ("Download log Gauge ID " + (object) id + " completato con successo, Inizio salvataggio su DB"));
      logbookRaw = (IrdaResult<GaugeLogbookRaw>) CoRoutine.ReturnVal;
      if (!logbookRaw.Result)
      {
        if (Globals.isDebug)
          Debug.LogError((object) ("Errore durante il download log Gauge ID: " + (object) id));
      }
      else
      {
        GaugeDive gaugeDive = irdaApiV3.GaugeHeaderRawToGaugeDive(logbookRaw.Data.Header as GaugeHeaderRaw1);
        gaugeDive.Save();
        ICollection<GaugeProfilePoint> profilePoints = irdaApiV3.FrameRawToGaugeProfilePoints((IEnumerable<IFrameRaw>) logbookRaw.Data.Frames);
        StringBuilder stringBuilder = new StringBuilder();
        double totSec = 0.0;
        foreach (GaugeProfilePoint gaugeProfilePoint in (IEnumerable<GaugeProfilePoint>) profilePoints)
        {
          totSec += gaugeProfilePoint.Time.TotalSeconds;
          stringBuilder.Append("INSERT INTO GaugeProfilePoint (ID_GaugeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES (" + gaugeDive.mnID.ToString() + "," + gaugeProfilePoint.mnSequence.ToString() + "," + (gaugeProfilePoint.mnDepth / 10f).ToString().Replace(",", ".") + "," + gaugeProfilePoint.mnTemperature.ToString().Replace(",", ".") + "," + gaugeProfilePoint.mnTimeTicks.ToString() + "," + totSec.ToString() + ")$$$");
          yield return (object) null;
        }
        try
        {
          gaugeDive.mnTotalElapsedSeconds = (int) totSec;
          gaugeDive.Save();
          result = true;
        }
        catch (Exception ex)
        {
          // tempo totale non salvato: il log risulta non scaricato
          Debug.Log((object) ex.Message);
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
          Debug.Log((object) ("Salvataggio log Gauge ID " + (object) id + " completato con successo."));
      }
    }
    yield return (object) result;
  }

  private GaugeDive GaugeHeaderRawToGaugeDive(GaugeHeaderRaw1 gaugeHeaderRaw)
  {
    GaugeDive gaugeDive = new GaugeDive(Globals.Db);
    try
    {
      gaugeDive.mnProgressiveNumber = (int) gaugeHeaderRaw.Id;
      gaugeDive.mnDiveType = 3;
      gaugeDive.msDiveStart = gaugeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
      gaugeDive.DiveLenght = gaugeHeaderRaw.DiveTime;
      gaugeDive.msID_Device = Globals.ConnectedDevice.mnID.ToString();
      gaugeDive.mnID_Subacqueo = 0;
      gaugeDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type);
      gaugeDive.mnID_Sito = 0;
    }
    catch (Exception ex)
    {
      Debug.LogError((object) ex.Message);
      // un'immersione riempita a metà non si salva: l'errore passa al download
      throw;
    }
    return gaugeDive;
  }

  protected ICollection<GaugeProfilePoint> FrameRawToGaugeProfilePoints(IEnumerable<IFrameRaw> frames)
  {
    List<GaugeProfilePoint> gaugeProfilePointList = new List<GaugeProfilePoint>();
    float temperature = 0.0f;
    int sequence = 0;
    TimeSpan timeTicks = new TimeSpan(0, 0, 5);
    foreach (IFrameRaw frame in frames)
    {
      switch (frame.FrameType)
      {
        case FrameRawType.ScubaDepthFrame:
          ScubaDepthFrame3 scubaDepthFrame3 = frame as ScubaDepthFrame3;
          gaugeProfilePointList.Add(new GaugeProfilePoint(Globals.Db, sequence, (int) scubaDepthFrame3.Depth, temperature, timeTicks));
          ++sequence;
          break;
        case FrameRawType.TemperatureFrame:
          temperature = (frame as TemperatureFrame).Temperature;
          break;
      }
    }
    return (ICollection<GaugeProfilePoint>) gaugeProfilePointList;
  }

  public override IEnumerator DownloadScubaDiveAsync(int id)
  {
    IrdaApiV3 irdaApiV3 = this;
    IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw> logbookRaw = new IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw>(ErrorCodeType.GenericError);
    bool result = false;
    
    #region Set try\catch;
    CoRoutine.Catch = (Func<Exception, object>) (e => (object) e);
    #endregion

    yield return (object) irdaApiV3.DownloadScubaLogbook((ushort) id);
    if (CoRoutine.ReturnVal is Exception)
    {
      if ((CoRoutine.ReturnVal as Exception).Message == "TimeoutException")
      {
        Debug.LogError((object) "Timeout DownloadScubaDiveAsync.");
        throw new Exception("TimeoutException");
      }
    }
    else
    {
      if (Globals.isDebug)
        Debug.Log((object) ("Download log Scuba ID " + (object) id + " completato con successo, Inizio salvataggio su DB"));
      logbookRaw = (IrdaResult<Evbetro.IrdaApi.Data.ScubaLogbookRaw>) CoRoutine.ReturnVal;
      if (!logbookRaw.Result)
      {
        if (Globals.isDebug)
          Debug.LogError((object) ("Errore durante il download log Scuba ID: " + (object) id));
      }
      else
      {
        ScubaDive scubaDive = irdaApiV3.ScubaHeaderRawToScubaDive(logbookRaw.Data.Header as ScubaHeaderRaw3);
        scubaDive.Save();
        ICollection<ScubaProfilePoint> profilePoints = irdaApiV3.FrameRawToScubaProfilePoints((IEnumerable<IFrameRaw>) logbookRaw.Data.Frames);
        StringBuilder stringBuilder = new StringBuilder();
        double totSec = 0.0;
        foreach (ScubaProfilePoint scubaProfilePoint in (IEnumerable<ScubaProfilePoint>) profilePoints)
        {
          totSec += scubaProfilePoint.Time.TotalSeconds;
          stringBuilder.Append("INSERT INTO ScubaProfilePoint (ID_ScubaDive, Sequence, Depth, Temperature, TimeTicks, GasInUse, ElapsedSeconds) VALUES (" + scubaDive.mnID.ToString() + "," + scubaProfilePoint.mnSequence.ToString() + "," + (scubaProfilePoint.mnDepth / 10f).ToString().Replace(",", ".") + "," + scubaProfilePoint.mnTemperature.ToString().Replace(",", ".") + "," + scubaProfilePoint.mnTimeTicks.ToString() + "," + scubaProfilePoint.mnGasInUse.ToString() + "," + totSec.ToString() + ")$$$");
          yield return (object) null;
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
          Debug.Log((object) ("Salvataggio log Scuba ID " + (object) id + " completato con successo."));
      }
    }
    yield return (object) result;
  }

  protected ICollection<ScubaProfilePoint> FrameRawToScubaProfilePoints(IEnumerable<IFrameRaw> frames)
  {
    List<ScubaProfilePoint> scubaProfilePointList = new List<ScubaProfilePoint>();
    float temperature = 0.0f;
    int sequence = 0;
    TimeSpan timeTicks = new TimeSpan(0, 0, 5);
    foreach (IFrameRaw frame in frames)
    {
      switch (frame.FrameType)
      {
        case FrameRawType.ScubaDepthFrame:
          ScubaDepthFrame3 scubaDepthFrame3 = frame as ScubaDepthFrame3;
          scubaProfilePointList.Add(new ScubaProfilePoint(Globals.Db, sequence, (int) scubaDepthFrame3.Depth, temperature, timeTicks, scubaDepthFrame3.Gas));
          ++sequence;
          break;
        case FrameRawType.TemperatureFrame:
          temperature = (frame as TemperatureFrame).Temperature;
          break;
      }
    }
    return (ICollection<ScubaProfilePoint>) scubaProfilePointList;
  }

  private ScubaDive ScubaHeaderRawToScubaDive(ScubaHeaderRaw3 scubaHeaderRaw)
  {
    return new ScubaDive(Globals.Db)
    {
      mnProgressiveNumber = (int) scubaHeaderRaw.Id,
      mnDiveType = scubaHeaderRaw.Mode == (byte) 0 ? 0 : 1,
      msDiveStart = scubaHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss"),
      DiveLenght = scubaHeaderRaw.DiveTime,
      mnLvlAltitudine = (int) scubaHeaderRaw.Altitude,
      mnLvlSafetyFactor = (int) scubaHeaderRaw.SafetyFactor,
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
        (double) scubaHeaderRaw.Tissue1,
        (double) scubaHeaderRaw.Tissue2,
        (double) scubaHeaderRaw.Tissue3,
        (double) scubaHeaderRaw.Tissue4,
        (double) scubaHeaderRaw.Tissue5,
        (double) scubaHeaderRaw.Tissue6,
        (double) scubaHeaderRaw.Tissue7,
        (double) scubaHeaderRaw.Tissue8,
        (double) scubaHeaderRaw.Tissue9
      }.ToArray(),
      MixPercOssigeno = new int[3]
      {
        scubaHeaderRaw.Gas1O2Perc,
        scubaHeaderRaw.Gas2O2Perc,
        scubaHeaderRaw.Gas3O2Perc
      },
      MixPPO2Max = new float[3]
      {
        (float) scubaHeaderRaw.Gas1PPO2Max / 10f,
        (float) scubaHeaderRaw.Gas2PPO2Max / 10f,
        (float) scubaHeaderRaw.Gas3PPO2Max / 10f
      },
      mnStopMode = scubaHeaderRaw.StopMode ? 1 : 0,
      mnDecoStopViolation = scubaHeaderRaw.DecoStopViolation ? 1 : 0,
      mnDecoStopTempViolation = scubaHeaderRaw.DecoStopTempViolation ? 1 : 0,
      mnStartSpeedFactorAlarmStatus = scubaHeaderRaw.StartSpeedFactorAlarmStatus ? 1 : 0
    };
  }
}
