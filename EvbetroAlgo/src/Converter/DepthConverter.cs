using System;

namespace Evbetro.Algo.Converter
{
    /// <summary>
    /// Conversioni di profondità
    /// </summary>
    public static class DepthConverter
    {
        private const double DM_PER_FOOT = 3.048;

        public static int DmSWToFootSw(int depthDmSw)
        {
            return (int)Math.Round(depthDmSw / DM_PER_FOOT);
        }

        public static int FootSwToDmSW(int depthFootSw)
        {
            return (int)Math.Round(depthFootSw * DM_PER_FOOT);
        }
    }
}
