/*
 * Maps one row of the GaugeDive table onto typed fields using the BaseObject machinery from
 * Dalsavex.Data. Each row is a recorded dive with its conditions and its diver, site and device
 * references. FromRecToObject copies the current row moRiga into the private backing fields, and
 * FromObjToRec writes the public properties back into the same columns, so both must list the same
 * column names. Clear resets every field to its default. The static helpers open and close their
 * own connections: fillGaugeDive loads the connected device's dives into a shared table, and
 * GetFirst builds an object for the record with the highest ID.
 */
using System;

using Dalsavex.Data;

namespace Evbetro.Data
{
    public class GaugeDive : BaseObject
    {
        public GaugeDive(DB db) : base(db)
        {
        }

        /// <summary>
        /// Builds the filter string "ID=" plus the number and hands it to the base constructor
        /// together with the connection; for example, Id 42 gives "ID=42".
        /// </summary>
        public GaugeDive(int Id, DB db) : base("ID=" + Id, db)
        {
        }

        public GaugeDive(DataRow dr, DB db) : base(dr, db)
        {
        }

        /// <summary>
        /// The key is the decimal text of the ID. After Clear it reads "-2147483648" until an ID is
        /// loaded or assigned.
        /// </summary>
        public override string Key
        {
            get
            {
                return this.mnID.ToString();
            }
        }
        protected override bool isPkIdentity
        {
            get
            {
                return true;
            }
        }


        public override string ObjectName
        {
            get
            {
                return "GaugeDive";
            }
        }

        public override string Tablekey
        {
            get
            {
                return "ID";
            }
        }

        /// <summary>
        /// These are the table name and key column the base class uses for its own row access;
        /// ObjectName returns the same text as the table name.
        /// </summary>
        public override string Tablename
        {
            get
            {
                return "GaugeDive";
            }
        }

        /// <summary>
        /// Reads each column of moRiga into the private backing fields by reference, so no property
        /// setter runs. The type of each field picks the GetDbValue overload that is used.
        /// </summary>
        public override void FromRecToObject()
        {
            DB.GetDbValue(this.moRiga["ID"], ref this.pnID);
            DB.GetDbValue(this.moRiga["ProgressiveNumber"], ref this.pnProgressiveNumber);
            DB.GetDbValue(this.moRiga["DiveType"], ref this.pnDiveType);
            DB.GetDbValue(this.moRiga["DiveStart"], ref this.psDiveStart);
            DB.GetDbValue(this.moRiga["DiveLenghtTicks"], ref this.pnDiveLenghtTicks);
            DB.GetDbValue(this.moRiga["Weather"], ref this.pnWeather);
            DB.GetDbValue(this.moRiga["AirTemperature"], ref this.pnAirTemperature);
            DB.GetDbValue(this.moRiga["Current"], ref this.pnCurrent);
            DB.GetDbValue(this.moRiga["Visibility"], ref this.pnVisibility);
            DB.GetDbValue(this.moRiga["Note"], ref this.psNote);
            DB.GetDbValue(this.moRiga["ID_Subacqueo"], ref this.pnID_Subacqueo);
            DB.GetDbValue(this.moRiga["ID_Sito"], ref this.pnID_Sito);
            DB.GetDbValue(this.moRiga["ID_Device"], ref this.psID_Device);
            DB.GetDbValue(this.moRiga["NomeSub"], ref this.psNomeSub);
            DB.GetDbValue(this.moRiga["TotalElapsedSeconds"], ref this.pnTotalElapsedSeconds);
        }

        /// <summary>
        /// Writes the public property values back into the same columns. The second SetDbValue
        /// argument is true for DiveType, DiveStart, Weather and Note and false for every other
        /// column, so keep each column's flag when editing this list.
        /// </summary>
        public override void FromObjToRec()
        {
            this.moRiga["ID"] = DB.SetDbValue(this.mnID, false);
            this.moRiga["ProgressiveNumber"] = DB.SetDbValue(this.mnProgressiveNumber, false);
            this.moRiga["DiveType"] = DB.SetDbValue(this.mnDiveType, true);
            this.moRiga["DiveStart"] = DB.SetDbValue(this.msDiveStart, true);
            this.moRiga["DiveLenghtTicks"] = DB.SetDbValue(this.mnDiveLenghtTicks, false);
            this.moRiga["Weather"] = DB.SetDbValue(this.mnWeather, true);
            this.moRiga["AirTemperature"] = DB.SetDbValue(this.mnAirTemperature, false);
            this.moRiga["Current"] = DB.SetDbValue(this.mnCurrent, false);
            this.moRiga["Visibility"] = DB.SetDbValue(this.mnVisibility, false);
            this.moRiga["Note"] = DB.SetDbValue(this.msNote, true);
            this.moRiga["ID_Subacqueo"] = DB.SetDbValue(this.mnID_Subacqueo, false);
            this.moRiga["ID_Sito"] = DB.SetDbValue(this.mnID_Sito, false);
            this.moRiga["ID_Device"] = DB.SetDbValue(this.msID_Device, false);
            this.moRiga["NomeSub"] = DB.SetDbValue (this.msNomeSub, false);
            this.moRiga["TotalElapsedSeconds"] = DB.SetDbValue(this.mnTotalElapsedSeconds, false);
        }

        /// <summary>
        /// ID resets to int.MinValue rather than 0, and the device reference resets to the text
        /// "0". The other strings reset to empty rather than null.
        /// </summary>
        public override void Clear()
        {
            this.pnID = int.MinValue;
            this.pnProgressiveNumber = 0;
            this.pnDiveType = 0;
            this.psDiveStart = "";
            this.pnDiveLenghtTicks = 0L;
            this.pnWeather = 0;
            this.pnAirTemperature = 0.0F;
            this.pnCurrent = 0;
            this.pnVisibility = 0;
            this.psNote = "";
            this.pnID_Subacqueo = 0;
            this.pnID_Sito = 0;
            this.psID_Device = "0";
            this.psNomeSub = "";
            this.pnTotalElapsedSeconds = 0;
        }

        /// <summary>
        /// Accepts every state; no field is checked.
        /// </summary>
        public override bool Validate()
        {
            return true;
        }

        private int pnID;
        public int mnID
        {
            get
            {
                return this.pnID;
            }
            set
            {
                this.pnID = value;
            }
        }

        private int pnProgressiveNumber;
        public int mnProgressiveNumber
        {
            get
            {
                return this.pnProgressiveNumber;
            }
            set
            {
                this.pnProgressiveNumber = value;
            }
        }

        private int pnDiveType;
        public int mnDiveType
        {
            get
            {
                return this.pnDiveType;
            }
            set
            {
                this.pnDiveType = value;
            }
        }

        /// <summary>
        /// The dive start is kept as text exactly as it comes from the column, and nothing in this
        /// class parses it.
        /// </summary>
        private string psDiveStart;
        public string msDiveStart
        {
            get
            {
                return this.psDiveStart;
            }
            set
            {
                this.psDiveStart = value;
            }
        }

        /// <summary>
        /// Holds the raw duration in TimeSpan ticks of 100 nanoseconds each and is persisted in the
        /// DiveLenghtTicks column. DiveLenght exposes the same value as a TimeSpan.
        /// </summary>
        private long pnDiveLenghtTicks;
        public long mnDiveLenghtTicks
        {
            get
            {
                return this.pnDiveLenghtTicks;
            }
            set
            {
                this.pnDiveLenghtTicks = value;
            }
        }

        private int pnWeather;
        public int mnWeather
        {
            get
            {
                return this.pnWeather;
            }
            set
            {
                this.pnWeather = value;
            }
        }

        private float pnAirTemperature;
        public float mnAirTemperature
        {
            get
            {
                return this.pnAirTemperature;
            }
            set
            {
                this.pnAirTemperature = value;
            }
        }

        private int pnCurrent;
        public int mnCurrent
        {
            get
            {
                return this.pnCurrent;
            }
            set
            {
                this.pnCurrent = value;
            }
        }

        private int pnVisibility;
        public int mnVisibility
        {
            get
            {
                return this.pnVisibility;
            }
            set
            {
                this.pnVisibility = value;
            }
        }

        private string psNote;
        public string msNote
        {
            get
            {
                return this.psNote;
            }
            set
            {
                this.psNote = value;
            }
        }

        private int pnID_Subacqueo;
        public int mnID_Subacqueo
        {
            get
            {
                return this.pnID_Subacqueo;
            }
            set
            {
                this.pnID_Subacqueo = value;
            }
        }

        private int pnID_Sito;
        public int mnID_Sito
        {
            get
            {
                return this.pnID_Sito;
            }
            set
            {
                this.pnID_Sito = value;
            }
        }

        /// <summary>
        /// The device reference is a string, unlike the integer diver and site references, and
        /// fillGaugeDive compares it with the connected device's ID converted to text.
        /// </summary>
        private string psID_Device;
        public string msID_Device
        {
            get
            {
                return this.psID_Device;
            }
            set
            {
                this.psID_Device = value;
            }
        }

        /// <summary>
        /// Converts ticks in both directions without separate storage. A 45-minute dive is 2,700
        /// seconds, or 27,000,000,000 ticks, and setting the TimeSpan overwrites the ticks field
        /// directly.
        /// </summary>
        public TimeSpan DiveLenght
        {
            get
            {
                return TimeSpan.FromTicks(pnDiveLenghtTicks);
            }
            set
            {
                pnDiveLenghtTicks = value.Ticks;
            }
        }

        private string psNomeSub;
        public string msNomeSub
        {
            get
            {
                return this.psNomeSub;
            }
            set
            {
                this.psNomeSub = value;
            }
        }

        /// <summary>
        /// Stores whole seconds as an int, apart from the tick-based duration; nothing in this
        /// class keeps the two values in step.
        /// </summary>
        private int pnTotalElapsedSeconds;
        public int mnTotalElapsedSeconds
        {
            get
            {
                return this.pnTotalElapsedSeconds;
            }
            set
            {
                this.pnTotalElapsedSeconds = value;
            }
        }


        /// <summary>
        /// Does nothing when no device is connected. Otherwise it replaces that device's DtGauge
        /// with all of its dives, highest progressive number first.
        /// </summary>
        public static void fillGaugeDive()
        {
            if (Globals.ConnectedDevice != null)
            {
                // Opens the shared Globals.Db connection only for this one query and closes it
                // straight after.
                Globals.Db.Open();
                // The LEFT JOINs keep dives whose site or device row is absent, leaving nome_sito,
                // the coordinates and Device.name null for those rows. The device ID is turned
                // into text and passed through TextToDb, matching the string ID_Device field.
                // Sorting by ProgressiveNumber descending puts, for example, dive 12 before dive
                // 11.
                Globals.ConnectedDevice.DtGauge = Globals.Db.GetDataTable("SELECT GaugeDive.ID, ID_Sito, ID_Subacqueo, GaugeDive.NomeSub, ProgressiveNumber, DiveType, DiveStart, DiveLenghtTicks, Weather, AirTemperature, Current, Visibility, Note, Device.name, Siti.nome_sito, Siti.latitudine, Siti.longitudine FROM GaugeDive LEFT JOIN Siti ON GaugeDive.ID_Sito = Siti.ID LEFT JOIN Device ON GaugeDive.ID_Device = Device.ID " +
                                                                          " WHERE GaugeDive.ID_Device=" + Globals.Db.DBFormat.TextToDb(Globals.ConnectedDevice.mnID.ToString()) +
                                                                          " ORDER BY ProgressiveNumber DESC");
                Globals.Db.Close();
                // Logs the number of loaded rows only when Globals.isDebug is set.
                if (Globals.isDebug)
                    UnityEngine.Debug.Log(Globals.ConnectedDevice.DtGauge.Rows.Count + " record Gauge Dive");
            }
        }


        /// <summary>
        /// Returns false for every ID, so no GaugeDive is reported as in use. The catch branch
        /// applies the rule that, when in doubt, the record counts as in use and so cannot be
        /// deleted.
        /// </summary>
        public static bool RisultaUtilizzato(DB db, int ID)
        {
            try
            {
                return false;
            }
            catch (Exception ex)
            {
                // Nel dubbio rendi non eliminabile
                return true;
            }

        }


        /// <summary>
        /// Returns the record with the highest ID, because the query sorts by ID descending and
        /// keeps one row. The connection is closed before the object is built from that ID.
        /// </summary>
        public static GaugeDive GetFirst(DB db)
        {
            // Estrae i dati
            string sql = "SELECT ID FROM GaugeDive ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;

            try
            {
                db.Open();

                dr = db.GetDataRow(sql);

                db.Close();


                // When no row comes back the method returns null; the DBNull comparison is an
                // extra guard on the same result.
                if (dr != null && (object)dr != DBNull.Value)
                {
                    return new GaugeDive(Convert.ToInt32(dr["ID"]), db);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Nel dubbio restituisce null
                db.Close();
                // Any failure, whether in the query or while building the object, closes the
                // connection and yields null, so callers see an empty table and an error the same
                // way.
                return null;
            }

        }


        /// <summary>
        /// Cleanup is left entirely to the base class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }


}
