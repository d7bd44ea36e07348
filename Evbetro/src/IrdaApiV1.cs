/*
 * Downloads one dive log from the connected device over the serial link and stores it in the local
 * database, with parallel paths for free, gauge and scuba logs. Each Download*DiveAsync coroutine
 * runs the matching Download*Logbook coroutine, which sends RD_LOGBOOK with the log id, waits for
 * ACK, receives the payload over XModem and splits it into a fixed-size header and a run of
 * two-byte frames decoded by framesExtrator. The caller then maps the header to a dive record,
 * saves it, turns the frames into profile points and writes them as one batch of INSERT
 * statements. Results and exceptions travel between the nested coroutines through
 * CoRoutine.ReturnVal, which every method reads right after each yield.
 */
using System;
using System.Text;
using UnityEngine;
using Evbetro;
using System.Collections.Generic;
using System.Collections;
using Evbetro.IrdaApi.Extension;
using System.Collections.Concurrent;
using Evbetro.IrdaApi.Data;
using System.Linq;
using Evbetro.IrdaApi;
using Evbetro.IrdaApi.Interface;
using Evbetro.IrdaApi.MinProt;
using Evbetro.Data;
using Evbetro.Log;

/// <summary>
/// The three logbook downloads share the same guard, handshake and parse sequence and differ only
/// in the header type and its byte size; the three dive downloads likewise differ only in their
/// mapping and point types.
/// </summary>
public class IrdaApiV1 : IrdaApiBase {

	/// <summary>
	/// Yields exactly one IrdaResult: an error code when a guard fails, a NACK arrives or the
	/// payload is empty, otherwise the parsed header and frames. A timeout on either step is
	/// rethrown as Exception("TimeoutException"), and an XModem receive error as
	/// Exception("ReceiveErrorException").
	/// </summary>
	public override IEnumerator DownloadFreeLogbook(ushort id) {
		// Default result, kept if no branch below replaces it before the final yield.
		var result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);

		// Must be set before the first nested yield so that an exception from sendMinProtCommand
		// or receiveXModemData ends up in ReturnVal, where the is Exception checks below look for
		// it.
		CoRoutine.Catch = (e) => { return e; }; // define what is the return object for an exception.

        // Guards run in order device, port, busy; each yields its own error code and stops without
        // sending anything.
        if (!Globals.DeviceFound)
        {
            if (Globals.isDebug)
            {
                Debug.LogError("Errore: Device lost.");
            }
            yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
            yield break;
        }

        if (this.unitySerialPort.SerialPort == null) {
			if (Globals.isDebug) {
    			Debug.LogError("Errore: SerialPort = Null");
			}
			yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
			yield break;
		}

		// While commandRun is true the method yields CommunicationBusy and never touches the port.
		if (commandRun) {
			if (Globals.isDebug) {
    			Debug.LogError("Errore: precedente comando ancora in esecuzione");
			}
			yield return new IrdaResult<FreeLogbookRaw>(ErrorCodeType.CommunicationBusy);
			yield break;
		}

		// The ushort id becomes two bytes from BitConverter; for example id 258 gives [0x02, 0x01]
		// on a little-endian platform.
		var idToSend = new List<byte>(BitConverter.GetBytes(id));

		// invio comando e ricezione ACK/NACK
		yield return sendMinProtCommand(RD_LOGBOOK, idToSend, TIMEOUT_MIN_PROT); // parametri in modo little endian
		// Only the message text is compared, so an exception must carry exactly "TimeoutException"
		// to be rethrown here.
		if (CoRoutine.ReturnVal is Exception) {
			if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException") {
				Debug.LogError("Timeout DownloadScubaLogbook.");
				throw new Exception ("TimeoutException");
			}
		} else {
			// Any reply other than ACK is handled as a NACK and gives GenericError.
			if (minProtCommandReceive == MinProtocol.ACK) {
				if (Globals.isDebug) {
					Debug.Log("ACK ricevuto");
				}
				// dal profondimetro è arrivato l'ACK, mi metto in attesa dei dati

				yield return receiveXModemData(TIMEOUT_XMODEM);
				if (CoRoutine.ReturnVal is Exception) {
					var exception = ((Exception)CoRoutine.ReturnVal);
					if(exception.Message == "TimeoutException") {
						Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
						throw new Exception ("TimeoutException");
					}
					if(exception.Message == "ReceiveErrorException") {
						Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
						throw new Exception ("ReceiveErrorException");
					}
				} else {
					if (Globals.isDebug) {
						Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
					}
					if (xModemDataReceive.Count > 0){
						// The first FREE_HEADER_RAW_DIMENSION bytes form the header and the rest
						// go to framesExtrator; if the payload is no longer than the header, Skip
						// leaves an empty list and there are zero frames.
						var header = new FreeHeaderRaw1(xModemDataReceive.Take(FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION).ToList());
						var frames = framesExtrator(xModemDataReceive.Skip(FreeHeaderRaw1.FREE_HEADER_RAW_DIMENSION).ToList());
						result = new IrdaResult<FreeLogbookRaw>(new FreeLogbookRaw(header, frames));
					} else {
						// An ACK followed by an empty XModem payload still counts as a failed
						// download.
						result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
					}
				}
			} else {
				if (Globals.isDebug) {
					Debug.Log("NACK ricevuto ");
				}
				result = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
			}
			// Placed inside the else branch, so the result is yielded only when the command step
			// raised no exception.
			yield return result;
		}
	}

	/// <summary>
	/// Same sequence as DownloadFreeLogbook, but the payload header is parsed with GaugeHeaderRaw1
	/// and its GAUGE_HEADER_RAW_DIMENSION.
	/// </summary>
	public override IEnumerator DownloadGaugeLogbook(ushort id)
	{
		var result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);

        CoRoutine.Catch = (e) => { return e; }; // define what is the return object for an exception.

        if (!Globals.DeviceFound)
        {
            if (Globals.isDebug)
            {
                Debug.LogError("Errore: Device lost.");
            }
            yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
            yield break;
        }

        if (this.unitySerialPort.SerialPort == null) {
			if (Globals.isDebug) {
	            Debug.LogError("Errore: SerialPort = Null");
	        }
			yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.SerialPortNotSet);
			yield break;
		}

		if (commandRun) {
			if(Globals.isDebug) {
    			Debug.LogError("Errore: precedente comando ancora in esecuzione");
			}
			yield return new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.CommunicationBusy);
			yield break;
		}

		var idToSend = new List<byte>(BitConverter.GetBytes(id));

		// invio comando e ricezione ACK/NACK
		yield return sendMinProtCommand(RD_LOGBOOK, idToSend, TIMEOUT_MIN_PROT); // parametri in modo little endian
		if (CoRoutine.ReturnVal is Exception) {
			if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException") {
				// Unlike the free and scuba versions, this timeout log is printed only in debug
				// mode; the rethrow happens either way.
				if (Globals.isDebug) {
					Debug.LogError("Timeout downloadGaugeLogbook.");
				}
				throw new Exception ("TimeoutException");
			}
		} else {
			if (minProtCommandReceive == MinProtocol.ACK) {
				if (Globals.isDebug) {
					Debug.Log("ACK ricevuto");
				}
				// dal profondimetro è arrivato l'ACK, mi metto in attesa dei dati
				yield return receiveXModemData(TIMEOUT_XMODEM);
				if (CoRoutine.ReturnVal is Exception) {
					var exception = ((Exception)CoRoutine.ReturnVal);
					if(exception.Message == "TimeoutException") {
						Debug.LogError("Timeout downloadGaugeLogbook, receiveXModemData.");
						throw new Exception ("TimeoutException");
					}
					if(exception.Message == "ReceiveErrorException") {
						Debug.LogError("Errore di ricezione downloadGaugeLogbook, receiveXModemData.");
						throw new Exception ("ReceiveErrorException");
					}
				} else {
					if (Globals.isDebug) {
						Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
					}
					if (xModemDataReceive.Count > 0){
						// Header size here is GAUGE_HEADER_RAW_DIMENSION; a payload shorter than
						// that yields no frames.
						var header = new GaugeHeaderRaw1(xModemDataReceive.Take(GaugeHeaderRaw1.GAUGE_HEADER_RAW_DIMENSION).ToList());
						var frames = framesExtrator(xModemDataReceive.Skip(GaugeHeaderRaw1.GAUGE_HEADER_RAW_DIMENSION).ToList());
						result = new IrdaResult<GaugeLogbookRaw>(new GaugeLogbookRaw(header, frames));
					} else {
						result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
					}
				}
			} else {
				if (Globals.isDebug) {
					Debug.Log("NACK ricevuto ");
				}
				result = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
			}

			yield return result;
		}
	}

	/// <summary>
	/// Same sequence as DownloadFreeLogbook, but the header is parsed with ScubaHeaderRaw1 and its
	/// SCUBA_HEADER_RAW_DIMENSION.
	/// </summary>
	public override IEnumerator DownloadScubaLogbook(ushort id) {
		var result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);

		CoRoutine.Catch = (e) => { return e; }; // define what is the return object for an exception.

        if (!Globals.DeviceFound)
        {
            if (Globals.isDebug)
            {
                Debug.LogError("Errore: Device lost.");
            }
            yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
            yield break;
        }

        if (this.unitySerialPort.SerialPort == null) {
			if (Globals.isDebug) {
	            Debug.LogError("Errore: SerialPort = Null");
	        }
			yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.SerialPortNotSet);
			yield break;
		}

		if (commandRun) {
			if (Globals.isDebug) {
    			Debug.LogError("Errore: precedente comando ancora in esecuzione");
			}
			yield return new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.CommunicationBusy);
			yield break;
		}


		var idToSend = new List<byte>(BitConverter.GetBytes(id));

		// Sends RD_LOGBOOK with the two id bytes and waits up to TIMEOUT_MIN_PROT for ACK or NACK.
		yield return sendMinProtCommand(RD_LOGBOOK, idToSend, TIMEOUT_MIN_PROT); // parametri in modo little endian

		if (CoRoutine.ReturnVal is Exception) {
			if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException") {
				Debug.LogError("Timeout DownloadScubaLogbook.");
				throw new Exception ("TimeoutException");
			}
		} else {
			if (minProtCommandReceive == MinProtocol.ACK) {
				if (Globals.isDebug) {
					Debug.Log("ACK ricevuto");
				}
				yield return receiveXModemData(TIMEOUT_XMODEM);
				if (CoRoutine.ReturnVal is Exception) {
					var exception = ((Exception)CoRoutine.ReturnVal);
					if(exception.Message == "TimeoutException") {
						Debug.LogError("Timeout DownloadScubaLogbook, receiveXModemData.");
						throw new Exception ("TimeoutException");
					}
					if(exception.Message == "ReceiveErrorException") {
						Debug.LogError("Errore di ricezione DownloadScubaLogbook, receiveXModemData.");
						throw new Exception ("ReceiveErrorException");
					}
				} else {
					if (Globals.isDebug) {
						Debug.Log("xModemDataReceive.Count " + xModemDataReceive.Count);
					}
					if (xModemDataReceive.Count > 0){
						// SCUBA_HEADER_RAW_DIMENSION bytes make the header; everything after is
						// the frame stream.
						var header = new ScubaHeaderRaw1(xModemDataReceive.Take(ScubaHeaderRaw1.SCUBA_HEADER_RAW_DIMENSION).ToList());
						var frames = framesExtrator(xModemDataReceive.Skip(ScubaHeaderRaw1.SCUBA_HEADER_RAW_DIMENSION).ToList());
						result = new IrdaResult<ScubaLogbookRaw>(new ScubaLogbookRaw(header, frames));
					} else {
						result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
					}
				}
			} else {
				if (Globals.isDebug) {
					Debug.Log("NACK ricevuto ");
				}
				result = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
			}
			yield return result;
		}
	}

	/// <summary>
	/// Decodes the frame stream two bytes at a time into typed frames, keeping their order, and
	/// throws FrameFormatException on an odd byte count or an unrecognised type.
	/// </summary>
	public IEnumerable<IFrameRaw> framesExtrator(IEnumerable<Byte> buffer) {
		List<IFrameRaw> result = new List<IFrameRaw>();

		// Every frame is exactly two bytes, so a leftover byte means the stream is malformed; for
		// example 7 bytes throws, while 6 bytes gives 3 frames.
		if ((buffer.Count() % 2) == 1) {
			throw new FrameFormatException();
		}

		int numFrames = buffer.Count() / 2;

		for (int i = 0; i < numFrames; i++) {
			// Reads the first two bytes of the current buffer; the buffer is advanced at the end
			// of each pass, so this always sees the next unread frame.
			ushort rawFrame = buffer.LEndTo<ushort>();

			// The low two bits of each 16-bit word select the frame type, and the whole word is
			// handed to the frame constructor; for example 0x1235 & 0b11 is 1.
			switch ((FrameRawType)(rawFrame & 0b11)) {
				case FrameRawType.ScubaDepthFrame:
					result.Add(new ScubaDepthFrame(rawFrame));
					break;
				case FrameRawType.FreeDepthFrame:
					result.Add(new FreeDepthFrame(rawFrame));
					break;
				case FrameRawType.FreeSurfaceFrame:
					result.Add(new FreeSurfaceFrame(rawFrame));
					break;
				case FrameRawType.TemperatureFrame:
					result.Add(new TemperatureFrame(rawFrame));
					break;
				default:
					throw new FrameFormatException();
			}
			// Drops the consumed two bytes and copies the remainder into a new list, which becomes
			// the buffer for the next read.
			buffer = buffer.Skip(2).ToList();
		}

		return result;
	}




	/// <summary>
	/// Yields true only when the dive record, including its total elapsed seconds, was saved;
	/// yields false when the download or that final save failed. A download timeout is rethrown
	/// rather than yielded.
	/// </summary>
	public override IEnumerator DownloadFreeDiveAsync(int id)
	{
		var freeLogbook = new IrdaResult<FreeLogbookRaw>(ErrorCodeType.GenericError);
		var result = false;
		CoRoutine.Catch = (e)=>{ return e; }; // define what is the return object for an exception.

		if (Globals.isDebug) {
	        Debug.Log("Inizio download log Free ID: " + id.ToString());
		}
        // The nested coroutine leaves its IrdaResult, or the caught exception, in
        // CoRoutine.ReturnVal.
        yield return this.DownloadFreeLogbook((ushort)id);

		if (CoRoutine.ReturnVal is Exception) {
			if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException") {
				if (Globals.isDebug) {
					Debug.Log ("Timeout DownloadFreeDiveAsync.");
				}
				throw new Exception ("TimeoutException");
			}
		} else {
			if (Globals.isDebug) {
				Debug.Log ("Download log Free ID " + id.ToString () + " completato con successo, Inizio salvataggio su DB");
			}
			// Reached only when ReturnVal is not an exception, so it holds the IrdaResult that
			// DownloadFreeLogbook yielded last.
			freeLogbook = (IrdaResult<FreeLogbookRaw>)CoRoutine.ReturnVal;
			if (!freeLogbook.Result) {
				if (Globals.isDebug) {
    				Debug.Log ("Errore durante il download log Free ID: " + id.ToString ());
				}
			} else {
				// The dive is saved before the rows are built, because every INSERT below writes
				// freeDive.mnID as its foreign key.
				FreeDive freeDive = this.FreeHeaderRawToFreeDive(freeLogbook.Data.Header as FreeHeaderRaw1);
				freeDive.Save();
				ICollection<FreeProfilePoint> freeProfilePoints = this.FrameRawToFreeProfilePoints(freeLogbook.Data.Frames);


				StringBuilder sqlInsert = new StringBuilder();
				// totSec is the running elapsed time after each point; prevTotSec holds the value
				// before the current point was added.
				double totSec = 0;
				double prevTotSec = 0;
				foreach (FreeProfilePoint f in freeProfilePoints)
				{
					totSec += f.Time.TotalSeconds;
					// A surface point (depth 0 with a nonzero duration) gets an extra row at the
					// elapsed time where the surface interval began. For example, after three
					// depth points of 2 s each totSec is 6; a 30 s surface point then writes a row
					// at 6 s with TimeTicks 0 and another at 36 s.
					if (f.Time.TotalSeconds > 0 && f.mnDepth == 0)
					{
						sqlInsert.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES ("
								+ freeDive.mnID.ToString()
								+ "," + f.mnSequence.ToString()
								+ "," + (f.mnDepth / 10).ToString().Replace(",", ".")
								+ "," + f.mnTemperature.ToString().Replace(",", ".")
								+ "," + "0"
								+ "," + prevTotSec.ToString()
								+ ")$$$");
					}
	                // Each statement is closed with the $$$ marker, and the whole batch is later
	                // passed as one string to a single ExecuteNonQuery call.
	                sqlInsert.Append("INSERT INTO FreeProfilePoint (ID_FreeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES ("
										+ freeDive.mnID.ToString()
										+ "," + f.mnSequence.ToString()
										+ "," + (f.mnDepth / 10).ToString().Replace(",", ".")
										+ "," + f.mnTemperature.ToString().Replace(",", ".")
										+ "," + f.mnTimeTicks.ToString()
										+ "," + totSec.ToString()
										+ ")$$$");
	                // Gives control back to the coroutine runner once per point, so a long profile
	                // is spread over many steps instead of one.
	                yield return null;
					// Updated after the yield so the next surface point starts its extra row at
					// the end of this point.
					prevTotSec = totSec;
				}

				// The dive is saved a second time with the summed duration; if that save throws,
				// result stays false even though the profile rows below are still written.
				try
	            {
	                freeDive.mnTotalElapsedSeconds = (int)totSec;
					freeDive.Save();
	                result = true;
	            }
	            catch (Exception e) 
	            { } // tempo totale non salvato: il log risulta non scaricato


				// The connection is opened only for the batch insert and is closed in finally even
				// if the batch throws.
				Globals.Db.Open();
	            try
	            {
	                Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
	            }
	            finally
	            {
	                Globals.Db.Close();
	            }

				if (Globals.isDebug && result) {
		            Debug.Log("Salvataggio log Free ID " + id.ToString() + " completato con successo.");
				}
			}
		}
		// Yields false when the download was not successful, because result is only set inside the
		// successful save path.
		yield return result;
	}

	/// <summary>
	/// Builds an unsaved FreeDive from the header; diver, site and air temperature are set to 0,
	/// and the diver name is looked up by the connected device's serial number and model.
	/// </summary>
	private FreeDive FreeHeaderRawToFreeDive(FreeHeaderRaw1 freeHeaderRaw)
	{
		return new FreeDive(Globals.Db)
		{
            mnProgressiveNumber = freeHeaderRaw.Id,
			mnDiveType = (int)(eDiveType.Free),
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
	/// Converts frames into free-dive profile points numbered from 0 in stream order; temperature
	/// frames produce no point and only update the temperature given to the points that follow
	/// them.
	/// </summary>
	protected ICollection<FreeProfilePoint> FrameRawToFreeProfilePoints(IEnumerable<IFrameRaw> frames) {
		List<FreeProfilePoint> output = new List<FreeProfilePoint>();
		// Points before the first temperature frame get temperature 0.
		float lastKnowTemperature = 0;
		int counter = 0;
		// Each depth frame stands for a fixed 2-second step; free dives use this shorter step,
		// while gauge and scuba use 5 seconds.
		TimeSpan offsetTime = new TimeSpan(0, 0, 2);
		foreach (var frame in frames) {
			switch (frame.FrameType) {
				case FrameRawType.FreeDepthFrame:
					var freeDepthFrame = frame as FreeDepthFrame;
					output.Add(new FreeProfilePoint(Globals.Db, counter, (int)freeDepthFrame.Depth, lastKnowTemperature, offsetTime));
					counter++;
					break;
				case FrameRawType.FreeSurfaceFrame:
					var surfaceFrame = frame as FreeSurfaceFrame;
					// A surface frame becomes a point at depth 0 whose duration is the surface
					// time carried by the frame; DownloadFreeDiveAsync detects these rows by that
					// combination.
					output.Add(new FreeProfilePoint(Globals.Db, counter, 0, lastKnowTemperature, surfaceFrame.SurfaceTime));
					counter++;
					break;
				case FrameRawType.TemperatureFrame:
					// Frame types not listed, such as scuba depth frames, fall through the switch
					// and are ignored.
					lastKnowTemperature = (((TemperatureFrame)frame).Temperature);
					break;
			}

		}

		return output;
	}


	/// <summary>
	/// Same flow as DownloadFreeDiveAsync for gauge logs, but with no extra surface rows, because
	/// gauge profiles contain only depth points.
	/// </summary>
	public override IEnumerator DownloadGaugeDiveAsync(int id) {
		var gaugeLogbookRaw = new IrdaResult<GaugeLogbookRaw>(ErrorCodeType.GenericError);
		var result = false;

		CoRoutine.Catch = (e) => { return e; }; // define what is the return object for an exception.

        if (Globals.isDebug) {
            Debug.Log("Inizio download log Gauge ID: " + id.ToString());
		}
		yield return DownloadGaugeLogbook((ushort)id);

        if (CoRoutine.ReturnVal is Exception)
        {
			if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException") {
				if (Globals.isDebug) {
					Debug.LogError("Timeout DownloadGaugeDiveAsync.");
				}
				throw new Exception ("TimeoutException");
			}
		} else {
            if (Globals.isDebug)
            {
				Debug.Log("Download log Gauge ID " + id.ToString() + " completato con successo, Inizio salvataggio su DB");
			}
            // Reached only without an exception, so ReturnVal holds the IrdaResult yielded by
            // DownloadGaugeLogbook.
            gaugeLogbookRaw = (IrdaResult<GaugeLogbookRaw>)CoRoutine.ReturnVal;
            if (!gaugeLogbookRaw.Result)
            {
				if (Globals.isDebug) {
    				Debug.LogError("Errore durante il download log Gauge ID: " + id.ToString());
				}
            }
            else
            {
	            GaugeDive gaugeDive = this.GaugeHeaderRawToGaugeDive(gaugeLogbookRaw.Data.Header as GaugeHeaderRaw1);
	            // Saved first because the INSERT rows use gaugeDive.mnID.
	            gaugeDive.Save();
	            ICollection<GaugeProfilePoint> gaugeProfilePoints = this.FrameRawToGaugeProfilePoints(gaugeLogbookRaw.Data.Frames);

	            StringBuilder sqlInsert = new StringBuilder();
	            double totSec = 0;
	            foreach (GaugeProfilePoint f in gaugeProfilePoints)
	            {
	                // ElapsedSeconds is cumulative; with the fixed 5-second step, the first points
	                // read 5, 10, 15 and so on.
	                totSec += f.Time.TotalSeconds;
	                sqlInsert.Append("INSERT INTO GaugeProfilePoint (ID_GaugeDive, Sequence, Depth, Temperature, TimeTicks, ElapsedSeconds) VALUES ("
	                                    + gaugeDive.mnID.ToString()
	                                    + "," + f.mnSequence.ToString()
	                                    + "," + (f.mnDepth / 10).ToString().Replace(",", ".")
	                                    + "," + f.mnTemperature.ToString().Replace(",", ".")
	                                    + "," + f.mnTimeTicks.ToString()
	                                    + "," + totSec.ToString()
	                                    + ")$$$");
	                yield return null;
	            }

	            // A failure here leaves result false, but the profile batch below is still
	            // executed.
	            try
	            {
	                gaugeDive.mnTotalElapsedSeconds = (int)totSec;
	                gaugeDive.Save();
	                result = true;
	            }
	            catch (Exception e)
	            { } // tempo totale non salvato: il log risulta non scaricato

	            Globals.Db.Open();
	            try
	            {
	                Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
	            }
	            finally
	            {
	                Globals.Db.Close();
	            }

				if (Globals.isDebug && result) {
		            Debug.Log("Salvataggio log Gauge ID " + id.ToString() + " completato con successo.");
				}
            }
        }
        // Yields true only when the second save with the total duration succeeded.
        yield return result;
	}

    /// <summary>
    /// Builds an unsaved GaugeDive; diver and site ids are 0 and the diver name comes from the
    /// device lookup.
    /// </summary>
    private GaugeDive GaugeHeaderRawToGaugeDive(GaugeHeaderRaw1 gaugeHeaderRaw)
    {
        return new GaugeDive(Globals.Db)
        {
            mnProgressiveNumber = gaugeHeaderRaw.Id,
            mnDiveType = (int)eDiveType.Gauge,
            msDiveStart = gaugeHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss"),
            DiveLenght = gaugeHeaderRaw.DiveTime,
            msID_Device = Globals.ConnectedDevice.mnID.ToString(),
            mnID_Subacqueo = 0,
            msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type),
            mnID_Sito = 0
        };
    }

    /// <summary>
    /// Only scuba depth frames become gauge points, each with a fixed 5-second step; temperature
    /// frames update the temperature used for later points, and other frame types are skipped.
    /// </summary>
    protected ICollection<GaugeProfilePoint> FrameRawToGaugeProfilePoints(IEnumerable<IFrameRaw> frames)
    {
        List<GaugeProfilePoint> output = new List<GaugeProfilePoint>();
        // Stays 0 until the first temperature frame is read.
        float lastKnowTemperature = 0;
        int counter = 0;
        TimeSpan offsetTime = new TimeSpan(0, 0, 5);
        foreach (var frame in frames)
        {
            switch (frame.FrameType)
            {
                case FrameRawType.ScubaDepthFrame:
                    var scubaDepthFrame = frame as ScubaDepthFrame;
                    output.Add(new GaugeProfilePoint(Globals.Db, counter, (int)scubaDepthFrame.Depth, lastKnowTemperature, offsetTime));
                    counter++;
                    break;
                case FrameRawType.TemperatureFrame:
                    lastKnowTemperature = (((TemperatureFrame)frame).Temperature);
                    break;
            }

        }

        return output;
    }

    /// <summary>
    /// Same flow as DownloadGaugeDiveAsync, but each row also stores the gas in use taken from the
    /// depth frame.
    /// </summary>
    public override IEnumerator DownloadScubaDiveAsync(int id) {
		var scubaLogbook = new IrdaResult<ScubaLogbookRaw>(ErrorCodeType.GenericError);
		var result = false;
		CoRoutine.Catch = (e) => { return e; }; // define what is the return object for an exception.
        
		if (Globals.isDebug) {
    		Debug.Log("Inizio download log Scuba ID: " + id.ToString());
		}
		yield return DownloadScubaLogbook((ushort)id);

		if (CoRoutine.ReturnVal is Exception) {
			if (((Exception)CoRoutine.ReturnVal).Message == "TimeoutException") {
				Debug.LogError("Timeout DownloadScubaDiveAsync.");
				throw new Exception ("TimeoutException");
			}
		} else {
			if (Globals.isDebug) {
    			Debug.Log("Download log Scuba ID " + id.ToString() + " completato con successo, Inizio salvataggio su DB");
			}
			// The cast assumes ReturnVal holds the IrdaResult from DownloadScubaLogbook, which is
			// the case whenever it is not an exception.
			scubaLogbook = (IrdaResult<ScubaLogbookRaw>)CoRoutine.ReturnVal;
			if (!scubaLogbook.Result) {
				if (Globals.isDebug) {
    				Debug.LogError ("Errore durante il download log Scuba ID: " + id.ToString ());
				}
			} else {
				ScubaDive scubaDive = this.ScubaHeaderRawToScubaDive(scubaLogbook.Data.Header as ScubaHeaderRaw1);
				// Saved before the batch is built so scubaDive.mnID can be written into each row.
				scubaDive.Save();
				ICollection<ScubaProfilePoint> scubaProfilePoints = this.FrameRawToScubaProfilePoints(scubaLogbook.Data.Frames);

				StringBuilder sqlInsert = new StringBuilder();
				double totSec = 0;
				foreach (ScubaProfilePoint f in scubaProfilePoints)
				{
					totSec += f.Time.TotalSeconds;
					// GasInUse sits between TimeTicks and ElapsedSeconds, matching the column list
					// in the statement.
					sqlInsert.Append("INSERT INTO ScubaProfilePoint (ID_ScubaDive, Sequence, Depth, Temperature, TimeTicks, GasInUse, ElapsedSeconds) VALUES ("
										+ scubaDive.mnID.ToString()
										+ "," + f.mnSequence.ToString()
										+ "," + (f.mnDepth / 10).ToString().Replace (",", ".")
										+ "," + f.mnTemperature.ToString().Replace (",", ".")
										+ "," + f.mnTimeTicks.ToString()
										+ "," + f.mnGasInUse.ToString()
										+ "," + totSec.ToString ()
										+ ")$$$");
					yield return null;
				}

				// If this save throws, result stays false, yet the rows are still inserted below.
				try {
					scubaDive.mnTotalElapsedSeconds = (int) totSec;
					scubaDive.Save();
					result = true;
				} catch (Exception e) {
					// tempo totale non salvato: il log risulta non scaricato
				}

				Globals.Db.Open();
				try {
					Globals.Db.ExecuteNonQuery(sqlInsert.ToString());
				} finally {
					Globals.Db.Close();
				}

				if (Globals.isDebug && result) {
					Debug.Log("Salvataggio log Scuba ID " + id.ToString() + " completato con successo.");
				}
			}
		}
		yield return result;
	}

	/// <summary>
	/// Turns scuba depth frames into points with a fixed 5-second step and the frame's gas,
	/// numbered from 0; temperature frames only update the temperature for later points.
	/// </summary>
	protected ICollection<ScubaProfilePoint> FrameRawToScubaProfilePoints(IEnumerable<IFrameRaw> frames)
    {
        List<ScubaProfilePoint> output = new List<ScubaProfilePoint>();
        float lastKnowTemperature = 0;
        int counter = 0;
        TimeSpan offsetTime = new TimeSpan(0, 0, 5);
        foreach (var frame in frames)
        {
            switch (frame.FrameType)
            {
                case FrameRawType.ScubaDepthFrame:
                    var scubaDepthFrame = frame as ScubaDepthFrame;
                    // Depth is cast to int here; DownloadScubaDiveAsync later divides it by 10
                    // when writing the row.
                    output.Add(new ScubaProfilePoint(Globals.Db, counter, (int) scubaDepthFrame.Depth, lastKnowTemperature, offsetTime, scubaDepthFrame.Gas));
                    counter++;
                    break;
                case FrameRawType.TemperatureFrame:
                    lastKnowTemperature = (((TemperatureFrame)frame).Temperature);
                    break;
            }

        }

        return output;
    }

    /// <summary>
    /// Maps the scuba header onto an unsaved ScubaDive, copying decompression settings, tissue
    /// loads and gas mixes.
    /// </summary>
    private ScubaDive ScubaHeaderRawToScubaDive(ScubaHeaderRaw1 scubaHeaderRaw)
    {
        ScubaDive scubaDive = new ScubaDive(Globals.Db);
	    scubaDive.mnProgressiveNumber = scubaHeaderRaw.Id;
	    // Dive type is 0 when the header mode equals eScubaMode.Scuba and 1 for any other mode.
	    scubaDive.mnDiveType = ((scubaHeaderRaw.Mode == (int)eScubaMode.Scuba) ? 0 : 1);
	    scubaDive.msDiveStart = scubaHeaderRaw.DateStart.ToString("dd/MM/yyyy HH:mm:ss");
	    scubaDive.DiveLenght = scubaHeaderRaw.DiveTime;
	    scubaDive.mnLvlAltitudine = scubaHeaderRaw.Altitude;
	    scubaDive.mnLvlSafetyFactor = scubaHeaderRaw.SafetyFactor;
	    scubaDive.mnDeepStopEnabled = scubaHeaderRaw.DeepStopEnable ? 1 : 0;
	    scubaDive.msID_Device = Globals.ConnectedDevice.mnID.ToString();
	    scubaDive.mnID_Subacqueo = 0;    //I don't Know
	    scubaDive.msNomeSub = Device.GetSubByDeviceSN(Globals.Db, Globals.ConnectedDevice.msserial_number, Globals.ConnectedDevice.mnmodel_type);
	    scubaDive.mnID_Sito = 0;        //I don't Know
	    scubaDive.mnCNSStart = scubaHeaderRaw.CnsStart;
	    scubaDive.mnRgbm_Enne = scubaHeaderRaw.RgbnEnne;
	    scubaDive.mnPMaxPrecedente = scubaHeaderRaw.RgbnPMaxLastDive;   // pressione max in rgbm registrata durante l'ultima immersione precedente questa

	    // A zero surface time is stored as 24 hours, so the record never carries a zero interval.
	    scubaDive.SurfaceTime = (scubaHeaderRaw.SurfaceTime.Ticks == 0L) ? new System.TimeSpan(24, 0, 0) : scubaHeaderRaw.SurfaceTime;

		// ricorda di convertire in bar la pressione tessutale !!! conversione da Rgbm in atm a bar
		// è pasteggiabile convertire Atm in bar con la regola parti per 100, quindi 2.7072355 vale 2.70 bar tondo.
        double divisor = Math.Pow(2, 14);
        List<double> tissues = new List<double>();
        tissues.Add(scubaHeaderRaw.Tissue1 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue2 / divisor); ;
        tissues.Add(scubaHeaderRaw.Tissue3 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue4 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue5 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue6 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue7 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue8 / divisor);
        tissues.Add(scubaHeaderRaw.Tissue9 / divisor);
		// Stores nine values in header order, from Tissue1 to Tissue9.
		scubaDive.PTissueStart = tissues.ToArray();
	    
        // Only two gas mixes come from the header; the third slot is filled with 0.
        scubaDive.MixPercOssigeno = new int[3]
	    {
            scubaHeaderRaw.Gas1O2Perc,
            scubaHeaderRaw.Gas2O2Perc,
		    0
	    };

	    // PPO2 limits are stored in tenths; a raw 14 becomes 1.4, and the third slot is 0.
	    scubaDive.MixPPO2Max = new float[3]
        {
            (float)scubaHeaderRaw.Gas1PPO2Max / 10,
            (float)scubaHeaderRaw.Gas2PPO2Max / 10,
		    0
        };
	    // Each boolean header flag is stored as 1 for true and 0 for false.
	    scubaDive.mnStopMode = scubaHeaderRaw.StopMode ? 1 : 0;
	    scubaDive.mnDecoStopViolation = scubaHeaderRaw.DecoStopViolation ? 1 : 0;
	    scubaDive.mnDecoStopTempViolation = scubaHeaderRaw.DecoStopTempViolation ? 1 : 0;
	    scubaDive.mnStartSpeedFactorAlarmStatus = scubaHeaderRaw.StartSpeedFactorAlarmStatus ? 1 : 0;

	    return scubaDive;
    }
}
