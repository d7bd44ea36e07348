using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.Algo
{
    /// <summary>
    /// Dati restituiti dalla classe AlgoManager
    /// </summary>
    public class AlgoStatus
    {
        /// <summary>
        /// Tempo dall'inizio dell'immersione
        /// </summary>
        public TimeSpan DiveTime { get; set; }
        /// <summary>
        /// Profondità
        /// </summary>
        public int DepthDmSw { get; set; }
        /// <summary>
        /// Tempo di NoDecopression Limit
        /// </summary>
        public TimeSpan NDLTime { get; set; }
        /// <summary>
        /// Id gas selezionato
        /// </summary>
        public int IdGasInUse { get; set; }
        /// <summary>
        /// Miscela di gas selezionata
        /// </summary>
        public MixGas GasInUse { get; set; }
        /// <summary>
        /// Lista delle soste decompressive
        /// </summary>
        public IEnumerable<StopDive> DecoStop { get; set; }
        /// <summary>
        /// Lista delle soste profonde
        /// </summary>
        public IEnumerable<StopDive> DeepStop { get; set; }
        /// <summary>
        /// La prima tappa profonda
        /// </summary>
        public StopDive NextStop 
        {
            get
            {
                List<StopDive> stop = new List<StopDive>();
                if (this.DecoStop != null)
                    stop.AddRange(this.DecoStop);
                if (this.DeepStop != null)
                    stop.AddRange(this.DeepStop);
                return stop.OrderByDescending(s => s.DepthDmSw).FirstOrDefault();
            }
        }
        /// <summary>
        /// Indica se le soste decompressive e profonde sono state calcolate
        /// </summary>
        public bool IsDiveStopCalculate 
        {
            get 
            {
                return (this.DeepStop != null && this.DecoStop != null && this.DeepStop.Count() + this.DecoStop.Count() > 0);
            }
        }
        /// <summary>
        /// I 9 parametri calcolati dall'alogoritmo
        /// </summary>
        public ICollection<Tissue> TissueValue { get; set; }
        /// <summary>
        /// La somma del tempo di immersione con il tempo di soste Decompressive
        /// </summary>
        public TimeSpan TotalTime { get; set; }

        public override string ToString()
        {
            string str = "----------------------------\n";
            str += string.Format("DiveTime: {0}\n", this.DiveTime);
            str += string.Format("DepthDmSw: {0}\n", this.DepthDmSw);
            str += string.Format("IdGasInUse: {0}\n", this.IdGasInUse);
            for (int i = 0; i < this.TissueValue.Count; i++)
            {
                str += string.Format("Tissue{0}: {1}\n", i, this.TissueValue.ElementAt(i).TissuePressure);
            }

            if (this.DeepStop != null && this.DeepStop.Count() > 0)
            {
                str += "Soste Deep: \n";
                foreach (StopDive stopdive in this.DeepStop)
                {
                    str += string.Format("{0}dmSw per {1}\n", stopdive.DepthDmSw, stopdive.StopTime);
                }
            }
                if (this.NDLTime > TimeSpan.Zero)
                {
                    str += string.Format("NDLTime: {0}\n", this.NDLTime);
                }
                else
                {
                    str += "Soste Deco: \n";
                    foreach (StopDive stopdive in this.DecoStop ?? Enumerable.Empty<StopDive>())
                    {
                        str += string.Format("{0}dmSw per {1}\n", stopdive.DepthDmSw, stopdive.StopTime);
                    }
                    str += string.Format("TotalTime: {0}\n", this.TotalTime);
                }

            return str;
        }
    }
}
