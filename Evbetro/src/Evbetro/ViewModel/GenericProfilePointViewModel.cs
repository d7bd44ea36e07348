/*
 * Holds one profile sample with depth kept as the raw DepthDmSw integer and temperature in
 * Celsius, and converts both on every read according to UmSystemPreference. The DiveTime setter
 * also rebuilds DiveTimeFormatDT, a clock time on today's date. Since conversion happens in the
 * getters, the order in which the constructor assigns its fields does not change the results.
 */
using Evbetro.Converter;
using Evbetro.Data;
using System;

namespace Evbetro.ViewModel
{
    /// <summary>
    /// Point di profile
    /// </summary>
    public class GenericProfilePointViewModel
    {
        /// <summary>
        /// Backing field for DiveTime; change it only through the setter so DiveTimeFormatDT stays
        /// in step.
        /// </summary>
        private TimeSpan _diveTime = new TimeSpan();
        /// <summary>
        /// Stays at the default DateTime until the DiveTime setter runs, which the constructor
        /// always does.
        /// </summary>
        private DateTime _diveTimeFormatDT = new DateTime();

        /// <summary>
        /// UM
        /// </summary>
        public UmSystemType UmSystemPreference { get; private set; }

        /// <summary>
        /// Depth DM
        /// </summary>
        public int DepthDmSw { get; private set; }

        /// <summary>
        /// Depth
        /// </summary>
        public float Depth
        {
            // Recomputed on each read from DepthDmSw, so a later unit change would be reflected;
            // any enum value other than the two handled throws.
            get
            {
                switch (UmSystemPreference)
                {
                    case UmSystemType.MetricSystem:
                        return DepthConverter.DmSWToMtSw(DepthDmSw);
                    case UmSystemType.ImperialSystem:
                        return DepthConverter.DmSWToFootSw(DepthDmSw);
                    default:
                        throw new NotImplementedException("UM non prevista");
                }
            }
        }

        /// <summary>
        /// Depth negative
        /// </summary>
        public float DepthNegative
        {
            // Same conversion as Depth with the sign flipped, so a positive stored depth reads
            // below zero.
            get
            {
                switch (UmSystemPreference)
                {
                    case UmSystemType.MetricSystem:
                        return DepthConverter.DmSWToMtSw(DepthDmSw) * -1;
                    case UmSystemType.ImperialSystem:
                        return DepthConverter.DmSWToFootSw(DepthDmSw) * -1;
                    default:
                        throw new NotImplementedException("UM non prevista");
                }
            }
        }

        /// <summary>
        /// Tempraratura in celsius
        /// </summary>
        public float TemperatureCelsius { get; private set; }

        /// <summary>
        /// Temperatura
        /// </summary>
        public float Temperature
        {
            // The metric case returns the stored Celsius value unchanged; only the imperial case
            // converts.
            get
            {
                switch (UmSystemPreference)
                {
                    case UmSystemType.MetricSystem:
                        return TemperatureCelsius;
                    case UmSystemType.ImperialSystem:
                        return TemperatureConverter.CelsiusToFahrenheit(TemperatureCelsius);
                    default:
                        throw new NotImplementedException("UM non prevista");
                }
            }
        }

        /// <summary>
        /// Dive time
        /// </summary>
        public TimeSpan DiveTime
        {
            get
            {
                return _diveTime;
            }
            set
            {
                _diveTime = value;
                // Only the Hours, Minutes and Seconds components are used, so whole days are
                // dropped: 00:42:30 becomes today at 00:42:30, and 1.02:00:00 becomes today at
                // 02:00:00. The date comes from DateTime.Now at the moment of assignment.
                _diveTimeFormatDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DiveTime.Hours, DiveTime.Minutes, DiveTime.Seconds);
            }
        }

        /// <summary>
        /// Dive time sulla data odierna
        /// </summary>
        public DateTime DiveTimeFormatDT
        {
            get
            {
                return _diveTimeFormatDT;
            }
        }

        /// <summary>
        /// ToolTip
        /// </summary>
        public string ToolTipText { get; set; } 
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="temperature"></param>
        /// <param name="diveTime"></param>
        /// <param name="umPreference"></param>
        public GenericProfilePointViewModel(int depth, float temperature, TimeSpan diveTime, UmSystemType umPreference) : this(depth, temperature, diveTime, umPreference, "")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="temperature"></param>
        /// <param name="diveTime"></param>
        /// <param name="umPreference"></param>
        /// <param name="toolTip"></param>
        public GenericProfilePointViewModel(int depth, float temperature, TimeSpan diveTime, UmSystemType umPreference, string toolTip)
        {
            // Depth stays in its raw integer unit; conversion is done only by the Depth and
            // DepthNegative getters.
            DepthDmSw = depth;
            TemperatureCelsius = temperature;
            // Assigned through the property, not the field, so DiveTimeFormatDT is filled in as
            // well.
            DiveTime = diveTime;
            UmSystemPreference = umPreference;
            // The four-argument constructor passes an empty string here.
            ToolTipText = toolTip;
        }
    }
}
