using System;
using Evbetro.Algo.Converter;

namespace Evbetro.Algo
{
    /// <summary>
    /// Sosta (profonda o decompressiva)
    /// </summary>
    public class StopDive
    {
        /// <summary>
        /// Crea la sosta con la profondità nell'unità di misura indicata (dm se metrico, piedi se imperiale)
        /// </summary>
        public StopDive(AlgoUmSystemType um, int depth, TimeSpan stopTime, StopType type)
        {
            if (um == AlgoUmSystemType.ImperialSystem)
            {
                this.DepthFootSw = depth;
                this.DepthDmSw = DepthConverter.FootSwToDmSW(depth);
            }
            else
            {
                this.DepthDmSw = depth;
                this.DepthFootSw = DepthConverter.DmSWToFootSw(depth);
            }
            this.StopTime = stopTime;
            this.Type = type;
        }

        /// <summary>
        /// Profondità in decimetri
        /// </summary>
        public int DepthDmSw { get; private set; }
        /// <summary>
        /// Profondità in metri
        /// </summary>
        public float DepthMtSw { get { return this.DepthDmSw / 10f; } }
        /// <summary>
        /// Profondità in piedi
        /// </summary>
        public int DepthFootSw { get; private set; }
        /// <summary>
        /// Durata della sosta
        /// </summary>
        public TimeSpan StopTime { get; set; }
        /// <summary>
        /// Tipo di sosta
        /// </summary>
        public StopType Type { get; private set; }
    }
}
