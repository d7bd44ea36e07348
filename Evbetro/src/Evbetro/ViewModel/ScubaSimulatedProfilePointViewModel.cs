/*
 * Wraps one simulated scuba profile point. Depth, temperature, time, unit preference and tooltip
 * go to the base class, and every algorithm value is read from the AlgoStatus held here. NextStop
 * and IsDiveStopCalculate combine the deco and deep stop lists.
 */
using Evbetro.Algo;
using Evbetro.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.ViewModel
{
	public class ScubaSimulatedProfilePointViewModel : GenericProfilePointViewModel
	{

		private AlgoStatus algoStatus;

		public TimeSpan NDLTime
		{
			get { return algoStatus.NDLTime; }
		}

		public TimeSpan TotalTime
		{
			get { return algoStatus.TotalTime; }
		}

		public int IdGasInUse
		{
			get { return algoStatus.IdGasInUse; }
		}

		public MixGas GasInUse
		{
			get { return algoStatus.GasInUse; }
		}

		public IEnumerable<StopDive> DecoStop
		{
			get { return algoStatus.DecoStop; }
		}

		public IEnumerable<StopDive> DeepStop
		{
			get { return algoStatus.DeepStop; }
		}

		/// <summary>
		/// Ritorna il più profondo stop calcolato
		/// </summary>
		public StopDive NextStop
		{
			get
			{
				var allStop = new List<StopDive>();
				if (DecoStop != null)
					allStop.AddRange(DecoStop);
				if (DeepStop != null)
					allStop.AddRange(DeepStop);
				// Merges both lists, skipping a null one, and takes the stop with the largest
				// DepthDmSw. With deco stops at 30 and 60 and a deep stop at 90, the deep stop
				// wins. With no stops it returns the default value.
				return allStop.OrderByDescending(s => s.DepthDmSw).FirstOrDefault();
			}
		}

		public bool IsDiveStopCalculate
		{
			get
			{
				// False when either list is null, even if the other list has stops.
				return (DeepStop != null && DecoStop != null && (DeepStop.Count() + DecoStop.Count()) > 0);
			}
		}

		public IEnumerable<Tissue> TissueValue
		{
			get { return algoStatus.TissueValue; }
		}

		public ScubaSimulatedProfilePointViewModel(int depth, float temperature, TimeSpan diveTime, UmSystemType umPreference, AlgoStatus algoStatus)
			: base(depth, temperature, diveTime, umPreference, "")
		{
			this.algoStatus = algoStatus;
		}

		public ScubaSimulatedProfilePointViewModel(int depth, float temperature, TimeSpan diveTime, UmSystemType umPreference, string toolTip, AlgoStatus algoStatus)
			: base(depth, temperature, diveTime, umPreference, toolTip)
		{
			this.algoStatus = algoStatus;
		}


	}
}
