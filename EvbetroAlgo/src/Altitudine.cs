namespace Evbetro.Algo
{
    /// <summary>
    /// Classe che calcola gli split della zona di immersione in base al livello di Altitudine dichiarato
    /// </summary>
    public static class Altitudine
    {
        #region Costanti

        /// <summary>
        /// Pressione parziale di N2 a livello mare
        /// </summary>
        public const double PressioneN2Lvl0 = 800.25;
        /// <summary>
        /// Pressione parziale di N2 a livello 1
        /// </summary>
        public const double PressioneN2Lvl1 = 687.125;
        /// <summary>
        /// Pressione parziale di N2 a livello 2
        /// </summary>
        public const double PressioneN2Lvl2 = 612.937;
        /// <summary>
        /// Pressione parziale di N2 a livello 3
        /// </summary>
        public const double PressioneN2Lvl3 = 526.312;
        /// <summary>
        /// Pressione atmosferica a livello mare
        /// </summary>
        public const double PressioneAtmLvl0 = 1013.0;
        /// <summary>
        /// Pressione atmosferica a livello 1
        /// </summary>
        public const double PressioneAtmLvl1 = 869.812;
        /// <summary>
        /// Pressione atmosferica a livello 2
        /// </summary>
        public const double PressioneAtmLvl2 = 775.875;
        /// <summary>
        /// Pressione atmosferica a livello 3
        /// </summary>
        public const double PressioneAtmLvl3 = 666.187;
        /// <summary>
        /// alpha a livello mare
        /// </summary>
        public const double AlphaLvl0 = 1;
        /// <summary>
        /// alpha a livello 1
        /// </summary>
        public const double AlphaLvl1 = 0.858642578125;
        /// <summary>
        /// alpha a livello 2
        /// </summary>
        public const double AlphaLvl2 = 0.76593017578125;
        /// <summary>
        /// alpha a livello 3
        /// </summary>
        public const double AlphaLvl3 = 0.65765380859375;
        #endregion

        #region Metodi

        /// <summary>
        /// Restituisce il valore di ppN2 in base al livello di altitudine corrente
        /// </summary>
        /// <param name="livello">Livello di altitudine corrente</param>
        /// <returns>pressione parziale di N2</returns>
        public static double Get_Algo_phN2(LvlAltitude livello)
        {
            // Each N2 value is about 79% of the atmospheric pressure for the same level, e.g.
            // 1013.0 × 0.79 ≈ 800.25, so change both constants of a level together.
            switch (livello)
            {
                case LvlAltitude.Level0:
                    return PressioneN2Lvl0;
                case LvlAltitude.Level1:
                    return PressioneN2Lvl1;
                case LvlAltitude.Level2:
                    return PressioneN2Lvl2;
                case LvlAltitude.Level3:
                    return PressioneN2Lvl3;
                default:
                    // A level without a case is rejected here rather than mapped to a neighbouring
                    // level.
                    throw new AlgoException("Livello di altitudine non previsto");
            }
        }

        /// <summary>
        /// Restituisce il valore di Pressione atmosferica in base al livello di altitudine corrente
        /// </summary>
        /// <param name="livello">Livello di altitudine corrente</param>
        /// <returns>Pressione atmosferica</returns>
        public static double Get_Algo_ph(LvlAltitude livello)
        {
            // A new LvlAltitude value needs a case in all three switches, otherwise the two
            // pressure lookups throw for it.
            switch (livello)
            {
                case LvlAltitude.Level0:
                    return PressioneAtmLvl0;
                case LvlAltitude.Level1:
                    return PressioneAtmLvl1;
                case LvlAltitude.Level2:
                    return PressioneAtmLvl2;
                case LvlAltitude.Level3:
                    return PressioneAtmLvl3;
                default:
                    throw new AlgoException("Livello di altitudine non previsto");
            }
        }

        /// <summary>
        /// Restituisce il valore di 'alpha' in base al livello di altitudine corrente
        /// </summary>
        /// <param name="livello">Livello di altitudine corrente</param>
        /// <returns>valore di alpha</returns>
        public static double Algo_alpha(LvlAltitude livello)
        {
            // Alpha is about the level's atmospheric pressure over the sea level value, e.g.
            // 869.812 / 1013.0 ≈ 0.8586 for Level1, which is why Level0 is exactly 1.
            switch (livello)
            {
                case LvlAltitude.Level0:
                    return AlphaLvl0;
                case LvlAltitude.Level1:
                    return AlphaLvl1;
                case LvlAltitude.Level2:
                    return AlphaLvl2;
                case LvlAltitude.Level3:
                    return AlphaLvl3;
                // Unlike the two pressure lookups, a level without a case does not throw here but
                // gets the Level3 alpha, the smallest value.
                default:
                    return AlphaLvl3;
            }
        }
        #endregion
    }
}
