// Stand-in del computer subacqueo Evbetro: il contenuto della sua memoria (letto dal file JSON) e la codifica
// delle immersioni negli header e nei frame della versione API in uso (IrdaApiV0..V3 e le classi IrdaApi.Data).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DiveComputer
{
    /// <summary>
    /// Il dispositivo come lo descrive il file JSON, più le impostazioni che il PC può cambiare.
    /// </summary>
    public class Dispositivo
    {
        public uint SerialNumber;
        public byte Model;
        public ushort Firmware;
        public string Units = "metric";
        public string TimeFormat = "24h";
        public DateTime Clock;
        public List<Immersione> Dives = new List<Immersione>();

        // Impostazioni in memoria: 0 metrico / 255 imperiale, 0 = 24h / 255 = 12h
        public byte Unita, Formato;
        // Indice del logbook (record da 23 byte) e immersioni codificate per Id
        public byte[] Indice;
        public Dictionary<int, byte[]> Log = new Dictionary<int, byte[]>();
        public int Api;

        private Stopwatch orologio = Stopwatch.StartNew();

        /// <summary>
        /// Ora del dispositivo: parte da Clock e va avanti
        /// </summary>
        public DateTime Ora
        {
            get { return Clock + orologio.Elapsed; }
            set { Clock = value; orologio.Restart(); }
        }

        /// <summary>
        /// Prepara impostazioni, indice e immersioni codificate
        /// </summary>
        public void Prepara()
        {
            Unita = (byte)(Units == "imperial" ? 255 : 0);
            Formato = (byte)(TimeFormat == "12h" ? 255 : 0);
            Api = Codifica.Versione(Firmware);
            var indice = new List<byte>();
            uint indirizzo = 0;
            for (int i = 0; i < Dives.Count; i++)
            {
                byte[] log = Codifica.Immersione(Dives[i], i + 1, Api, ref indirizzo);
                Log[i + 1] = log;
                indice.AddRange(log.Take(22));
                indice.Add((byte)Array.IndexOf(Codifica.Tipi, Dives[i].Type));
            }
            Indice = indice.ToArray();
        }
    }

    /// <summary>
    /// Un'immersione: air, nitrox e gauge hanno i campioni, free i tuffi della sessione
    /// </summary>
    public class Immersione
    {
        public string Type;
        public DateTime Start;
        /// <summary>[profondità dm, temperatura °C] oppure [dm, °C, gas 0..2]: il gas resta finché non cambia</summary>
        public List<double[]> Samples;
        public List<Tuffo> Dives;
        public List<Gas> Gases;
        public int Altitude, SafetyFactor, RgbmN, PMaxPrev, SurfaceTime, Cns;
        public bool DeepStop;
        /// <summary>Tensioni di N2 dei 9 tessuti in mbar (l'header le tiene x 16, x 16 x 2^14 in V0-V1: IrdaApiV0/V1 dividono per 2^14)</summary>
        public double[] Tissues = new double[9];
    }

    /// <summary>
    /// Un tuffo di una sessione free: i campioni e i secondi di superficie che lo seguono
    /// </summary>
    public class Tuffo
    {
        public List<double[]> Samples;
        public int Surface;
    }

    public class Gas
    {
        public int O2 = 21;
        public double PpO2 = 1.4;
    }

    /// <summary>
    /// Le misure di un'immersione che finiscono nell'header
    /// </summary>
    class Misure
    {
        public int Id, Api, Frames, Durata, Max, Media, MinT, Tuffi, Superficie, Fondo, Migliore;
        public uint Indirizzo;
        public DateTime Inizio, Fine;
    }

    static class Codifica
    {
        /// <summary>Tipi nell'ordine di HeaderRawType: Air 0, Ean 1, Free 2, Gauge 3</summary>
        public static readonly string[] Tipi = { "air", "nitrox", "free", "gauge" };

        // Dimensione dell'header per tipo e per versione V0..V3 (Take(...) in IrdaApiV0..V3)
        static readonly int[][] Dimensioni = { new[] { 90, 92, 92, 92 }, new[] { 90, 92, 92, 92 }, new[] { 34, 38, 38, 38 }, new[] { 38, 40, 40, 40 } };

        // Secondi di un campione (FrameRawTo*ProfilePoints): scuba e gauge 5, free 2
        static readonly int[] Passo = { 5, 5, 2, 5 };

        // Versione API dal firmware (Globals.DeviceCompatibilityList, V3 da 900): primo firmware minimo raggiunto.
        // Le coppie firmware/modello fuori lista il PC non le scarica, quindi il modello non serve.
        static readonly int[][] Versioni = { new[] { 900, 3 }, new[] { 200, 3 }, new[] { 170, 2 }, new[] { 166, 1 }, new[] { 161, 0 }, new[] { 0, 3 } };

        public static int Versione(int firmware)
        {
            return Versioni.First(v => firmware >= v[0])[1];
        }

        static readonly int[] Tutti = { 0, 1, 2, 3 }, Scuba = { 0, 1 }, Free = { 2 }, Gauge = { 3 };

        // Campi non nulli degli header: tipi, versione minima, posizione, byte, valore (little endian)
        static readonly List<(int[] Tipi, int Api, int Pos, int Len, Func<Immersione, Misure, long> Val)> Campi =
            new List<(int[], int, int, int, Func<Immersione, Misure, long>)>
        {
            (Tutti, 0, 0, 2, (d, m) => m.Id),
            (Tutti, 0, 2, 4, (d, m) => m.Indirizzo),
            (Tutti, 0, 6, 4, (d, m) => m.Indirizzo + 2 * m.Frames),
            (Tutti, 0, 10, 2, (d, m) => m.Frames),
            (Tutti, 0, 12, 2, (d, m) => m.Inizio.Year),
            (Tutti, 0, 14, 1, (d, m) => m.Inizio.Month),
            (Tutti, 0, 15, 1, (d, m) => m.Inizio.Day),
            (Tutti, 0, 16, 1, (d, m) => m.Inizio.Hour),
            (Tutti, 0, 17, 1, (d, m) => m.Inizio.Minute),
            (Tutti, 0, 18, 1, (d, m) => m.Fine.Hour),
            (Tutti, 0, 19, 1, (d, m) => m.Fine.Minute),
            (Tutti, 0, 20, 2, (d, m) => m.Durata),
            (Scuba, 0, 22, 1, (d, m) => d.Type == "nitrox" ? 1 : 0),
            (Scuba, 0, 24, 1, (d, m) => d.Altitude),
            (Scuba, 0, 25, 1, (d, m) => d.SafetyFactor),
            (Scuba, 0, 26, 1, (d, m) => PpO2(d, 0)),
            (Scuba, 0, 27, 1, (d, m) => O2(d, 0)),
            (Scuba, 0, 28, 1, (d, m) => PpO2(d, 1)),
            (Scuba, 0, 29, 1, (d, m) => O2(d, 1)),
            (Scuba, 0, 32, 1, (d, m) => d.Cns),
            (Scuba, 0, 33, 1, (d, m) => d.RgbmN),
            (Scuba, 0, 34, 1, (d, m) => d.PMaxPrev),
            (Scuba, 0, 35, 2, (d, m) => d.SurfaceTime),
            (Scuba, 0, 73, 2, (d, m) => m.Max),
            (Scuba, 0, 75, 2, (d, m) => m.Media),
            (Scuba, 0, 77, 2, (d, m) => m.MinT),
            (Scuba, 0, 84, 1, (d, m) => d.DeepStop ? 1 : 0),
            (Scuba, 3, 87, 1, (d, m) => PpO2(d, 2)),
            (Scuba, 3, 88, 1, (d, m) => O2(d, 2)),
            (Free, 0, 22, 1, (d, m) => m.Tuffi),
            (Free, 0, 23, 2, (d, m) => m.Max),
            (Free, 0, 25, 2, (d, m) => m.MinT),
            (Free, 0, 27, 2, (d, m) => m.Superficie),
            (Free, 0, 29, 2, (d, m) => m.Fondo),
            (Free, 1, 31, 2, (d, m) => m.Migliore),
            (Gauge, 0, 24, 2, (d, m) => m.Max),
            (Gauge, 0, 26, 2, (d, m) => m.Media),
            (Gauge, 0, 28, 2, (d, m) => m.MinT),
        };

        static Codifica()
        {
            for (int i = 0; i < 9; i++)
            {
                int t = i;
                Campi.Add((Scuba, 0, 37 + 4 * t, 4, (d, m) => (long)Math.Round(d.Tissues[t] * 16 * (m.Api < 2 ? 16384 : 1))));
            }
        }

        static Gas G(Immersione d, int i)
        {
            return d.Gases != null ? d.Gases.ElementAtOrDefault(i) : i == 0 ? new Gas() : null;
        }

        static long O2(Immersione d, int i) { Gas g = G(d, i); return g == null ? 0 : g.O2; }

        static long PpO2(Immersione d, int i) { Gas g = G(d, i); return g == null ? 0 : (long)Math.Round(g.PpO2 * 10); }

        /// <summary>
        /// Header della versione seguito dai frame a 2 byte: temperatura quando cambia, poi un frame di profondità
        /// per campione (scuba/gauge con il gas, free), nelle sessioni free un frame di superficie fra i tuffi
        /// </summary>
        public static byte[] Immersione(Immersione d, int id, int api, ref uint indirizzo)
        {
            int tipo = Array.IndexOf(Tipi, d.Type);
            if (tipo < 0)
                throw new FormatException("tipo di immersione sconosciuto: " + d.Type);
            if (d.Gases != null && d.Gases.Count > (api == 3 ? 3 : 2))
                throw new FormatException("l'header V" + api + " tiene " + (api == 3 ? 3 : 2) + " gas (immersione " + id + ")");
            int gasMax = d.Gases == null ? 0 : d.Gases.Count - 1;
            List<Tuffo> tuffi = tipo == 2 ? d.Dives : new List<Tuffo> { new Tuffo { Samples = d.Samples } };

            var frames = new List<ushort>();
            int? t = null;
            int gas = 0;
            for (int k = 0; k < tuffi.Count; k++)
            {
                for (int s = k > 0 ? tuffi[k - 1].Surface : 0; s > 0; s -= 0x3FFF)
                    frames.Add((ushort)(Math.Min(s, 0x3FFF) << 2 | 2));
                foreach (double[] c in tuffi[k].Samples)
                {
                    int dt = (int)Math.Round(c[1] * 10);
                    if (dt != t)
                        frames.Add((ushort)(Math.Abs(dt) << 2 | 3 | (dt < 0 ? 0x8000 : 0)));
                    t = dt;
                    if (c.Length > 2)
                        gas = (int)c[2];
                    if (c[0] < 0 || c[0] > 0x7FF || gas > gasMax)
                        throw new FormatException("campione fuori scala nell'immersione " + id);
                    frames.Add((ushort)((int)c[0] << 2 | (tipo == 2 ? 1 : gas << 13)));
                }
            }

            var campioni = tuffi.SelectMany(x => x.Samples).ToList();
            var m = new Misure
            {
                Id = id,
                Api = api,
                Indirizzo = indirizzo,
                Frames = frames.Count,
                Inizio = d.Start,
                Tuffi = tuffi.Count,
                Fondo = campioni.Count * Passo[tipo],
                Superficie = tuffi.Take(tuffi.Count - 1).Sum(x => x.Surface),
                Migliore = tuffi.Max(x => x.Samples.Count) * Passo[tipo],
                Max = (int)campioni.Max(c => c[0]),
                Media = (int)campioni.Average(c => c[0]),
                MinT = (int)Math.Round(campioni.Min(c => c[1]) * 10),
            };
            m.Durata = m.Fondo + m.Superficie;
            m.Fine = m.Inizio.AddSeconds(m.Durata);
            indirizzo += (uint)(2 * frames.Count);

            var header = new byte[Dimensioni[tipo][api]];
            foreach (var f in Campi.Where(f => f.Tipi.Contains(tipo) && api >= f.Api))
                Scrivi(header, f.Pos, f.Len, f.Val(d, m));
            Scrivi(header, header.Length - 2, 2, Protocollo.Crc16(header.Take(header.Length - 2)));
            return header.Concat(frames.SelectMany(f => BitConverter.GetBytes(f))).ToArray();
        }

        static void Scrivi(byte[] b, int pos, int len, long v)
        {
            for (int i = 0; i < len; i++)
                b[pos + i] = (byte)(v >> 8 * i);
        }
    }
}
