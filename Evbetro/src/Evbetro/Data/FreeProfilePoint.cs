/*
 * Maps one sampled point of a free dive profile: its link to a FreeDive row, its position in the
 * sequence, and depth, temperature and timing readings. Time exposes the stored ticks as a
 * TimeSpan. Points are either loaded from the FreeProfilePoint table through the base constructors
 * or built in memory by the constructor at the end of the class, which takes sequence, depth,
 * temperature and duration.
 */
using Dalsavex.Data;
using System;
using UnityEngine;

namespace Evbetro.Data
{
    public class FreeProfilePoint : BaseObject
    {
        #region Property

        private int pnID;
        private int pnID_FreeDive;
        private int pnSequence;
        private float pnDepth;
        private float pnTemperature;
        /// <summary>
        /// Time of the point in TimeSpan ticks, kept separately from pnElapsedSeconds; nothing here
        /// derives one from the other.
        /// </summary>
        private long pnTimeTicks;
        private long pnElapsedSeconds;

        public int mnID { get { return pnID; } set { pnID = value; } }
        public int mnID_FreeDive { get { return pnID_FreeDive; } set { pnID_FreeDive = value; } }
        public int mnSequence { get { return pnSequence; } set { pnSequence = value; } }
        public float mnDepth { get { return pnDepth; } set { pnDepth = value; } }
        public float mnTemperature { get { return pnTemperature; } set { pnTemperature = value; } }
        public long mnTimeTicks { get { return pnTimeTicks; } set { pnTimeTicks = value; } }
        public long mnElapsedSeconds { get { return pnElapsedSeconds; } set { pnElapsedSeconds = value; } }
        /// <summary>
        /// Goes through mnTimeTicks, so setting Time to 2.5 seconds stores 25000000 ticks.
        /// </summary>
        public TimeSpan Time
        {
            get
            {
                return TimeSpan.FromTicks(mnTimeTicks);
            }
            set
            {
                mnTimeTicks = value.Ticks;
            }
        }
        #endregion

        #region Construttori

        public FreeProfilePoint(DB db) : base(db)
        {
        }

        public FreeProfilePoint(int Id, DB db) : base("ID=" + Id, db) { }

        public FreeProfilePoint(DataRow dr, DB db) : base(dr, db) { }

        #endregion

        #region Abstract methods - BaseObject

        public override string Key { get { return mnID.ToString(); } }
        protected override bool isPkIdentity { get { return true; } }
        public override string ObjectName { get { return "FreeProfilePoint"; } }
        public override string Tablekey { get { return "ID"; } }
        public override string Tablename { get { return "FreeProfilePoint"; } }

        public override void FromRecToObject()
        {
            DB.GetDbValue(moRiga["ID"], ref pnID);
            DB.GetDbValue(moRiga["ID_FreeDive"], ref pnID_FreeDive);
            DB.GetDbValue(moRiga["Sequence"], ref pnSequence);
            DB.GetDbValue(moRiga["Depth"], ref pnDepth);
            DB.GetDbValue(moRiga["Temperature"], ref pnTemperature);
            DB.GetDbValue(moRiga["TimeTicks"], ref pnTimeTicks);
            DB.GetDbValue(moRiga["ElapsedSeconds"], ref pnElapsedSeconds);
        }

        public override void FromObjToRec()
        {
            moRiga["ID"] = DB.SetDbValue(mnID, false);
            moRiga["ID_FreeDive"] = DB.SetDbValue(mnID_FreeDive, false);
            moRiga["Sequence"] = DB.SetDbValue(mnSequence, true);
            moRiga["Depth"] = DB.SetDbValue(mnDepth, true);
            moRiga["Temperature"] = DB.SetDbValue(mnTemperature, true);
            moRiga["TimeTicks"] = DB.SetDbValue(mnTimeTicks, true);
            moRiga["ElapsedSeconds"] = DB.SetDbValue(mnElapsedSeconds, true);
        }

        public override void Clear()
        {
            // ID defaults to Int32.MinValue, so Key reads "-2147483648" until an ID is assigned.
            // Every other field starts at zero.
            pnID = Int32.MinValue;
            pnID_FreeDive = 0;
            pnSequence = 0;
            pnDepth = 0.0f;
            pnTemperature = 0.0f;
            pnTimeTicks = 0;
            pnElapsedSeconds = 0;
        }

        public override bool Validate()
        {
            return true;
        }

        #endregion

        #region Static methods

        //Torna true se risulta utilizzato, false se non è utilizzato
        public static bool RisultaUtilizzato(DB db, int ID)
        {
            try
            {
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the point with the highest ID in the whole table, not limited to one dive, or
        /// null when the table is empty or a step throws. The catch closes the connection in case
        /// the Close in the try was skipped.
        /// </summary>
        public static FreeProfilePoint GetFirst(DB db)
        {
            string sql = "SELECT ID FROM FreeProfilePoint ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;
            try
            {
                db.Open();
                dr = db.GetDataRow(sql);
                db.Close();

                if (dr != null && (object)dr != DBNull.Value)
                {
                    return new FreeProfilePoint(Convert.ToInt32(dr["ID"]), db);
                }
                return null;
            }
            catch (Exception)
            {
                db.Close();
                return null;
            }
        }

        #endregion

        /// <summary>
        /// The body runs after base(db), so these four values replace whatever the base left in the
        /// fields. The integer depth widens to float, so 12 is stored as 12.0f. ID_FreeDive and
        /// ElapsedSeconds are not set by this constructor.
        /// </summary>
        public FreeProfilePoint(DB db, int sequence, int depth, float temperature, TimeSpan duration)
            : base(db)
        {
            pnSequence = sequence;
            pnDepth = depth;
            pnTemperature = temperature;
            // Assigned through the Time property, which stores duration.Ticks in mnTimeTicks.
            Time = duration;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
