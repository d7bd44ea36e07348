/*
 * Maps one row of the ScubaDive table to an object and back, on top of the Dalsavex BaseObject
 * record model. FromRecToObject copies named columns of the current row moRiga into private
 * backing fields, FromObjToRec writes them back through the public properties, and Clear resets
 * every field to its empty value. Gas mixes, oxygen limits and starting tissue pressures are kept
 * as semicolon-joined strings so each fits a single text column, and typed array properties parse
 * or rebuild those strings on each access. Static helpers load the connected device's dives into a
 * shared table and fetch the row with the highest ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalsavex.Data; 
using UnityEngine;

namespace Evbetro.Data
{
    public class ScubaDive : Dalsavex.Data.BaseObject
    {
        /// <summary>
        /// Comma-separated related-object paths, where each dotted path walks one link further,
        /// with a trailing comma after the last entry; IncludePlaceProperty holds the same first
        /// three paths.
        /// </summary>
        public const string IncludeAllProperty = "Place,Place.Location,Place.Location.Nation,Diver,Device,ProfilePoints,";

        public const string IncludePlaceProperty = "Place,Place.Location,Place.Location.Nation,";

        /// <summary>
        /// Each backing field carries the name of its mn/ms property with a p prefix, and
        /// FromRecToObject, FromObjToRec and Clear handle them column by column, so a new column
        /// needs an entry in all three.
        /// </summary>
        private int pnID;
        private int pnProgressiveNumber;
        private int pnDiveType;
        private string psDiveStart;
        private long pnDiveLenghtTicks;
        private int pnWeather;
        private float pnAirTemperature;
        private int pnCurrent;
        private int pnVisibility;
        private int pnCNSStart;
        private int pnRgbm_Enne;
        private int pnLvlAltitudine;
        private int pnLvlSafetyFactor;
        private int pnDeepStopEnabled;
        /// <summary>
        /// Serialized arrays are values joined by semicolons, and they are kept in step with the
        /// typed properties MixPercOssigeno, MixPPO2Max and PTissueStart further down.
        /// </summary>
        private string psMixPercOssigenoSerialize;
        private string psMixPPO2MaxSerialize;
        private string psPTissueStartSerialize;
        private long pnSurfaceTimeTicks;
        private int pnPMaxPrecedente;
        private string psNote;
        private int pnID_Subacqueo;
        private int pnID_Sito;
        private string psID_Device;
        private string psNomeSub;
        private int pnTotalElapsedSeconds;
        private int pnStopMode;
        private int pnDecoStopViolation;
        private int pnDecoStopTempViolation;
        private int pnStartSpeedFactorAlarmStatus;
        /// <summary>
        /// Neither FromRecToObject, FromObjToRec nor Clear touches this collection.
        /// </summary>
        public virtual ICollection<ScubaProfilePoint> ProfilePoints { get; set; }

        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }
        public int mnProgressiveNumber
        {
            get { return pnProgressiveNumber; }
            set { pnProgressiveNumber = value; }
        }
        public int mnDiveType
        {
            get { return pnDiveType; }
            set { pnDiveType = value; }
        }
        public string msDiveStart
        {
            get { return psDiveStart; }
            set { psDiveStart = value; }
        }
        public long mnDiveLenghtTicks
        {
            get { return pnDiveLenghtTicks; }
            set { pnDiveLenghtTicks = value; }
        }
        public int mnWeather
        {
            get { return pnWeather; }
            set { pnWeather = value; }
        }
        public float mnAirTemperature
        {
            get { return pnAirTemperature; }
            set { pnAirTemperature = value; }
        }
        public int mnCurrent
        {
            get { return pnCurrent; }
            set { pnCurrent = value; }
        }
        public int mnVisibility
        {
            get { return pnVisibility; }
            set { pnVisibility = value; }
        }
        public int mnCNSStart
        {
            get { return pnCNSStart; }
            set { pnCNSStart = value; }
        }
        public int mnRgbm_Enne
        {
            get { return pnRgbm_Enne; }
            set { pnRgbm_Enne = value; }
        }
        public int mnLvlAltitudine
        {
            get { return pnLvlAltitudine; }
            set { pnLvlAltitudine = value; }
        }
        public int mnLvlSafetyFactor
        {
            get { return pnLvlSafetyFactor; }
            set { pnLvlSafetyFactor = value; }
        }
        public int mnDeepStopEnabled
        {
            get { return pnDeepStopEnabled; }
            set { pnDeepStopEnabled = value; }
        }
        public string msMixPercOssigenoSerialize
        {
            get { return psMixPercOssigenoSerialize; }
            set { psMixPercOssigenoSerialize = value; }
        }
        public string msMixPPO2MaxSerialize
        {
            get { return psMixPPO2MaxSerialize; }
            set { psMixPPO2MaxSerialize = value; }
        }
        public string msPTissueStartSerialize
        {
            get { return psPTissueStartSerialize; }
            set { psPTissueStartSerialize = value; }
        }
        public long mnSurfaceTimeTicks
        {
            get { return pnSurfaceTimeTicks; }
            set { pnSurfaceTimeTicks = value; }
        }
        public int mnPMaxPrecedente
        {
            get { return pnPMaxPrecedente; }
            set { pnPMaxPrecedente = value; }
        }
        public string msNote
        {
            get { return psNote; }
            set { psNote = value; }
        }
        public int mnID_Subacqueo
        {
            get { return pnID_Subacqueo; }
            set { pnID_Subacqueo = value; }
        }
        public int mnID_Sito
        {
            get { return pnID_Sito; }
            set { pnID_Sito = value; }
        }
        public string msID_Device
        {
            get { return psID_Device; }
            set { psID_Device = value; }
        }
        /// <summary>
        /// Reads and writes the same tick field as mnDiveLenghtTicks, at 100 nanoseconds per tick,
        /// so either view can be used; TimeSpan.FromMinutes(45) stores 27,000,000,000.
        /// </summary>
        public TimeSpan DiveLenght
        {
            get { return TimeSpan.FromTicks(pnDiveLenghtTicks); }
            set { pnDiveLenghtTicks = value.Ticks; }
        }
        /// <summary>
        /// Same tick conversion as DiveLenght, over pnSurfaceTimeTicks.
        /// </summary>
        public TimeSpan SurfaceTime
        {
            get { return TimeSpan.FromTicks(pnSurfaceTimeTicks); }
            set { pnSurfaceTimeTicks = value.Ticks; }
        }
        public double[] PTissueStart
        {
            get
            {
                // Parses the stored string on every read and returns a new array, so changing its
                // elements does not change the dive; reassign the property to store new values.
                // Empty entries are skipped, so "" (the value after Clear) gives an empty array
                // and "12;;15" gives {12, 15}, while a null string makes the Split call throw.
                return Array.ConvertAll<string, double>(psPTissueStartSerialize.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries), delegate (string target) { return Convert.ToDouble(target); });
            }
            set
            {
                pTissueStart = value;
                psPTissueStartSerialize = string.Join(";", pTissueStart.Select(p => p.ToString()).ToArray());
            }
        }
        public int[] MixPercOssigeno
        {
            get
            {
                // Same parse as PTissueStart, but to ints: a stored "21;32" reads back as {21,
                // 32}, and a non-numeric entry makes Convert.ToInt32 throw FormatException.
                return Array.ConvertAll<string, int>(psMixPercOssigenoSerialize.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries), delegate (string target) { return Convert.ToInt32(target); });
            }
            set
            {
                // Joining {21, 32} stores "21;32" in psMixPercOssigenoSerialize, which
                // FromObjToRec then writes to the MixPercOssigenoSerialize column.
                mixPercOssigeno = value;
                psMixPercOssigenoSerialize = string.Join(";", mixPercOssigeno.Select(p => p.ToString()).ToArray());
            }
        }
        public float[] MixPPO2Max
        {
            get
            {
                // Each entry is parsed as a double and then narrowed to float, so the values read
                // back carry only float precision.
                return Array.ConvertAll<string, float>(psMixPPO2MaxSerialize.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries), delegate (string target) { return (float)Convert.ToDouble(target); });
            }
            set
            {
                // Same join as the other array setters; the stored text is what the getter parses
                // back.
                mixPPO2Max = value;
                psMixPPO2MaxSerialize = string.Join(";", mixPPO2Max.Select(p => p.ToString()).ToArray());
            }
        }

        /// <summary> Nome subacqueo che viene salvato per evitare. Verifica con il nome da DtSubacquei </summary>
        public string msNomeSub
        {
            get { return psNomeSub; }
            set { psNomeSub = value; }
        }

        /// <summary> Tempo totale dell'immersione completa </summary>
        public int mnTotalElapsedSeconds
        {
            get { return pnTotalElapsedSeconds; }
            set { pnTotalElapsedSeconds = value; }
        }
        /// <summary> Modo di Stop dell'immersione completa </summary>
        public int mnStopMode
        {
            get { return pnStopMode; }
            set { pnStopMode = value; }
        }
        /// <summary> Violazione STOP alla massima profondità </summary>
        public int mnDecoStopViolation
        {
            get { return pnDecoStopViolation; }
            set { pnDecoStopViolation = value; }
        }
        /// <summary> Violazione STOP alla massima profondità. In secondi </summary>
        public int mnDecoStopTempViolation
        {
            get { return pnDecoStopTempViolation; }
            set { pnDecoStopTempViolation = value; }
        }
        /// <summary> Allarme per Start speed factor </summary>
        public int mnStartSpeedFactorAlarmStatus
        {
            get { return pnStartSpeedFactorAlarmStatus; }
            set { pnStartSpeedFactorAlarmStatus = value; }
        }

        private double[] pTissueStart;
        private int[] mixPercOssigeno;
        private float[] mixPPO2Max;

        /// <summary>
        /// Constructors pass straight through to BaseObject with db alone, with an "ID=&lt;n&gt;"
        /// filter string built from the key, or with an existing DataRow.
        /// </summary>
        public ScubaDive(DB db) : base(db)
        {
        }
        public ScubaDive(int Id, DB db) : base("ID=" + Id, db)
        {
        }
        public ScubaDive(DataRow dr, DB db) : base(dr, db)
        {
        }
        /// <summary>
        /// The key is the ID as text; after Clear it is "-2147483648" because pnID is reset to
        /// int.MinValue.
        /// </summary>
        public override string Key { get { return mnID.ToString(); } }

        /// <summary>
        /// Declares the ID key to BaseObject as an identity column.
        /// </summary>
        protected override bool isPkIdentity
        {
            get { return true; }
        }

        /// <summary>
        /// ObjectName and Tablename are both "ScubaDive" and Tablekey is "ID", which are the same
        /// names the SQL in fillScubaDive and GetFirst uses.
        /// </summary>
        public override string ObjectName
        {
            get { return "ScubaDive"; }
        }

        public override string Tablekey
        {
            get { return "ID"; }
        }

        public override string Tablename
        {
            get { return "ScubaDive"; }
        }

        /// <summary>
        /// Column names here are the same strings FromObjToRec writes, so renaming a column means
        /// changing both methods; each GetDbValue call fills the backing field by ref rather than
        /// going through the property.
        /// </summary>
        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ProgressiveNumber"], ref pnProgressiveNumber);
            DB.GetDbValue(moRiga["DiveType"], ref pnDiveType);
            DB.GetDbValue(moRiga["DiveStart"], ref psDiveStart);
            DB.GetDbValue(moRiga["DiveLenghtTicks"], ref pnDiveLenghtTicks);
            DB.GetDbValue(moRiga["Weather"], ref pnWeather);
            DB.GetDbValue(moRiga["AirTemperature"], ref pnAirTemperature);
            DB.GetDbValue(moRiga["Current"], ref pnCurrent);
            DB.GetDbValue(moRiga["Visibility"], ref pnVisibility);
            DB.GetDbValue(moRiga["CNSStart"], ref pnCNSStart);
            DB.GetDbValue(moRiga["Rgbm_Enne"], ref pnRgbm_Enne);
            DB.GetDbValue(moRiga["LvlAltitudine"], ref pnLvlAltitudine);
            DB.GetDbValue(moRiga["LvlSafetyFactor"], ref pnLvlSafetyFactor);
            DB.GetDbValue(moRiga["DeepStopEnabled"], ref pnDeepStopEnabled);
            DB.GetDbValue(moRiga["MixPercOssigenoSerialize"], ref psMixPercOssigenoSerialize);
            DB.GetDbValue(moRiga["MixPPO2MaxSerialize"], ref psMixPPO2MaxSerialize);
            DB.GetDbValue(moRiga["PTissueStartSerialize"], ref psPTissueStartSerialize);
            DB.GetDbValue(moRiga["SurfaceTimeTicks"], ref pnSurfaceTimeTicks);
            DB.GetDbValue(moRiga["PMaxPrecedente"], ref pnPMaxPrecedente);
            DB.GetDbValue(moRiga["Note"], ref psNote);
            DB.GetDbValue(moRiga["ID_Subacqueo"], ref pnID_Subacqueo);
            DB.GetDbValue(moRiga["ID_Sito"], ref pnID_Sito);
            DB.GetDbValue(moRiga["ID_Device"], ref psID_Device);
            DB.GetDbValue(moRiga["NomeSub"], ref psNomeSub);
            DB.GetDbValue(moRiga["TotalElapsedSeconds"], ref pnTotalElapsedSeconds);
            DB.GetDbValue(moRiga["StopMode"], ref pnStopMode);
            DB.GetDbValue(moRiga["DecoStopViolation"], ref pnDecoStopViolation);
            DB.GetDbValue(moRiga["DecoStopTempViolation"], ref pnDecoStopTempViolation);
            DB.GetDbValue(moRiga["StartSpeedFactorAlarmStatus"], ref pnStartSpeedFactorAlarmStatus);
        }
        /// <summary>
        /// Writes through the public properties. The array properties have no column of their own
        /// and reach the row only as the serialized strings that their setters keep current.
        /// </summary>
        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ProgressiveNumber"] = DB.SetDbValue(mnProgressiveNumber, false);
            moRiga["DiveType"] = DB.SetDbValue(mnDiveType);
            moRiga["DiveStart"] = DB.SetDbValue(msDiveStart);
            moRiga["DiveLenghtTicks"] = DB.SetDbValue(mnDiveLenghtTicks, false);
            moRiga["Weather"] = DB.SetDbValue(mnWeather);
            moRiga["AirTemperature"] = DB.SetDbValue(mnAirTemperature, false);
            moRiga["Current"] = DB.SetDbValue(mnCurrent, false);
            moRiga["Visibility"] = DB.SetDbValue(mnVisibility, false);
            moRiga["CNSStart"] = DB.SetDbValue(mnCNSStart);
            moRiga["Rgbm_Enne"] = DB.SetDbValue(mnRgbm_Enne);
            moRiga["LvlAltitudine"] = DB.SetDbValue(mnLvlAltitudine, false);
            moRiga["LvlSafetyFactor"] = DB.SetDbValue(mnLvlSafetyFactor, false);
            moRiga["DeepStopEnabled"] = DB.SetDbValue(mnDeepStopEnabled, false);
            moRiga["MixPercOssigenoSerialize"] = DB.SetDbValue(msMixPercOssigenoSerialize);
            moRiga["MixPPO2MaxSerialize"] = DB.SetDbValue(msMixPPO2MaxSerialize);
            moRiga["PTissueStartSerialize"] = DB.SetDbValue(msPTissueStartSerialize);
            moRiga["SurfaceTimeTicks"] = DB.SetDbValue(mnSurfaceTimeTicks, false);
            moRiga["PMaxPrecedente"] = DB.SetDbValue(mnPMaxPrecedente, false);
            moRiga["Note"] = DB.SetDbValue(msNote);
            moRiga["ID_Subacqueo"] = DB.SetDbValue(mnID_Subacqueo, false);
            moRiga["ID_Sito"] = DB.SetDbValue(mnID_Sito, false);
            moRiga["ID_Device"] = DB.SetDbValue(msID_Device, false);
            moRiga["NomeSub"] = DB.SetDbValue(msNomeSub,false);
            moRiga["TotalElapsedSeconds"] = DB.SetDbValue(mnTotalElapsedSeconds, false);
            moRiga["StopMode"] = DB.SetDbValue(mnStopMode, false);
            moRiga["DecoStopViolation"] = DB.SetDbValue(mnDecoStopViolation, false);
            moRiga["DecoStopTempViolation"] = DB.SetDbValue(mnDecoStopTempViolation, false);
            moRiga["StartSpeedFactorAlarmStatus"] = DB.SetDbValue(mnStartSpeedFactorAlarmStatus, false);
        }
        /// <summary>
        /// The ID goes to int.MinValue and numbers go to 0. Strings become "" so that the array
        /// getters return empty arrays instead of throwing, and psID_Device becomes "0" rather than
        /// empty.
        /// </summary>
        public override void Clear()
        {
            pnID = int.MinValue;
            pnProgressiveNumber = 0;
            pnDiveType = 0;
            psDiveStart = "";
            pnDiveLenghtTicks = 0;
            pnWeather = 0;
            pnAirTemperature= 0;
            pnCurrent = 0;
            pnVisibility = 0;
            pnCNSStart = 0;
            pnRgbm_Enne = 0;
            pnLvlAltitudine = 0;
            pnLvlSafetyFactor = 0;
            pnDeepStopEnabled = 0;
            psMixPercOssigenoSerialize = "";
            psMixPPO2MaxSerialize = "";
            psPTissueStartSerialize = "";
            pnSurfaceTimeTicks = 0;
            pnPMaxPrecedente = 0;
            psNote = "";
            pnID_Subacqueo = 0;
            pnID_Sito = 0;
            psID_Device = "0";
            psNomeSub = "";
            pnTotalElapsedSeconds = 0;
            pnStopMode = 0;
            pnDecoStopViolation = 0;
            pnDecoStopTempViolation = 0;
            pnStartSpeedFactorAlarmStatus = 0;
        }
        /// <summary>
        /// Accepts every state, because no field is checked.
        /// </summary>
        public override bool Validate() 
        {
            return true;
        }

        /// <summary> Riempimento Tabella ScubaDive </summary>
        public static void fillScubaDive()
        {
            // Without a connected device nothing is queried, and DtScuba is left as it was.
            if (Globals.ConnectedDevice != null)
            {
                Globals.Db.Open();
                // The try/finally closes the connection even when GetDataTable throws.
                try
                {
                    // The left joins keep dives whose ID_Sito has no Siti row, giving null site
                    // columns, and the Device join adds no selected column. The device ID is
                    // passed as text through TextToDb, and ProgressiveNumber DESC puts the highest
                    // number first. The column list includes nome_sito, latitudine and longitudine
                    // from Siti, but not TotalElapsedSeconds, StopMode or the violation and alarm
                    // columns.
                    Globals.ConnectedDevice.DtScuba = Globals.Db.GetDataTable("SELECT ScubaDive.ID, ID_Sito, ID_Subacqueo, ScubaDive.NomeSub, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, [Current], Visibility, CNSStart, Rgbm_Enne, LvlAltitudine, LvlSafetyFactor, DeepStopEnabled, MixPercOssigenoSerialize, MixPPO2MaxSerialize, SurfaceTimeTicks, PMaxPrecedente, PTissueStartSerialize, Note, ID_Device, Siti.nome_sito, Siti.latitudine, Siti.longitudine FROM ScubaDive LEFT JOIN Siti ON ScubaDive.ID_Sito = Siti.ID LEFT JOIN Device ON ScubaDive.ID_Device = Device.ID  WHERE ScubaDive.ID_Device=" + Globals.Db.DBFormat.TextToDb(Globals.ConnectedDevice.mnID.ToString()) + " ORDER BY ProgressiveNumber DESC");
                }
                finally
                {
                    Globals.Db.Close();
                }
            }
            // Logs the row count when Globals.isDebug is set; the device check is repeated so that
            // DtScuba is read only when the branch above could have filled it.
            if (Globals.isDebug && Globals.ConnectedDevice != null)
                UnityEngine.Debug.Log(Globals.ConnectedDevice.DtScuba.Rows.Count + " record Scuba Dive");
        }

        /// <summary> Ritorna se il risultato è utilizzato da altre tabelle </summary>
        public static bool RisultaUtilizzato(DB db, int ID)
        {
            try
            {
                // Returns false for any ID, so every dive is reported as not used by other tables.
                bool bRis = false;
                return bRis;
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary> Ritorna l'ultimo risultato disponibile </summary>
        public static ScubaDive GetFirst(DB db)
        {
            // Despite the name, the query selects the row with the largest ID.
            String sSQL = "SELECT ID FROM ScubaDive ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;
            try
            {
                db.Open();
                dr = db.GetDataRow(sSQL);
                // The connection is closed before the object is built, so the ID constructor runs
                // with db closed.
                db.Close();
                // An empty table gives no row and the method returns null; the DBNull check also
                // covers a provider that returns DBNull instead of null.
                if (dr == null || (object)dr == DBNull.Value)
                    return null;
                else
                    return new ScubaDive(Convert.ToInt32(dr["ID"]), db);
            }
            catch (Exception)
            {
                // Any error, whether in the query or in loading the object, closes db and returns
                // null, so callers see a failure the same way as an empty table.
                db.Close();
                return null;
            }
        }
        ///<summary>Implementazione IDIsposable</summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
