/*
 * Tracks nitrogen loading over a dive from a stream of samples and derives the decompression plan
 * from it. The constructor fixes the settings, the starting tissue pressures and the RGBM helper.
 * Each AlgoUpdate call then covers one time slice in a fixed order: select the gas, recompute
 * ambient and N2 pressure, load the tissues, update RGBM, and recompute deco level, no-deco time,
 * deco stops and deep stops. Later steps read what earlier ones wrote, so DecoLevel must be
 * current before the NDL and stop steps run. The deep stop totals and status persist across calls,
 * and GetStatus returns a snapshot built from copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evbetro.Algo.Converter;

namespace Evbetro.Algo
{
    /// <summary>
    /// Classe per calcolare nuovi dati per parametri algoritmici
    /// </summary>
    public class AlgoManager
    {
        // -----COSTANTI-------------------
    #region Costanti
        private readonly double[] Sf_tab = { 1.0, 0.95501708984375, 0.9000244140625 };
        /// <summary>
        /// Safety factor multipliers, indexed by the integer value of SafetyFactor, so that value
        /// must fall in 0..2. The reduced row replaces the normal one when SpeedFactorPenalization
        /// is on; both rows end at the same value.
        /// </summary>
        private readonly double[] Sf_tab_Reduced = { 0.9775390625, 0.9412841796875, 0.9000244140625 };
        /// <summary>
        /// Base limit per tissue, one entry per tissue in the same order as Tissues. Get_MStar
        /// indexes it up to Tissues.Count - 1, so the tissue collection can hold at most nine
        /// entries.
        /// </summary>
        private readonly double[] M0 = { 3594.69, 2951.19, 2451.25, 1974.06, 1616.69, 1401.81, 1284, 1248, 1240 };
        /// <summary>
        /// Amount added to a tissue limit for each deco level, so that M* = M0eff + level ×
        /// DeltaMeff. The last tissue adds nothing, so its limit does not move with the level.
        /// </summary>
        private readonly double[] DeltaMjh = { 731.69, 637.19, 541.69, 509.56, 398.42, 365.31, 353.37, 337.56, 0 };
        /// <summary>
        /// Stop depth in dmSw for each deco level, where index 0 means no stop. Level 1 is 30 dm
        /// and level 8 is 240 dm, so DecoLevel can index this array directly.
        /// </summary>
        private readonly int[] DecoStopDepthDmSw = { 0, 30, 60, 90, 120, 150, 180, 210, 240 };
        /// <summary>
        /// The same stops in feet with the same indexes, used only when building stops for the
        /// imperial system.
        /// </summary>
        private readonly int[] DecoStopDepthFootSw = { 0, 10, 20, 30, 40, 50, 60, 70, 80 };

        //costante di conversione da mm/H2O a Bar per il calcolo della Media Logaritmi
        private const double K_DMSW_TO_BAR = 0.009765625;
        //Numero massimo di valori di tappa per decompressione
        private const int DECOLEVEL_MAX = 8;
        // Profondità per calcolo deepstop
        private const int DEEPSTOP_CALCULATION_ENABLING_DEPTH = 180;
        // Numero degli Stop per Deepstop
        private const int DEEPSTOP_NUMBER = 3;
        // Profondità in cui la tappa ridotta di Deepstop rimane a 1 minuto
        private const int DEEPSTOP_DEPTH_SHORT_DURATION = 330;
        // Profondità minima di Deepstop
        private const int DEEPSTOP_MINIMUM_DEPTH = 90;
        // Range di espansione verso l'alto del Deepstop
        private const int DEEPSTOP_RANGE_DEFINE_MAX = 30;
        // Range di espansione verso il basso del Deepstop
        private const int DEEPSTOP_RANGE_DEFINE_MIN = 10;
        // Range di espansione verso l'alto del Deepstop In-Stop
        private const int DEEPSTOP_RANGE_INSTOP_MAX = 10;
        // Range di espansione verso il basso del Deepstop In-Stop
        private const int DEEPSTOP_RANGE_INSTOP_MIN = 10;
        // NDL in cui il calcolo di deepstop termina
        private const int DEEPSTOP_ENABLING_NDL = 3;

        // Velocità massima di risalita
        private const float speedMax = 1.5f;
        // tempo di sicurezza da 5 metri alla superficie
        private const int safetyStopDuration = 180;
    #endregion

        // -----IMPOSTAZIONI ALGORITMO---------------
        private double algo_pa;        //Pressione Ambiente (DepthDmSw + Altitude)
        /// <summary>
        /// N2 partial pressure breathed at the current depth with the current gas. It is the value
        /// the tissues are loaded toward in each update and in the NDL look-ahead.
        /// </summary>
        private double algo_paN2;      //Pressione Atmosferica N2

        /// <summary>
        /// On/Off deepstop
        /// </summary>
        public bool DeepStopEnabled { get; private set; }
        /// <summary>
        /// Unità di misura
        /// </summary>
        public AlgoUmSystemType UmSystem { get; private set; }
        /// <summary>
        /// Altitude dive zone
        /// </summary>
        public LvlAltitude LevelAltitude { get; private set; }
        /// <summary>
        /// Safety factor dell'algo 3 Undici
        /// </summary>
        public LvlSafetyFactor SafetyFactor { get; private set; }
        /// <summary>
        /// Penalizzazione configurazione
        /// </summary>
        public bool SpeedFactorPenalization { get; private set; }

            //Lista di miscele Congigurate
        public ICollection<MixGas> GasMixAviable { get; private set; }

        // -----ELEMENTI DEL CALCOLO---------

        public TimeSpan DiveTime { get; private set; }            //Tempo immersione
        /// <summary>
        /// Depth in dmSw from the most recent AlgoUpdate; it starts at 0.
        /// </summary>
        public int DepthDmSw { get; private set; }                // Profondità immersione
        public ICollection<Tissue> Tissues { get; private set; }  //Tessuti


        /// <summary>
        /// Stays zero while DecoLevel is above 0; otherwise it holds whole minutes from 1 to 99.
        /// </summary>
        public TimeSpan NDLTime { get; private set; }              //No Decopression Limit
        /// <summary>
        /// Index into DecoStopDepthDmSw, from 0 (no deco) to DECOLEVEL_MAX; it changes by at most
        /// one per update.
        /// </summary>
        public int DecoLevel { get; private set; }                 //Livello Decompressivo
        /// <summary>
        /// Rebuilt on every update, deepest stop first.
        /// </summary>
        public List<StopDive> DecoStop { get; private set; }       //Lista delle soste decompressive
        /// <summary>
        /// Ordered deepest first; the head entry is the stop currently being approached or timed.
        /// </summary>
        public List<StopDive> DeepStop { get; private set; }       //Lista delle soste profonde
        /// <summary>
        /// Starts in Calculation, moves to Define or Execution once stops exist, and ends at Off
        /// when the last deep stop is removed or completed.
        /// </summary>
        private DeepStopStatus deepStopStatus = DeepStopStatus.Calculation;      //Stato di calcolo deepstop
        /// <summary>
        /// Running sum of depth × seconds over the samples deeper than
        /// DEEPSTOP_CALCULATION_ENABLING_DEPTH. Divided by deepStopTempoTotale, it gives the
        /// average depth.
        /// </summary>
        private int deepStopProfonditaDmSWTotale = 0;
        private TimeSpan deepStopTempoTotale = new TimeSpan();

        public int CNS { get; private set; }                      //Tossic O2
        /// <summary>
        /// Position of the selected gas in GasMixAviable, not a field of the gas itself.
        /// </summary>
        public int IdGasInUse { get; private set; }               //Gas usato dall'utente, Id dalla lista GasMixAviable
        public MixGas GasInUse { get; private set; }              //Miscela di gas selezionato (dove IdMix = GasInUse)

        /// <summary>
        /// Istanza che gestisce i tissue
        /// </summary>
        private TissueManager tissueManager = new TissueManager();
        /// <summary>
        /// Istanza che gestisce i calcoli del Rbgm
        /// </summary>
        private Rgbm rgbm;


    //***************************************************************************
    //                          GESTIONE METODI
    //***************************************************************************

        #region COSTRUTTORI
        /// <summary>
        /// Costruttore di default, inizializza i dati dell'algoritmo
        /// </summary>
        /// <param name="setup"></param>
        public AlgoManager(AlgoSetup setup)
        {
            // Filled by Validation with the reason for rejection, which becomes the message of the
            // exception below.
            string errore = "";
            // Validation runs before any field is set, so a rejected setup leaves no partly built
            // instance.
            if (setup.Validation(out errore))
            {
                this.DiveTime = new TimeSpan(0);
                this.UmSystem = setup.UmSystem;
                this.LevelAltitude = setup.Altitude;
                this.SafetyFactor = setup.SafetyFactor;
                this.DeepStopEnabled = setup.DeepStopEnabled;
                this.GasMixAviable = setup.GasMixAviable;
                // The first configured mix is the default gas; an empty GasMixAviable makes First
                // throw, so at least one gas is required.
                this.GasInUse = GasMixAviable.First();
                this.SpeedFactorPenalization = setup.SpeedFactorPenalization;

                // Each tissue starts at the matching StartPressureN2 value. Setting
                // AlgoSetup.Altitude fills nine equal values for the chosen altitude.
                this.Tissues = tissueManager.GetNewTissues(setup.StartPressureN2);
                // RGBM state is built from the previous dive's peak pressure and the surface
                // interval, and is fed the ambient pressure on each update.
                this.rgbm = new Rgbm(setup.MaxPressurePrevDive, setup.SurfaceTime, setup.Rgbm_Enne);

                this.DecoStop = new List<StopDive>();
                this.DeepStop = new List<StopDive>();
                this.DepthDmSw = 0;

                // Computes algo_pa and algo_paN2 at depth 0 with the default gas, so both hold
                // values before the first update.
                this.PartialPressureUpdate();
            }
            else
            {
                // Raised with the Validation message and the parameter name "setup".
                throw new ArgumentException(errore, "setup");
            }

        }
        #endregion

        /// <summary>
        /// Funzione che ciclicamente effettua i calcoli dell'algoritmo Undici
        /// </summary>
        /// <param name="time"></param>
        /// <param name="depth"></param>
        /// <param name="idGas"></param>
        /// <returns>AlgoData con i dati ottenuti</returns>
        public AlgoStatus AlgoUpdate(TimeSpan time, int depth, int idGas)
        {
            // ElementAtOrDefault gives null for any index outside the collection, negative ones
            // included, so a bad id becomes the ArgumentException below and no state is changed.
            MixGas gas = this.GasMixAviable.ElementAtOrDefault(idGas);
            if (gas == null)
                throw new ArgumentException(string.Format("Id gas {0} non previsto", idGas));

            this.IdGasInUse = idGas;
            this.GasInUse = gas;

            // Depth and gas must both be stored before PartialPressureUpdate, because DmSwToPPN2
            // reads GasInUse and the ambient pressure reads DepthDmSw.
            this.DepthDmSw = depth;
            this.PartialPressureUpdate();

            // Update timings
            this.DiveTime += time;
            // The whole slice is loaded at the new depth's N2 pressure, so shorter slices follow
            // depth changes more closely. After this, DecoLevel is updated first because the NDL
            // and deco stop steps read it. Deep stops come last because they read NDLTime and
            // DecoStop.
            this.tissueManager.Update(this.Tissues, time, this.algo_paN2);

            // Update Rgbm
            this.rgbm.Update(this.algo_pa);

            // Update decoLevel
            this.DecoLevelUpdate();

            // Update NDLTime
            this.NDLTimeUpdate();

            // Update DecoStop
            this.DecoStopUpdate();

            // Update DeepStop
            if (this.DeepStopEnabled)
                this.DeepStopUpdate(time, depth);

            // Returns a snapshot, so later updates do not alter what the caller received.
            return this.GetStatus();
        }

        /// <summary>
        /// Builds new TimeSpans, a copied gas, new stop lists and copied tissues. TotalTime is
        /// whole seconds from TotalTimeCalculation.
        /// </summary>
        public AlgoStatus GetStatus()
        {
            return new AlgoStatus()
            {
                DiveTime = new TimeSpan(this.DiveTime.Ticks),
                DepthDmSw = this.DepthDmSw,
                IdGasInUse = this.IdGasInUse,
                GasInUse = this.GasInUse.Copy(),
                DecoStop = DecoStop.ToList(),
                DeepStop = DeepStop.ToList(),
                NDLTime = new TimeSpan(this.NDLTime.Ticks),
                TissueValue = tissueManager.Copy(this.Tissues),
                TotalTime = new TimeSpan(0, 0, this.TotalTimeCalculation())
            };
        }

        /// <summary>
        /// Produces a comma-separated record: dive seconds, depth, deco level, NDL minutes, then
        /// depth and minutes of the first deco stop and of the first deep stop. The per-gas text
        /// follows.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            //salvo dati necessari a DivingLoggerAPI
            str = DiveTime.TotalSeconds.ToString();
            str = str + "," + DepthDmSw;
            str = str + "," + DecoLevel;
            //evitare str += new String( ....... perchè si perdono i decimali
            str = str + "," + NDLTime.TotalMinutes.ToString();

            // Without a deco stop the two fields are written as "0,0", so the record keeps the
            // same field count.
            if (DecoStop.Count > 0)
            {
                str += "," + DecoStop.First().DepthDmSw;
                str += "," + DecoStop.First().StopTime.TotalMinutes;
            }
            else
            {
                str += ",0,0";
            }

            //Dati su DeepStop
            if (DeepStop.Count > 0)
            {
                // Same rule as the deco fields: the head of the list is written, or "0,0" when the
                // list is empty.
                str += "," + DeepStop.First().DepthDmSw;
                str += "," + DeepStop.First().StopTime.TotalMinutes;
            }
            else
            {
                str += ",0,0";
            }

            // Appends one "Gas n: O2:p" entry per configured mix, in list order.
            for (int x = 0; x < this.GasMixAviable.Count; x++)
            {
                str += string.Format("Gas {0}: O2:{1}", x, this.GasMixAviable.ElementAt(x).PercentageO2);
            }

            return str;
        }

    //***************************************************************************
    //                      METODI PRIVATI DEI CALCOLI
    //***************************************************************************
        #region Gestione pressione parziale
        /// <summary>
        /// Calcolo la pressione parziale di N2 in base alla profondità in DMH2O
        /// </summary>
        /// <param name="depth"></param>
        /// <returns>Pressione parziale di N2</returns>
        private double DmSwToPPN2(int depth)
        {
            // Depth in dm times 10 is added to the surface pressure for the altitude level, giving
            // the same units. At 300 dm and Level0: 3000 + 1013 = 4013. For air at 79% N2 the
            // result is 4013 / 100 × 79 ≈ 3170.27.
            double p = depth * 10 + Altitudine.Get_Algo_ph(LevelAltitude);
            if (this.GasInUse.PercentageO2 > MixGas.PERCENT_O2_AIR)
            {
                return p / 100 * (this.GasInUse.PercentageN2 + 1);
            }
            return p / 100 * this.GasInUse.PercentageN2;
        }
        /// <summary>
        /// Calcola i dati per la profondià corrente
        /// </summary>
        private void PartialPressureUpdate()
        {
            // Ambient pressure on the same scale as in DmSwToPPN2; it is passed to rgbm.Update.
            this.algo_pa = this.DepthDmSw * 10 + Altitudine.Get_Algo_ph(this.LevelAltitude);
            this.algo_paN2 = this.DmSwToPPN2(this.DepthDmSw);
        }
        #endregion

        #region Calcolo Pressioni su variabili ambientali

        private double Get_M0effe(int tissueNumber)
        {
            // The RGBM correction applies only when Rgbm_Enne is non-zero, and only to tissues
            // 0..4; all other cases use the plain altitude-scaled limit.
            if (rgbm.Rgbm_Enne != 0)
            {
                if (tissueNumber < 5)
                {
                    double Rgbm_f = rgbm.Get_Rgbm_f(tissueNumber) / 256d;
                    double Rgbm_F = rgbm.Get_Rgbm_F(tissueNumber) / 256d;
                    // f and F are fixed point values divided by 256. f scales the base limit, and
                    // F adds a share of the surface pressure for the altitude level.
                    return (this.Get_M0jh(tissueNumber) * Rgbm_f) + (Altitudine.Get_Algo_ph(this.LevelAltitude) * Rgbm_F);
                }
                else
                    return this.Get_M0jh(tissueNumber);
            }
            else
                return this.Get_M0jh(tissueNumber);
        }

        private double Get_DeltaMeffe(int tissueNumber)
        {
            if (rgbm.Rgbm_Enne != 0)
            {
                if (tissueNumber < 5)
                {
                    double Rgbm_f = rgbm.Get_Rgbm_f(tissueNumber) / 256d;
                    double Rgbm_F = rgbm.Get_Rgbm_F(tissueNumber) / 256d;
                    // As in Get_M0effe, f scales the per-level increment and F adds a fixed term.
                    // Tissues 5 and up keep the plain DeltaMjh.
                    return (this.Get_DeltaMjh(tissueNumber) * Rgbm_f) + (Rgbm_F * 0.29296875d);
                }
                else
                    return this.Get_DeltaMjh(tissueNumber);
            }
            else
                return this.Get_DeltaMjh(tissueNumber);
        }

        /// <summary>
        /// Scales the base limit by the safety factor row, the altitude alpha and a fixed
        /// multiplier. For tissue 0, table index 0 at Level0: 3594.69 × 1.0 × 1 × 0.99993896484375
        /// ≈ 3594.47.
        /// </summary>
        private double Get_M0jh(int tissueNumber)
        {
            double Sf = 0;
            if (SpeedFactorPenalization)    //Penalizzazione
                Sf = M0[tissueNumber] * Sf_tab_Reduced[(int)SafetyFactor];
            else
                Sf = M0[tissueNumber] * Sf_tab[(int)SafetyFactor];

            return Sf * Altitudine.Algo_alpha(this.LevelAltitude) * 0.99993896484375d;
        }
        private double Get_DeltaMjh(int tissueNumber)
        {
            return this.DeltaMjh[tissueNumber];
        }
        /// <summary>
        /// Limit per tissue at a given deco level. With no RGBM, tissue 0 at level 1 gives 3594.47
        /// + 731.69 ≈ 4326.16; a tissue above its value forces the next level.
        /// </summary>
        private double[] Get_MStar(int decoLevel)
        {
            double[] mstar = new double[Tissues.Count];
            for (int i = 0; i < this.Tissues.Count; i++)
            {
                mstar[i] = this.Get_M0effe(i) + (decoLevel * this.Get_DeltaMeffe(i));
            }

            return mstar;
        }
        #endregion

        #region Calcolo Soste (Immersione, NDL, Deco)
        /// <summary>
        /// Calcolo del tempo minimo per raggiungere la prima sosta
        /// </summary>
        /// <returns>TimeSpan di sicurezza per raggiungere la sosta Profonda</returns>
        private TimeSpan TimeToFirstStop()
        {
            // Time to ascend from the current depth to the stop of the current level at speedMax
            // dm per second, with the seconds truncated. From 300 dm to the level 1 stop at 30 dm:
            // 270 / 1.5 = 180 s. At or above the stop depth the time is zero.
            TimeSpan time;
            if (this.DepthDmSw > this.DecoStopDepthDmSw[this.DecoLevel])
            {
                int seconds = (int)((this.DepthDmSw - this.DecoStopDepthDmSw[this.DecoLevel]) / speedMax);
                time = new TimeSpan(0, 0, seconds);
            }
            else
            {
                time = new TimeSpan(0);
            }
            return time;
        }

        /// <summary>
        /// Compares the depth with D, the depth of the head deep stop. Between D+10 and D+30 (both
        /// exclusive) the status is Define. Going back to D+30 or deeper during Execution also
        /// gives Define. Between D-10 and D+10 the status is Execution. Shallower than D-10, the
        /// stop is dropped. With D = 150: 170 gives Define, 155 gives Execution, 135 drops the
        /// stop.
        /// </summary>
        private void DeepStopUpdate(TimeSpan time, int depth)
        {
            int stopCount = this.DeepStop.Count;
            for (int i = 0; i < stopCount; i++)
            {//DeepStop condition

                if (depth < this.DeepStop.First().DepthDmSw + DEEPSTOP_RANGE_DEFINE_MAX
                    && depth > this.DeepStop.First().DepthDmSw + DEEPSTOP_RANGE_DEFINE_MIN)
                {
                    this.deepStopStatus = DeepStopStatus.Define;
                }
                else if (this.deepStopStatus == DeepStopStatus.Execution
                    && depth >= this.DeepStop.First().DepthDmSw + DEEPSTOP_RANGE_DEFINE_MAX)
                {//ridisceso sotto il range di definizione: la tappa non è più in esecuzione
                    this.deepStopStatus = DeepStopStatus.Define;
                }
                else if (depth < this.DeepStop.First().DepthDmSw + DEEPSTOP_RANGE_INSTOP_MIN
                    && depth > this.DeepStop.First().DepthDmSw - DEEPSTOP_RANGE_INSTOP_MAX)
                {
                    this.deepStopStatus = DeepStopStatus.Execution;
                }
                else if (depth < this.DeepStop.First().DepthDmSw - DEEPSTOP_RANGE_INSTOP_MAX)
                {
                    this.DeepStop = this.DeepStop.Skip(1).ToList();
                    if (this.DeepStop.Count > 0)
                    {
                        this.deepStopStatus = DeepStopStatus.Define;
                    }
                    else
                    {
                        this.deepStopStatus = DeepStopStatus.Off;
                    }
                }
            }

            switch (this.deepStopStatus)
            {
                case DeepStopStatus.Calculation:
                    // Only samples deeper than 180 dm count toward the average. Each adds depth ×
                    // seconds truncated to an int, together with its duration.
                    if (depth > DEEPSTOP_CALCULATION_ENABLING_DEPTH)//Deepstop depth
                    {
                        this.deepStopProfonditaDmSWTotale += (int)(depth * time.TotalSeconds);
                        this.deepStopTempoTotale += time;
                        // Stops are computed once the no-deco time is down to 3 minutes or less.
                        // Each such call clears the list and rebuilds it from the current average.
                        if (this.NDLTime.TotalMinutes <= DEEPSTOP_ENABLING_NDL)//evita tappe minime alla fine del calcolo
                            this.DeepStopCalculation();
                    }
                    break;
                case DeepStopStatus.Execution:
                    // The head stop's remaining time counts down only in Execution. When it
                    // reaches zero the stop is removed, and Off follows the last one.
                    this.DeepStop.First().StopTime -= time;
                    if (this.DeepStop.First().StopTime.TotalSeconds <= 0)
                    {
                        this.DeepStop = this.DeepStop.Skip(1).ToList();
                        if (this.DeepStop.Count == 0)
                            this.deepStopStatus = DeepStopStatus.Off;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds up to DEEPSTOP_NUMBER stops, each halfway between the previous one (the average
        /// depth for the first) and the first deco stop, or the surface if there is none. The list
        /// stops growing at the first depth below 90 dm. With a 300 dm average and a first deco
        /// stop at 30 dm: 165, then 97, then 63, which ends the list, so there are two stops.
        /// Without deco the stops are 150, then 75, so there is one.
        /// </summary>
        private void DeepStopCalculation()
        {
            int stopDepthDmSw = 0;
            this.DeepStop.Clear();

            TimeSpan stopTime;
            int profonditaMediaDmSw = (int)(this.deepStopProfonditaDmSWTotale / this.deepStopTempoTotale.TotalSeconds);
            for (int i = 0; i < DEEPSTOP_NUMBER; i++)
            {
                if (this.DecoStop.Count > 0)
                {
                    if (i == 0)
                    {
                        stopDepthDmSw = (profonditaMediaDmSw + this.DecoStop.First().DepthDmSw) / 2;
                    }
                    else
                    {
                        stopDepthDmSw = (this.DeepStop[i - 1].DepthDmSw + this.DecoStop.First().DepthDmSw) / 2;
                    }
                }
                else
                {
                    if (i == 0)
                    {
                        stopDepthDmSw = profonditaMediaDmSw / 2;
                    }
                    else
                    {
                        stopDepthDmSw = this.DeepStop[i - 1].DepthDmSw / 2;
                    }
                }

                if (stopDepthDmSw < DEEPSTOP_MINIMUM_DEPTH)
                {
                    break;
                }
                // A stop lasts 1 minute when there is no deco obligation or when it is 330 dm or
                // deeper; otherwise it lasts 2 minutes.
                if (this.DecoLevel == 0 || stopDepthDmSw >= DEEPSTOP_DEPTH_SHORT_DURATION)
                {
                    stopTime = new TimeSpan(0, 1, 0);
                }
                else
                {
                    stopTime = new TimeSpan(0, 2, 0);
                }
                if (this.UmSystem == AlgoUmSystemType.MetricSystem)
                {
                    this.DeepStop.Add(new StopDive(
                        AlgoUmSystemType.MetricSystem,
                        stopDepthDmSw,
                        stopTime,
                        StopType.Deep
                        ));
                }
                else
                {
                    // Imperial stops store their depth converted to feet through DepthConverter.
                    // The next iteration reads that stored value as the previous depth.
                    this.DeepStop.Add(new StopDive(
                        AlgoUmSystemType.ImperialSystem,
                        DepthConverter.DmSWToFootSw(stopDepthDmSw),
                        stopTime,
                        StopType.Deep
                        ));
                }
            }
        }


        /// <summary>
        /// Funzione che calcola le soste decompressive
        /// </summary>
        private void DecoStopUpdate()
        {
            // Simulates the ascent on a copy of the tissues. The ascent to the current level's
            // stop is loaded at the mean of the current and stop N2 pressures. Each stop is then
            // held in 1-minute steps until every tissue except the last is at or under M* for the
            // next shallower level. With no deco, or above the current stop depth, the list is
            // left empty.
            List<StopDive> stops = new List<StopDive>();
            double[] mStar = new double[this.Tissues.Count - 1];
            if (DecoLevel == 0)
            {
                this.DecoStop.Clear();
            }
            else if (DecoLevel > 0 && this.DepthDmSw >= this.DecoStopDepthDmSw[DecoLevel])
            {
                ICollection<Tissue> tisLocal;
                TimeSpan stopTime;

                tisLocal = this.tissueManager.Copy(this.Tissues);
                double PPn2 = (this.algo_paN2 + this.DmSwToPPN2(DecoStopDepthDmSw[DecoLevel])) / 2;
                TimeSpan timeToFirstStop = this.TimeToFirstStop();
                this.tissueManager.Update(tisLocal, timeToFirstStop, PPn2);

                // Goes from the deepest stop to the shallowest. At level 2: i=0 holds 60 dm
                // against level 1 limits, and i=1 holds 30 dm against level 0 limits.
                for (int i = 0; i < DecoLevel; i++)
                {
                    stopTime = TimeSpan.Zero;
                    // The arrays are sized Tissues.Count - 1, so the last tissue is never checked
                    // for stop clearance.
                    for (int j = 0; j < this.Tissues.Count - 1; j++)
                    {
                        mStar[j] = this.Get_M0effe(j) + ((DecoLevel - i - 1) * this.Get_DeltaMeffe(j));
                    }

                    bool tissueOvermStar = true;
                    // The do-while gives every stop at least one minute. The loop ends only when
                    // no checked tissue exceeds its limit.
                    do
                    {
                        this.tissueManager.Update(tisLocal, TimeSpan.FromMinutes(1), DmSwToPPN2(DecoStopDepthDmSw[DecoLevel - i]));
                        stopTime = stopTime.Add(TimeSpan.FromMinutes(1));
                        for (int k = 0; k < this.Tissues.Count - 1; k++)
                        {
                            if (tisLocal.ElementAt(k).TissuePressure > mStar[k])
                            {
                                tissueOvermStar = true;
                                break;
                            }
                            else
                            {
                                tissueOvermStar = false;
                            }
                        }
                    } while (tissueOvermStar);

                    if (this.UmSystem == AlgoUmSystemType.MetricSystem)
                    {
                        stops.Add(new StopDive(
                            AlgoUmSystemType.MetricSystem,
                            DecoStopDepthDmSw[DecoLevel - i],
                            stopTime,
                            StopType.Decompressive
                            ));
                    }
                    else
                    {
                        stops.Add(new StopDive(
                            AlgoUmSystemType.ImperialSystem,
                            DecoStopDepthFootSw[DecoLevel - i],
                            stopTime,
                            StopType.Decompressive
                            ));
                    }
                }
            }
            
            // Replaces the list outright, so callers holding the old list still see the previous
            // plan.
            this.DecoStop = stops;
        }

        /// <summary>
        /// Funzione che calcola il decoLevel, confrontando la pressione ambiente a mStar
        /// </summary>
        private void DecoLevelUpdate()
        {
            // Raises the level by one if any tissue exceeds M* at the current level, and throws
            // AlgoException past DECOLEVEL_MAX. Otherwise it lowers the level by one only if every
            // tissue fits under M* one level shallower. A jump of several levels therefore takes
            // several updates.
            double[] mStar;
            int tempDecoLevel = this.DecoLevel;
            bool nextDecoLevel = false;
            bool prevDecoLevel = false;
            mStar = this.Get_MStar(tempDecoLevel);

            for (int i = 0; i < this.Tissues.Count; i++)
            {
                if (this.Tissues.ElementAt(i).TissuePressure > mStar[i])
                {
                    if (tempDecoLevel < DECOLEVEL_MAX)
                    {
                        tempDecoLevel++;
                    }
                    else
                    {
                        throw new AlgoException("Superato il numero massimo di tappe decompressive");
                    }
                    nextDecoLevel = true;
                    break;
                }
            }

            // Only tried when the level did not rise; at level 0 there is nothing to lower.
            if (!nextDecoLevel && this.DecoLevel > 0)
            {
                mStar = this.Get_MStar(tempDecoLevel - 1);
                for (int i = 0; i < this.Tissues.Count; i++)
                {
                    if (this.Tissues.ElementAt(i).TissuePressure > mStar[i])
                    {
                        prevDecoLevel = false;
                        break;
                    }
                    else
                    {
                        prevDecoLevel = true;
                    }
                }
                if (prevDecoLevel)
                {
                    tempDecoLevel--;
                }
            }

            this.DecoLevel = tempDecoLevel;
        }

        /// <summary>
        /// Funzione che calcola l'NDLTime, aumenta di 1 minuto, confronta la pressione ambiente a mStar
        /// </summary>
        private void NDLTimeUpdate()
        {
            TimeSpan tempNDLTime;
            tempNDLTime = new TimeSpan(0);
            // The no-deco limit is always checked against level 0 limits, whatever the current
            // level is.
            double[] mStar = this.Get_MStar(0);

            bool m0BellowmStar = true;
            if (this.DecoLevel == 0)
            {
                // Loads a copy at the current N2 pressure minute by minute and counts the minutes
                // before any tissue passes its limit. The live tissues are not changed.
                ICollection<Tissue> tisLocal = this.tissueManager.Copy(this.Tissues);
                while (m0BellowmStar)
                {
                    this.tissueManager.Update(tisLocal, new TimeSpan(0, 1, 0), this.algo_paN2);
                    for (int i = 0; i < tisLocal.Count; i++)
                    {
                        if (tisLocal.ElementAt(i).TissuePressure > mStar[i])
                        {
                            m0BellowmStar = false;
                            break;
                        }
                    }
                    if (m0BellowmStar)
                    {
                        tempNDLTime = tempNDLTime.Add(new TimeSpan(0, 1, 0));
                        // Caps the look-ahead at 99 minutes, which also ends the loop when the
                        // tissues never reach their limits.
                        if (tempNDLTime.TotalMinutes >= 99)
                        {
                            m0BellowmStar = false;
                        }
                    }
                }
                // At level 0 a result of zero becomes 1 minute, so zero NDL only ever means a deco
                // obligation.
                if (tempNDLTime.TotalMinutes == 0)
                {
                    tempNDLTime = tempNDLTime.Add(new TimeSpan(0, 1, 0));
                }
            }
            this.NDLTime = tempNDLTime;
        }


        //=-----------------------------------------------------------------------------------


        /// <summary>
        /// Metodo che ritorna il tempo totale dell'immersione dal fondo fino al riaffiolarmento
        /// </summary>
        /// <returns></returns>
        private int TotalTimeCalculation()
        {
            // Estimated seconds to the surface: direct ascent at speedMax, all remaining deep and
            // deco stop times, and a fixed safety stop, rounded up. At 300 dm with deco stops of 3
            // and 2 minutes: 200 + 300 + 180 = 680 s.
            double totalTimeSeconds = 0.0;
            // The ascent is taken from the current depth straight to the surface at 1.5 dm per
            // second; time spent moving between stops is not added.
            totalTimeSeconds += this.DepthDmSw / speedMax;
            foreach (StopDive stop in this.DeepStop)
            {
                totalTimeSeconds += stop.StopTime.TotalSeconds;
            }
            foreach (StopDive stop in this.DecoStop)
            {
                totalTimeSeconds += stop.StopTime.TotalSeconds;
            }
            // Adds safetyStopDuration (180 s) on every call, even when both stop lists are empty.
            totalTimeSeconds += safetyStopDuration;   //aggiunta tempo di 3 minuti di safety stop

            // Rounded up so a fractional ascent time such as 33.3 s counts as 34 s before
            // GetStatus builds the TimeSpan.
            return (int)Math.Ceiling(totalTimeSeconds);
        }
        #endregion
    }
}
