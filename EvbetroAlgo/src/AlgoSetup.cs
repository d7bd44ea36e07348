using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.Algo
{
    /// <summary>
    /// Classe per contenere i dati di setup di AlgoManager
    /// </summary>
    public class AlgoSetup
    {
        LvlAltitude _altitude;
        /// <summary>
        /// Unità di misura
        /// </summary>
        public AlgoUmSystemType UmSystem { get; set; }
        /// <summary>
        /// Tempo in superficie
        /// </summary>
        public TimeSpan SurfaceTime { get; set; }
        /// <summary>
        /// Altitudine
        /// </summary>
        public LvlAltitude Altitude 
        {
            get {return _altitude; }
            // Setting Altitude replaces StartPressureN2 with 9 copies of the altitude's ppN2, so
            // custom start pressures must be assigned after it. The count of 9 matches
            // AlgoManager's per-tissue tables.
            set { 
                _altitude = value;
                this.StartPressureN2.Clear();
                for (int i = 0; i < 9; i++)
                {
                    this.StartPressureN2.Add(Altitudine.Get_Algo_phN2(_altitude));
                }   
                
            }
        }
        /// <summary>
        /// Fattore di sicurezza dell'alogoritmo
        /// </summary>
        public LvlSafetyFactor SafetyFactor { get; set; }
        /// <summary>
        /// Indica il tempo in cui il tessuto fisiologico viene saturato
        /// </summary>
        public int Rgbm_Enne { get; set; }
        /// <summary>
        /// Pressione parziale massima calcolata nelle immersioni precedenti
        /// </summary>
        public double MaxPressurePrevDive { get; set; }
        /// <summary>
        /// Livello di O2 tossico nel sangue
        /// </summary>
        public int CNSStart { get; set; }
        /// <summary>
        /// Valori di ppN2 da impostare su tutti i tessuti all'avvio dell'algoritmo
        /// </summary>
        public ICollection<double> StartPressureN2 { get; set; }
        /// <summary>
        /// Attiva o Disattiva il calcolo del DeepStop
        /// </summary>
        public bool DeepStopEnabled { get; set; }
        /// <summary>
        /// Miscele di gas disponibili
        /// </summary>
        public ICollection<MixGas> GasMixAviable { get; set; }
        /// <summary>
        /// Attiva o disattiva la penalizzazione di velocità del SF
        /// </summary>
        public bool SpeedFactorPenalization { get; set; }

        /// <summary>
        /// GasMixAviable starts empty, but AlgoManager needs at least one gas, and gas 0 becomes
        /// the initial gas in use.
        /// </summary>
        public AlgoSetup()
        {
            // Must be created before Altitude is assigned, because the setter fills this list.
            this.StartPressureN2 = new List<double>();
            this.UmSystem = AlgoUmSystemType.MetricSystem;
            this.SurfaceTime = new TimeSpan(24, 0, 0);
            this.Altitude = LvlAltitude.Level0;
            this.SafetyFactor = LvlSafetyFactor.Level0;
            this.Rgbm_Enne = 0;
            this.MaxPressurePrevDive = 0;
            this.DeepStopEnabled = false;
            this.CNSStart = 0;
            this.GasMixAviable = new List<MixGas>();
            this.SpeedFactorPenalization = false;
        }


        public bool Validation(out string errorMessage)
        {
            errorMessage = "";

            return true;
        }




        /// <summary>
        /// Multi-line dump of the settings, with one line per start pressure and one per gas.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            str += string.Format("UmSystem: {0}\n", this.UmSystem);
            str += string.Format("Altitude: {0}\n", this.Altitude);
            str += string.Format("SafetyFactor: {0}\n", this.SafetyFactor);
            str += string.Format("DeepStopEnabled: {0}\n", this.DeepStopEnabled);
            str += string.Format("CNSStart: {0}\n", this.CNSStart);
            str += string.Format("SpeedFactorPenalization: {0}\n", this.SpeedFactorPenalization);
            str += string.Format("Rgbm_Enne: {0}\n", this.Rgbm_Enne);
            str += string.Format("SurfaceTime: {0}\n", this.SurfaceTime);
            str += string.Format("MaxPressurePrevDive: {0}\n", this.MaxPressurePrevDive);
            for (int i = 0; i < this.StartPressureN2.Count; i++)
            {
                str += string.Format("Tissue{0}: {1}\n", i, this.StartPressureN2.ElementAt(i));
            }

            for (int i = 0; i < this.GasMixAviable.Count; i++)
            {
                str += string.Format("Gas{0}: O2% {1}, PPO2 {2}\n", i, this.GasMixAviable.ElementAt(i).PercentageO2, this.GasMixAviable.ElementAt(i).MaxPPO2);
            }
            
            return str;
        }
    }
}
