/*
 * Converts integer decimetre depths into metres locally, and into feet through
 * Evbetro.Algo.Converter.DepthConverter.
 */
namespace Evbetro.Converter
{
    /// <summary>
    /// Conversioni di profondità da decimetri
    /// </summary>
    public static class DepthConverter
    {
        public static float DmSWToMtSw(int depthDmSw)
        {
            // Float division keeps the tenths: 125 dm gives 12.5.
            return depthDmSw / 10f;
        }

        public static float DmSWToFootSw(int depthDmSw)
        {
            return Evbetro.Algo.Converter.DepthConverter.DmSWToFootSw(depthDmSw);
        }
    }
}
