/*
 * Maps one row of GaugeProfilePoint: a single sample of a dive profile with its place in the
 * sequence, its depth, temperature and time, and the ID of the GaugeDive it belongs to. It follows
 * the same BaseObject pattern as GaugeDive. FromRecToObject fills the backing fields from moRiga,
 * FromObjToRec writes the properties back, and Clear resets the defaults. An extra constructor
 * builds a point straight from sampled values, and GetFirst fetches the point with the highest ID.
 */
using System;

using Dalsavex.Data;


namespace Evbetro.Data
{
    public class GaugeProfilePoint : BaseObject
    {
        public GaugeProfilePoint(DB db) : base(db)
        {
        }

        public GaugeProfilePoint(int Id, DB db) : base("ID=" + Id, db)
        {
        }

        public GaugeProfilePoint(DataRow dr, DB db) : base(dr, db)
        {
        }

        /// <summary>
        /// Assigns the sample after the base constructor has run, so these values override anything
        /// the base set. Depth arrives as an int and widens into the float field, so 18 becomes
        /// 18.0. The dive reference mnID_GaugeDive is not set here and is left for the caller to
        /// assign.
        /// </summary>
        public GaugeProfilePoint(DB db, int sequence, int depth, float temperature, TimeSpan duration) : base(db)
        {
            this.pnSequence = sequence;
            this.pnDepth = depth;
            this.pnTemperature = temperature;
            // Goes through Time so the duration is stored as ticks; 90 seconds becomes
            // 900,000,000.
            this.Time = duration;
        }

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
                return "GaugeProfilePoint";
            }
        }

        public override string Tablekey
        {
            get
            {
                return "ID";
            }
        }

        public override string Tablename
        {
            get
            {
                return "GaugeProfilePoint";
            }
        }

        /// <summary>
        /// Depth and Temperature are read into float fields and TimeTicks into a long.
        /// </summary>
        public override void FromRecToObject()
        {
            DB.GetDbValue(this.moRiga["ID"], ref this.pnID);
            DB.GetDbValue(this.moRiga["ID_GaugeDive"], ref this.pnID_GaugeDive);
            DB.GetDbValue(this.moRiga["Sequence"], ref this.pnSequence);
            DB.GetDbValue(this.moRiga["Depth"], ref this.pnDepth);
            DB.GetDbValue(this.moRiga["Temperature"], ref this.pnTemperature);
            DB.GetDbValue(this.moRiga["TimeTicks"], ref this.pnTimeTicks);
            DB.GetDbValue(this.moRiga["ElapsedSeconds"], ref this.pnElapsedSeconds);
        }

        /// <summary>
        /// The ID and the dive reference are written with false as the second SetDbValue argument,
        /// and every sample column with true.
        /// </summary>
        public override void FromObjToRec()
        {
            this.moRiga["ID"] = DB.SetDbValue(this.mnID, false);
            this.moRiga["ID_GaugeDive"] = DB.SetDbValue(this.mnID_GaugeDive, false);
            this.moRiga["Sequence"] = DB.SetDbValue(this.mnSequence, true);
            this.moRiga["Depth"] = DB.SetDbValue(this.mnDepth, true);
            this.moRiga["Temperature"] = DB.SetDbValue(this.mnTemperature, true);
            this.moRiga["TimeTicks"] = DB.SetDbValue(this.mnTimeTicks, true);
            this.moRiga["ElapsedSeconds"] = DB.SetDbValue(this.mnElapsedSeconds, true);
        }

        /// <summary>
        /// A cleared point has ID int.MinValue and dive reference 0, and all its sample values are
        /// zero.
        /// </summary>
        public override void Clear()
        {
            this.pnID = int.MinValue;
            this.pnID_GaugeDive = 0;
            this.pnSequence = 0;
            this.pnDepth = 0;
            this.pnTemperature = 0.0F;
            this.pnTimeTicks = 0L;
            this.pnElapsedSeconds = 0;
        }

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

        private int pnID_GaugeDive;
        public int mnID_GaugeDive
        {
            get
            {
                return this.pnID_GaugeDive;
            }
            set
            {
                this.pnID_GaugeDive = value;
            }
        }

        private int pnSequence;
        public int mnSequence
        {
            get
            {
                return this.pnSequence;
            }
            set
            {
                this.pnSequence = value;
            }
        }

        private float pnDepth;
        public float mnDepth
        {
            get
            {
                return this.pnDepth;
            }
            set
            {
                this.pnDepth = value;
            }
        }

        private float pnTemperature;
        public float mnTemperature
        {
            get
            {
                return this.pnTemperature;
            }
            set
            {
                this.pnTemperature = value;
            }
        }

        /// <summary>
        /// Holds the stored duration in ticks; the Time property is the TimeSpan view and reads and
        /// writes through this property.
        /// </summary>
        private long pnTimeTicks;
        public long mnTimeTicks
        {
            get
            {
                return this.pnTimeTicks;
            }
            set
            {
                this.pnTimeTicks = value;
            }
        }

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

        /// <summary>
        /// Elapsed seconds are a long here, while GaugeDive keeps its total as an int.
        /// </summary>
        private long pnElapsedSeconds;
        public long mnElapsedSeconds
        {
            get
            {
                return this.pnElapsedSeconds;
            }
            set
            {
                this.pnElapsedSeconds = value;
            }
        }


        /// <summary>
        /// Returns false for every ID; the catch branch would count the point as in use, so that it
        /// cannot be deleted.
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
        /// Returns the point with the highest ID across all dives, not the first point of any given
        /// dive. When no row comes back, or on any exception after the connection is closed, it
        /// returns null.
        /// </summary>
        public static GaugeProfilePoint GetFirst(DB db)
        {
            // Estrae i dati
            string sql = "SELECT ID FROM GaugeProfilePoint ORDER BY ID DESC LIMIT 1";
            DataRow dr = null;

            try
            {
                db.Open();

                dr = db.GetDataRow(sql);

                db.Close();


                // When no row comes back the method returns null; the DBNull comparison guards the
                // same result.
                if (dr != null && (object)dr != DBNull.Value)
                {
                    return new GaugeProfilePoint(Convert.ToInt32(dr["ID"]), db);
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
