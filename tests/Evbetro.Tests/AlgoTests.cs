/*
 * Drives AlgoManager directly, with no engine or database, using only a new setup and a run of
 * fixed-depth updates. Each test reads the AlgoStatus returned by the last update and compares
 * no-deco time, deco and deep stops, and total time across depths, durations and settings.
 * Immersione can be called again on the same manager to lengthen a dive, so the state carries over
 * between calls.
 */
using System;
using System.Linq;
using Evbetro.Algo;
using Xunit;

namespace Evbetro.Tests
{
    // L'algoritmo guidato come lo guida GraficoManager: un AlgoSetup, poi AlgoUpdate ogni 5 secondi
    public class AlgoTests
    {
        /// <summary>
        /// Sea-level setup with a single gas mix; only the safety factor and deep stops change
        /// between tests.
        /// </summary>
        private static AlgoManager Nuovo(LvlSafetyFactor sf = LvlSafetyFactor.Level0, bool deepStop = false)
        {
            var setup = new AlgoSetup { Altitude = LvlAltitude.Level0, SafetyFactor = sf, DeepStopEnabled = deepStop };
            setup.GasMixAviable.Add(new MixGas(21, 1.4f));
            return new AlgoManager(setup);
        }

        /// <summary>
        /// Keeps one depth in decimetres for the given minutes: 12 updates of 5 s make a minute, so
        /// 5 minutes means 60 calls. With zero minutes it returns GetStatus unchanged.
        /// </summary>
        private static AlgoStatus Immersione(AlgoManager algo, int profonditaDm, int minuti)
        {
            AlgoStatus stato = algo.GetStatus();
            for (int i = 0; i < minuti * 12; i++)
                stato = algo.AlgoUpdate(TimeSpan.FromSeconds(5), profonditaDm, 0);
            return stato;
        }

        [Fact]
        public void ImmersioneBreveSenzaDecoConNdlCheCala()
        {
            AlgoManager algo = Nuovo();
            AlgoStatus dopo5 = Immersione(algo, 200, 5);
            // Same manager as dopo5, so this state is after 15 minutes in total, not 10.
            AlgoStatus dopo15 = Immersione(algo, 200, 10);
            // A new manager, so the 30 m dive starts from unloaded tissues and compares fairly
            // with dopo5.
            AlgoStatus profondo = Immersione(Nuovo(), 300, 5);

            Assert.Empty(dopo15.DecoStop);
            Assert.True(dopo15.NDLTime > TimeSpan.Zero);
            Assert.True(dopo15.NDLTime < dopo5.NDLTime);
            Assert.True(profondo.NDLTime < dopo5.NDLTime);
            // risalita da 20 m a 1,5 dm/s più i 3 minuti di sicurezza
            Assert.Equal(314, dopo15.TotalTime.TotalSeconds);
        }

        [Fact]
        public void ImmersioneLungaEProfondaConTappe()
        {
            AlgoStatus stato = Immersione(Nuovo(), 400, 40);
            var tappe = stato.DecoStop.ToList();

            Assert.True(tappe.Count > 1);
            // Stops must come deepest first: the list equals itself sorted by descending depth.
            Assert.Equal(tappe.OrderByDescending(t => t.DepthDmSw).Select(t => t.DepthDmSw), tappe.Select(t => t.DepthDmSw));
            Assert.All(tappe, t => Assert.True(t.StopTime > TimeSpan.Zero));
            Assert.True(stato.TotalTime.TotalSeconds > tappe.Sum(t => t.StopTime.TotalSeconds));
            // NextStop is the deepest stop, the first one met on the way up.
            Assert.Equal(tappe[0].DepthDmSw, stato.NextStop.DepthDmSw);
            // A status that holds only the tissue values still produces the deco-stop section in
            // its text.
            Assert.Contains("Soste Deco", new AlgoStatus { TissueValue = stato.TissueValue }.ToString());
        }

        [Fact]
        public void SosteProfondeSoloSeAbilitate()
        {
            Assert.NotEmpty(Immersione(Nuovo(deepStop: true), 350, 20).DeepStop);
            Assert.Empty(Immersione(Nuovo(), 350, 20).DeepStop);

            // ridisceso durante la tappa profonda: la tappa resta da fare
            AlgoManager algo = Nuovo(deepStop: true);
            StopDive tappa = Immersione(algo, 350, 20).DeepStop.First();
            TimeSpan tempo = tappa.StopTime;
            // 10 s spent at the stop depth should count towards the deep stop.
            algo.AlgoUpdate(TimeSpan.FromSeconds(10), tappa.DepthDmSw, 0);
            // Going back 5 m deeper for 3 minutes neither removes the stop nor shortens it
            // further, so only the 10 s at its depth is subtracted.
            Assert.Equal(tempo - TimeSpan.FromSeconds(10), Immersione(algo, tappa.DepthDmSw + 50, 3).DeepStop.First().StopTime);
        }

        [Fact]
        public void FattoreDiSicurezzaPiuConservativoAccorciaNdl()
        {
            Assert.True(Immersione(Nuovo(LvlSafetyFactor.Level2), 200, 5).NDLTime < Immersione(Nuovo(), 200, 5).NDLTime);
        }

        [Fact]
        public void AltitudineFuoriTabellaDaAlgoException()
        {
            // Throws in the property setter inside the initializer, before any AlgoManager exists.
            Assert.Throws<AlgoException>(() => new AlgoSetup { Altitude = (LvlAltitude)4 });
        }
    }
}
