// Stand-in di Paroxe SuperCalendar (Paroxe.SuperCalendar.Calendar): il calendario tiene solo la data scelta.
using System;
using UnityEngine;

namespace Paroxe.SuperCalendar
{
    public class Calendar : MonoBehaviour
    {
        private DateTime data = DateTime.Today;

        /// <summary>L'ultimo calendario in cui è stata scelta una data (i gestori OnCalendar...Changed lo leggono)</summary>
        public static Calendar Current { get; private set; }

        /// <summary>Chiamato quando la data cambia (la scena lo collega ai gestori OnCalendar...Changed)</summary>
        public Action onDateChanged;

        /// <summary>La data scelta (all'inizio oggi); sceglierla rende il calendario Current e avvisa onDateChanged</summary>
        public DateTime DateTime
        {
            get { return this.data; }
            set
            {
                this.data = value;
                Current = this;
                if (this.onDateChanged != null)
                    this.onDateChanged();
            }
        }
    }
}
