using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Raw Data del Binary Dump - header scuba di 90 byte dell'API V0
    /// <pre>
    /// Byte 0-1   Id
    /// Byte 2-5   Indirizzo iniziale del profilo
    /// Byte 6-9   Indirizzo finale del profilo
    /// Byte 10-11 Numero campioni del profilo
    /// Byte 12-17 Inizio: anno (ushort), mese, giorno, ore, minuti
    /// Byte 18-19 Fine: ore, minuti
    /// Byte 20-21 Durata in secondi
    /// Byte 22    Mode          Byte 23 StopMode     Byte 24 Altitude    Byte 25 SafetyFactor
    /// Byte 26    Gas1PPO2Max   Byte 27 Gas1O2Perc   Byte 28 Gas2PPO2Max Byte 29 Gas2O2Perc
    /// Byte 30-31 Autozero
    /// Byte 32    CnsStart      Byte 33 RgbnEnne     Byte 34 RgbnPMaxLastDive
    /// Byte 35-36 Intervallo di superficie (minuti)
    /// Byte 37-72 Tissue1..Tissue9 (uint32 ciascuno)
    /// Byte 73-74 MaxDepth (dm)  Byte 75-76 AverageDepth (dm)  Byte 77-78 MinTemperature (short, decimi di °C)
    /// Byte 79    MaxSpeedLvl   Byte 80 DecoDive     Byte 81 DecoStopTempViolation
    /// Byte 82    DecoStopViolation  Byte 83 MaxPPO2Violation  Byte 84 DeepStopEnable
    /// Byte 85    CnsEnd        Byte 86 StartSpeedFactorAlarmStatus  Byte 87 Reserved
    /// Byte 88-89 Crc
    /// </pre>
    /// Come ScubaHeaderRaw1 (92 byte) senza i due byte riservati 88-89. Valori little endian.
    /// </summary>
    public class ScubaHeaderRaw : IHeaderRaw
    {
        /// <summary>
        /// Dimensione
        /// </summary>
        public const int SCUBA_HEADER_RAW_DIMENSION = 90;

        /// <summary>
        /// Dimensione dell'header
        /// </summary>
        public int HeaderDimension
        {
            get
            {
                return SCUBA_HEADER_RAW_DIMENSION;
            }
        }

        public int Id { get; private set; }
        public UInt32 ProfileStartAddress { get; private set; }
        public UInt32 ProfileEndAddress { get; private set; }
        public int ProfileSampleNumber { get; private set; }
        public DateTime DateStart { get; private set; }
        public DateTime DateEnd { get; private set; }
        public TimeSpan DiveTime { get; private set; }
        public int Mode { get; private set; }
        public bool StopMode { get; private set; }
        public int Altitude { get; private set; }
        public int SafetyFactor { get; private set; }
        public int Gas1PPO2Max { get; private set; }
        public int Gas1O2Perc { get; private set; }
        public int Gas2PPO2Max { get; private set; }
        public int Gas2O2Perc { get; private set; }
        public int Autozero { get; private set; }
        public int CnsStart { get; private set; }
        public int RgbnEnne { get; private set; }
        public int RgbnPMaxLastDive { get; private set; }
        public TimeSpan SurfaceTime { get; private set; }
        public UInt32 Tissue1 { get; private set; }
        public UInt32 Tissue2 { get; private set; }
        public UInt32 Tissue3 { get; private set; }
        public UInt32 Tissue4 { get; private set; }
        public UInt32 Tissue5 { get; private set; }
        public UInt32 Tissue6 { get; private set; }
        public UInt32 Tissue7 { get; private set; }
        public UInt32 Tissue8 { get; private set; }
        public UInt32 Tissue9 { get; private set; }
        public int MaxDepth { get; private set; }
        public int AverageDepth { get; private set; }
        public float MinTemperature { get; private set; }
        public int MaxSpeedLvl { get; private set; }
        public bool DecoDive { get; private set; }
        public bool DecoStopTempViolation { get; private set; }
        public bool DecoStopViolation { get; private set; }
        public bool MaxPPO2Violation { get; private set; }
        public bool DeepStopEnable { get; private set; }
        public int CnsEnd { get; private set; }
        public bool StartSpeedFactorAlarmStatus { get; private set; }
        public int Crc { get; private set; }

        public ScubaHeaderRaw(IEnumerable<byte> buffer)
        {
            if (buffer.Count() != SCUBA_HEADER_RAW_DIMENSION)
            {
                throw new HeaderFormatException();
            }

            try
            {
                Id = buffer.LEndTo<ushort>(0);
                ProfileStartAddress = buffer.LEndTo<UInt32>(2);
                ProfileEndAddress = buffer.LEndTo<UInt32>(6);
                ProfileSampleNumber = buffer.LEndTo<UInt16>(10);
                int year = buffer.LEndTo<ushort>(12);
                int month = buffer.LEndTo<byte>(14);
                int day = buffer.LEndTo<byte>(15);
                int hour = buffer.LEndTo<byte>(16);
                int minutes = buffer.LEndTo<byte>(17);
                DateStart = new DateTime(year, month, day, hour, minutes, 0);
                hour = buffer.LEndTo<byte>(18);
                minutes = buffer.LEndTo<byte>(19);
                DateEnd = new DateTime(year, month, day, hour, minutes, 0);
                if (DateEnd < DateStart)
                {
                    // E' passata la mezzanotte
                    DateEnd = DateEnd.AddDays(1);
                }
                DiveTime = new TimeSpan(0, 0, buffer.LEndTo<UInt16>(20));

                Mode = buffer.LEndTo<byte>(22);
                StopMode = buffer.LEndTo<bool>(23);
                Altitude = buffer.LEndTo<byte>(24);
                SafetyFactor = buffer.LEndTo<byte>(25);
                Gas1PPO2Max = buffer.LEndTo<byte>(26);
                Gas1O2Perc = buffer.LEndTo<byte>(27);
                Gas2PPO2Max = buffer.LEndTo<byte>(28);
                Gas2O2Perc = buffer.LEndTo<byte>(29);
                Autozero = buffer.LEndTo<ushort>(30);
                CnsStart = buffer.LEndTo<byte>(32);
                RgbnEnne = buffer.LEndTo<byte>(33);
                RgbnPMaxLastDive = buffer.LEndTo<byte>(34);
                SurfaceTime = new TimeSpan(0, buffer.LEndTo<ushort>(35), 0);

                Tissue1 = buffer.LEndTo<UInt32>(37);
                Tissue2 = buffer.LEndTo<UInt32>(41);
                Tissue3 = buffer.LEndTo<UInt32>(45);
                Tissue4 = buffer.LEndTo<UInt32>(49);
                Tissue5 = buffer.LEndTo<UInt32>(53);
                Tissue6 = buffer.LEndTo<UInt32>(57);
                Tissue7 = buffer.LEndTo<UInt32>(61);
                Tissue8 = buffer.LEndTo<UInt32>(65);
                Tissue9 = buffer.LEndTo<UInt32>(69);

                MaxDepth = buffer.LEndTo<UInt16>(73);
                AverageDepth = buffer.LEndTo<UInt16>(75);
                MinTemperature = buffer.LEndTo<Int16>(77) / 10f; //10 == 1°C
                MaxSpeedLvl = buffer.LEndTo<byte>(79);
                DecoDive = buffer.LEndTo<bool>(80);
                DecoStopTempViolation = buffer.LEndTo<bool>(81);
                DecoStopViolation = buffer.LEndTo<bool>(82);
                MaxPPO2Violation = buffer.LEndTo<bool>(83);
                DeepStopEnable = buffer.LEndTo<bool>(84);
                CnsEnd = buffer.LEndTo<byte>(85);
                StartSpeedFactorAlarmStatus = buffer.LEndTo<bool>(86);
                //Byte 87 -> Reserved

                //Byte 88-89 -> CRC16
                Crc = buffer.LEndTo<UInt16>(88);
            }
            catch (Exception)
            {
                throw new HeaderFormatException();
            }
        }
    }
}
