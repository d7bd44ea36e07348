using System;
using Evbetro.Data;

namespace Evbetro.Converter
{
    /// <summary>
    /// Converte una temperatura in gradi Celsius nell'unità del PC (°C o °F, un decimale)
    /// </summary>
    public class CelsiusToUMConverter
    {
        private static CelsiusToUMConverter _instance;
        /// <summary>
        /// The unit is read once when the instance is created. Reset makes the next Instance read
        /// it again.
        /// </summary>
        private readonly UmSystemType _um = (UmSystemType)Globals.ApplicationPreference.mnUM;

        public static CelsiusToUMConverter Instance
        {
            get { return _instance ?? (_instance = new CelsiusToUMConverter()); }
        }

        /// <summary>Da chiamare quando cambia l'unità di misura del PC</summary>
        public static void Reset()
        {
            _instance = null;
        }

        public object Convert(object value, object parameter)
        {
            float celsius = System.Convert.ToSingle(value);
            // For example, 20 °C gives 68.0 °F.
            return Math.Round(_um == UmSystemType.ImperialSystem ? TemperatureConverter.CelsiusToFahrenheit(celsius) : celsius, 1);
        }
    }
}
