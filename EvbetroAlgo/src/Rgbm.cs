using System;

namespace Evbetro.Algo
{
    /// <summary>
    /// Correzione RGBM (folded) degli M-value dei 5 tessuti veloci.
    /// I fattori sono in virgola fissa, 256 = 1.0: M0eff = M0 * f + Ph * F, con F = 256 - f,
    /// cioè viene ridotta la sovrasaturazione ammessa sopra la pressione ambiente.
    /// La riduzione cresce con la profondità dell'immersione precedente (e con un profilo inverso,
    /// più profondo della precedente) e si smaltisce con l'intervallo di superficie.
    /// Senza immersione precedente non c'è riduzione (f = 256, F = 0).
    /// </summary>
    public class Rgbm
    {
        // Riduzione massima degli M-value per i tessuti 0-4
        private readonly double[] RiduzioneMax = { 0.35, 0.30, 0.25, 0.20, 0.15 };
        // Costante di tempo (minuti) dello smaltimento in superficie
        private const double TEMPO_SMALTIMENTO = 120;
        // Pressione (mbar) oltre la superficie a cui la riduzione è piena (30 m)
        private const double PRESSIONE_RIDUZIONE_PIENA = 3000;
        // Pressione atmosferica di riferimento (mbar)
        private const double PRESSIONE_SUPERFICIE = 1013;

        private double maxPressurePrevDive;
        private double maxPressureDive;
        private TimeSpan surfaceTime;

        /// <summary>
        /// Parametro RGBM del computer (0 = correzione disattivata)
        /// </summary>
        public int Rgbm_Enne { get; private set; }

        public Rgbm(double maxPressurePrevDive, TimeSpan surfaceTime, int rgbmEnne)
        {
            this.maxPressurePrevDive = maxPressurePrevDive;
            this.maxPressureDive = 0;
            this.surfaceTime = surfaceTime;
            this.Rgbm_Enne = rgbmEnne;
        }

        /// <summary>
        /// Aggiorna la pressione ambiente massima dell'immersione corrente
        /// </summary>
        public void Update(double ambientPressure)
        {
            if (ambientPressure > this.maxPressureDive)
                this.maxPressureDive = ambientPressure;
        }

        /// <summary>
        /// Fattore f del tessuto (256 = 1.0)
        /// </summary>
        public int Get_Rgbm_f(int tissue)
        {
            return 256 - (int)Math.Round(256 * this.Riduzione(tissue));
        }

        /// <summary>
        /// Fattore F del tessuto (256 = 1.0)
        /// </summary>
        public int Get_Rgbm_F(int tissue)
        {
            return 256 - this.Get_Rgbm_f(tissue);
        }

        private double Riduzione(int tissue)
        {
            if (this.maxPressurePrevDive <= 0 || tissue < 0 || tissue >= RiduzioneMax.Length)
                return 0;

            double profondita = (this.maxPressurePrevDive - PRESSIONE_SUPERFICIE
                + Math.Max(0, this.maxPressureDive - this.maxPressurePrevDive)) / PRESSIONE_RIDUZIONE_PIENA;
            profondita = Math.Min(1, Math.Max(0, profondita));
            double superficie = Math.Exp(-this.surfaceTime.TotalMinutes / TEMPO_SMALTIMENTO);

            return RiduzioneMax[tissue] * profondita * superficie;
        }
    }
}
