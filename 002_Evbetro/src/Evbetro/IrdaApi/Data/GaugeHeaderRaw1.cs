using System;
using System.Collections.Generic;
using System.Linq;
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Rappresentazione binaria dell'intestazione (i primi 40 bytes) del profilo Gauge, API V1-V3
    /// <pre>
    /// Byte 0-1   Id
    /// Byte 2-5   Indirizzo iniziale del profilo
    /// Byte 6-9   Indirizzo finale del profilo
    /// Byte 10-11 Numero campioni del profilo
    /// Byte 12-17 Inizio: anno (ushort), mese, giorno, ore, minuti
    /// Byte 18-19 Fine: ore, minuti
    /// Byte 20-21 Durata in secondi
    /// Byte 22-23 Autozero
    /// Byte 24-25 Profondità massima (dm)
    /// Byte 26-27 Profondità media (dm)
    /// Byte 28-29 Temperatura minima (short, decimi di °C)
    /// Byte 30    Max speed lvl
    /// Byte 31-34 Cronometro: ore (ushort), minuti, secondi
    /// Byte 35-37 Spare
    /// Byte 38-39 Crc
    /// </pre>
    /// Come GaugeHeaderRaw (38 byte, API V0) con due byte spare in più prima del Crc. Valori little endian.
    /// </summary>
    public class GaugeHeaderRaw1 : IHeaderRaw
    {
        /// <summary>
        /// Dimensione in byte di un Header, compreso il campo Header.Crc
        /// </summary>
        public const int GAUGE_HEADER_RAW_DIMENSION = 40;

        public int HeaderDimension { get { return GAUGE_HEADER_RAW_DIMENSION; } }

        public int Id
        { get; private set; }
        public uint ProfileStartAddress
        { get; private set; }
        public uint ProfileEndAddress
        { get; private set; }
        public int ProfileSampleNumber
        { get; private set; }
        public DateTime DateStart
        { get; private set; }
        public DateTime DateEnd
        { get; private set; }
        public TimeSpan DiveTime
        { get; private set; }
        public int Autozero
        { get; private set; }
        public int MaxDepth
        { get; private set; }
        public int AverageDepth
        { get; private set; }
        public float MinTemperature
        { get; private set; }
        public int MaxSpeedLvl
        { get; private set; }
        public TimeSpan LastChrono
        { get; private set; }
        public int Crc
        { get; private set; }

        public GaugeHeaderRaw1(IEnumerable<byte> buffer)
        {
            if (buffer.Count() != GAUGE_HEADER_RAW_DIMENSION)
                throw new HeaderFormatException();

            try
            {
                this.Id = buffer.LEndTo<ushort>(0);
                this.ProfileStartAddress = buffer.LEndTo<uint>(2);
                this.ProfileEndAddress = buffer.LEndTo<uint>(6);
                this.ProfileSampleNumber = buffer.LEndTo<ushort>(10);
                int year = buffer.LEndTo<ushort>(12);
                int month = buffer.LEndTo<byte>(14);
                int day = buffer.LEndTo<byte>(15);
                int hour = buffer.LEndTo<byte>(16);
                int minute = buffer.LEndTo<byte>(17);
                this.DateStart = new DateTime(year, month, day, hour, minute, 0);
                hour = buffer.LEndTo<byte>(18);
                minute = buffer.LEndTo<byte>(19);
                this.DateEnd = new DateTime(year, month, day, hour, minute, 0);
                if (DateEnd < DateStart)
                {
                    DateEnd = DateEnd.AddDays(1);
                }
                this.DiveTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(20));
                this.Autozero = buffer.LEndTo<ushort>(22);
                this.MaxDepth = buffer.LEndTo<ushort>(24);
                this.AverageDepth = buffer.LEndTo<ushort>(26);
                this.MinTemperature = buffer.LEndTo<short>(28) / 10.0F;
                this.MaxSpeedLvl = buffer.LEndTo<byte>(30);
                this.LastChrono = new TimeSpan(buffer.LEndTo<ushort>(31), buffer.LEndTo<byte>(33), buffer.LEndTo<byte>(34));
                //35-37 Spare
                this.Crc = buffer.LEndTo<ushort>(38);
            }
            catch (Exception)
            {
                throw new HeaderFormatException();
            }
        }
    }
}
