namespace Evbetro.Algo
{
    /// <summary>
    /// Classe che gestisce le miscele di gas usate in immmersione
    /// </summary>
    public class MixGas
    {
        /// <summary>
        /// Percentuale di O2 in aria
        /// </summary>
        public const int PERCENT_O2_AIR = 21;

        int percentageO2;    //percentuale di O2
        int percentageN2;     //percentuale di N2

        #region Costruttori
        public MixGas()
        {
            // The default mix is air: 21% O2, which sets N2 to 79.
            this.PercentageO2 = PERCENT_O2_AIR;
            this.MaxPPO2 = 1.4f;
        }

        public MixGas(int o2Percent, float ppO2Max)
        {
            this.PercentageO2 = o2Percent;
            this.MaxPPO2 = ppO2Max;
        }
        #endregion

        /// <summary>
        /// Percentuale di O2 nella miscela
        /// </summary>
        public int PercentageO2
        {
            get { return this.percentageO2; }
            set
            {
                // O2 and N2 always add up to 100, since setting either one overwrites the other;
                // there is no range check, so an O2 of 120 gives an N2 of -20.
                this.percentageO2 = value;
                this.percentageN2 = 100 - value;
            }
        }
        /// <summary>
        /// Percentuale di N2 nella miscela
        /// </summary>
        public int PercentageN2
        {
            get { return this.percentageN2; }
            set
            {
                this.percentageN2 = value;
                this.percentageO2 = 100 - value;
            }
        }
        /// <summary>
        /// Pressione parziale massima ammessa per la miscela
        /// </summary>
        public float MaxPPO2 { get; set; }
        /// <summary>
        /// Profondita massima dove si può utilizzare la miscela
        /// </summary>
        public float MaxDepthDmSW { get { return 0f; } }


        public MixGas Copy()
        {
            // Going through the constructor recomputes N2 from O2, so the copy keeps the total of
            // 100.
            return new MixGas(this.PercentageO2, this.MaxPPO2);
        }

    }
}
