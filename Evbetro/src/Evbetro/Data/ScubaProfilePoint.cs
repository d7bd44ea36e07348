/*
 * Maps one row of ScubaProfilePoint, holding a depth, temperature, time and gas value, to an
 * object through the same BaseObject pattern as ScubaDive. FromRecToObject reads named columns
 * into backing fields, FromObjToRec writes them back, and Clear resets them. ID_ScubaDive holds a
 * dive's ID, and Sequence holds the point's position number. A static helper fetches the point
 * with the highest ID.
 */
using System;
using Dalsavex.Data;

namespace Evbetro.Data
{
    public class ScubaProfilePoint : Dalsavex.Data.BaseObject
    {

        private int pnID;
        /// <summary>
        /// The value-building constructor further down does not set this dive ID, so it has to be
        /// assigned separately before the point is linked to a dive.
        /// </summary>
        private int pnID_ScubaDive;

        private int pnSequence;

        private float pnDepth;
        private float pnTemperature;
        /// <summary>
        /// The time is stored as TimeSpan ticks and exposed through Time; ElapsedSeconds is a
        /// separate count that no conversion here ties to the ticks.
        /// </summary>
        private long pnTimeTicks;
        private int pnGasInUse;
        private long pnElapsedSeconds;

        public int mnID
        {
            get { return pnID; }
            set { pnID = value; }
        }
        public int mnID_ScubaDive
        {
            get { return pnID_ScubaDive; }
            set { pnID_ScubaDive = value; }
        }
        public int mnSequence
        {
            get { return pnSequence; }
            set { pnSequence = value; }
        }
        public float mnDepth
        {
            get { return pnDepth; }
            set { pnDepth = value; }
        }
        public float mnTemperature
        {
            get { return pnTemperature; }
            set { pnTemperature = value; }
        }
        public long mnTimeTicks
        {
            get { return pnTimeTicks; }
            set { pnTimeTicks = value; }
        }
        public int mnGasInUse
        {
            get { return pnGasInUse; }
            set { pnGasInUse = value; }
        }
        public long mnElapsedSeconds
        {
            get { return pnElapsedSeconds; }
            set { pnElapsedSeconds = value; }
        }

        /// <summary>
        /// Converts ticks both ways; TimeSpan.FromSeconds(90) stores 900,000,000.
        /// </summary>
        public TimeSpan Time
        {
            get { return TimeSpan.FromTicks(pnTimeTicks); }
            set { pnTimeTicks = value.Ticks; }
        }
        
        public ScubaProfilePoint(DB db) : base(db)
        {
        }
        public ScubaProfilePoint(int Id, DB db) : base("ID=" + Id, db)
        {
        }
        public ScubaProfilePoint(DataRow dr, DB db) : base(dr, db)
        {
        }

        /// <summary>
        /// Builds a point from its values. Depth arrives as an int and is widened to float, so only
        /// whole depths can be given here, and ID, ID_ScubaDive and ElapsedSeconds are left unset.
        /// Time is assigned through the property so that the TimeSpan is stored as ticks.
        /// </summary>
        public ScubaProfilePoint(DB db, int sequence, int depth, float temperature, TimeSpan duration, int gasInUse) : base(db)
        {
            pnSequence = sequence;
            pnDepth = depth;
            pnTemperature = temperature;
            Time = duration;
            pnGasInUse = gasInUse;
        }

     
        /// <summary>
        /// After Clear the key text is "-2147483648".
        /// </summary>
        public override string Key { get { return mnID.ToString(); } }

        protected override bool isPkIdentity
        {
            get{ return true; }
        }

        public override string ObjectName
        {
            get { return "ScubaProfilePoint"; }
        }

        public override string Tablekey
        {
            get { return "ID"; }
        }

        public override string Tablename
        {
            get { return "ScubaProfilePoint"; }
        }

        /// <summary>
        /// These column names must stay identical to the ones FromObjToRec writes.
        /// </summary>
        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ID_ScubaDive"], ref pnID_ScubaDive);
            DB.GetDbValue(moRiga["Sequence"], ref pnSequence);
            DB.GetDbValue(moRiga["Depth"], ref pnDepth);
            DB.GetDbValue(moRiga["Temperature"], ref pnTemperature);
            DB.GetDbValue(moRiga["TimeTicks"], ref pnTimeTicks);
            DB.GetDbValue(moRiga["GasInUse"], ref pnGasInUse);
            DB.GetDbValue(moRiga["ElapsedSeconds"], ref pnElapsedSeconds);
        }
        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ID_ScubaDive"] = DB.SetDbValue(mnID_ScubaDive, false);
            moRiga["Sequence"] = DB.SetDbValue(mnSequence);
            moRiga["Depth"] = DB.SetDbValue(mnDepth);
            moRiga["Temperature"] = DB.SetDbValue(mnTemperature);
            moRiga["TimeTicks"] = DB.SetDbValue(mnTimeTicks);
            moRiga["GasInUse"] = DB.SetDbValue(mnGasInUse);
            moRiga["ElapsedSeconds"] = DB.SetDbValue(mnElapsedSeconds);
        }
        public override void Clear()
        {
            // The ID goes to int.MinValue, while the dive ID and all values go to 0.
            pnID = int.MinValue;
            pnID_ScubaDive = 0;
            pnSequence = 0;
            pnDepth = 0;
            pnTemperature = 0;
            pnTimeTicks = 0;
            pnGasInUse = 0;
            pnElapsedSeconds = 0;
        }
        public override bool Validate() // Metodo virtual per la Validazione 
        {
            return true;
        }
        /// <summary> Ritorna se il risultato è utilizzato da altre tabelle </summary>
        public static bool RisultaUtilizzato(DB db, int ID)
        {
            try
            {
                // Returns false for any ID.
                bool bRis = false;
                return bRis;
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary> Ritorna l'ultimo risultato disponibile </summary>
        public static ScubaProfilePoint GetFirst(DB db)
        {
            // Takes the largest ID across the whole table, not the first point of a given dive;
            // the result is null when the table is empty or on any error.
            String sSQL = "SELECT ID FROM ScubaProfilePoint ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;
            try
            {
                db.Open();
                dr = db.GetDataRow(sSQL);
                db.Close();
                if (dr == null || (object)dr == DBNull.Value)
                    return null;
                else
                    return new ScubaProfilePoint(Convert.ToInt32(dr["ID"]), db);
            }
            catch (Exception)
            {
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
