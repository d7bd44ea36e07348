using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.Algo
{
    /// <summary>
    /// Classe che gestisce i 9 tessuti dell'algoritmo (legge di Haldane)
    /// </summary>
    public class TissueManager
    {
        /// <summary>
        /// Tempi di emisaturazione in minuti, dal tessuto più veloce al più lento (stesso ordine di AlgoManager.M0).
        /// Serie a 9 compartimenti dei tempi di emisaturazione ZH-L (Bühlmann), raddoppio fino a 40' e passo di 40' oltre.
        /// </summary>
        private readonly double[] HalfTimes = { 5, 10, 20, 40, 80, 120, 160, 200, 240 };

        /// <summary>
        /// Crea i 9 tessuti con le pressioni di N2 iniziali
        /// </summary>
        public ICollection<Tissue> GetNewTissues(ICollection<double> startPressureN2)
        {
            return startPressureN2.Take(HalfTimes.Length).Select(p => new Tissue() { TissuePressure = p }).ToList();
        }

        /// <summary>
        /// Aggiorna i tessuti dopo un tempo passato alla pressione parziale di N2 indicata:
        /// P += (ppN2 - P) * (1 - 2^(-t/T))
        /// </summary>
        public void Update(ICollection<Tissue> tissues, TimeSpan time, double ppN2)
        {
            int i = 0;
            foreach (Tissue tissue in tissues)
            {
                double k = 1 - Math.Pow(2, -time.TotalMinutes / HalfTimes[i]);
                tissue.TissuePressure += (ppN2 - tissue.TissuePressure) * k;
                i++;
            }
        }

        /// <summary>
        /// Copia profonda dei tessuti
        /// </summary>
        public ICollection<Tissue> Copy(ICollection<Tissue> tissues)
        {
            return tissues.Select(t => new Tissue() { TissuePressure = t.TissuePressure }).ToList();
        }
    }
}
