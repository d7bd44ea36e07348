// Stand-in di SLS Widgets Table (SLS.Widgets.Table): la tabella tiene colonne e righe; niente viene disegnato.
// Un clic su una cella è SetSelected(colonna, riga), che chiama la callback di selezione con la riga e la colonna.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SLS.Widgets.Table
{
    public class Table : MonoBehaviour
    {
        private readonly List<Column> colonne = new List<Column>();
        private Action<Datum, Column> alSelezionare;

        /// <summary>Le righe della tabella</summary>
        public ElencoDati data { get; } = new ElencoDati();

        public void ResetTable()
        {
            this.colonne.Clear();
            this.data.Righe.Clear();
            this.alSelezionare = null;
        }

        public void reset()
        {
            this.ResetTable();
        }

        public Column AddTextColumn(string header, object nonUsato)
        {
            return this.AggiungiColonna(header, false);
        }

        public Column addTextColumn(string header)
        {
            return this.AggiungiColonna(header, false);
        }

        /// <summary>Colonna d'immagini: ogni cella è la chiave di uno sprite del dizionario dato a Initialize</summary>
        public Column AddImageColumn(string header, object nonUsato, int width, int height)
        {
            return this.AggiungiColonna(header, true);
        }

        public void Initialize(Action<Datum, Column> onSelection, Dictionary<string, Sprite> sprites, bool nonUsato1, object nonUsato2)
        {
            this.alSelezionare = onSelection;
        }

        public void initialize(Action<Datum, Column> onSelection, Dictionary<string, Sprite> sprites)
        {
            this.alSelezionare = onSelection;
        }

        /// <summary>Mostra le righe: non c'è niente da disegnare, si leggono con Righe()</summary>
        public void StartRenderEngine()
        {
        }

        public void startRenderEngine()
        {
        }

        /// <summary>Il clic sulla cella (colonna, riga): chiama la callback di selezione</summary>
        public void SetSelected(int colIdx, int rowIdx)
        {
            if (this.alSelezionare != null)
                this.alSelezionare(this.data.Righe[rowIdx], this.colonne[colIdx]);
        }

        /// <summary>Una stringa per riga: "indice: cella | cella", le celle d'immagine tra parentesi quadre</summary>
        public IEnumerable<string> Righe()
        {
            return this.data.Righe.Select((d, r) => r + ": " + string.Join(" | ", d.elements.Select((e, c) =>
                c < this.colonne.Count && this.colonne[c].Immagine ? "[" + e + "]" : e)));
        }

        private Column AggiungiColonna(string intestazione, bool immagine)
        {
            Column c = new Column { idx = this.colonne.Count, Intestazione = intestazione, Immagine = immagine };
            this.colonne.Add(c);
            return c;
        }
    }

    public class Column
    {
        public enum HorAlignment { LEFT, CENTER }

        public HorAlignment horAlignment;
        public int idx;
        internal string Intestazione;
        internal bool Immagine;
    }

    /// <summary>Una riga: uid e celle</summary>
    public class Datum
    {
        public string uid;
        public List<string> elements = new List<string>();

        public static Datum Body(string uid)
        {
            return new Datum { uid = uid };
        }
    }

    public sealed class ElencoDati
    {
        internal readonly List<Datum> Righe = new List<Datum>();

        public void Add(Datum datum)
        {
            this.Righe.Add(datum);
        }

        public void Add(Datum datum, bool nonUsato)
        {
            this.Righe.Add(datum);
        }
    }
}
