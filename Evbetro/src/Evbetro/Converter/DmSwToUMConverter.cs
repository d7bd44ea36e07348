using System;
using Evbetro.Data;

namespace Evbetro.Converter
{
    /// <summary>
    /// Converte una profondità in decimetri nell'unità del PC (metri o piedi, un decimale)
    /// </summary>
    public class DmSwToUMConverter
    {
        private static DmSwToUMConverter _instance;
        private readonly UmSystemType _um = (UmSystemType)Globals.ApplicationPreference.mnUM;

        public static DmSwToUMConverter Instance
        {
            get { return _instance ?? (_instance = new DmSwToUMConverter()); }
        }

        /// <summary>Da chiamare quando cambia l'unità di misura del PC</summary>
        public static void Reset()
        {
            _instance = null;
        }

        public object Convert(object value, object parameter)
        {
            double dm = System.Convert.ToDouble(value);
            // One foot is 3.048 dm, so 100 dm gives 32.8 ft, or 10.0 m in metric.
            return Math.Round(_um == UmSystemType.ImperialSystem ? dm / 3.048 : dm / 10, 1);
        }
    }
}
