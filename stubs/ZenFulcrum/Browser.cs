// Stand-in di ZenFulcrum Embedded Browser (ZenFulcrum.EmbeddedBrowser: Browser, JSONNode, IPromise, JSCallback).
// Il browser è solo un renderer (nessuna pagina del grafico viene scritta): ogni chiamata a una funzione JavaScript
// si stampa in una riga e si tiene in Chiamate; le funzioni registrate dal C# le chiama l'host con Chiama, come
// farebbe il JavaScript della pagina.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public delegate void JSCallback(JSONNode args);

    /// <summary>Il risultato di una chiamata JavaScript (il progetto non lo legge)</summary>
    public interface IPromise<T>
    {
    }

    public class Browser : MonoBehaviour
    {
        private readonly Dictionary<string, JSCallback> funzioni = new Dictionary<string, JSCallback>();

        /// <summary>Le chiamate fatte alla pagina, in ordine</summary>
        public List<ChiamataJS> Chiamate { get; } = new List<ChiamataJS>();

        public IPromise<JSONNode> CallFunction(string name, params JSONNode[] arguments)
        {
            ChiamataJS c = new ChiamataJS(this.gameObject.name + "." + name, arguments);
            this.Chiamate.Add(c);
            Console.WriteLine(c);
            return new Promessa();
        }

        public void RegisterFunction(string name, JSCallback callback)
        {
            this.funzioni[name] = callback;
        }

        /// <summary>Chiama la funzione registrata col nome dato, come la pagina; false se nessuna è registrata</summary>
        public bool Chiama(string name, params string[] args)
        {
            JSCallback f;
            if (!this.funzioni.TryGetValue(name, out f))
                return false;
            f(new JSONNode(args.Select(a => (JSONNode)a).ToArray()));
            return true;
        }

        private sealed class Promessa : IPromise<JSONNode>
        {
        }
    }

    /// <summary>Una chiamata alla pagina: "oggetto.funzione" e argomenti; ToString è la riga stampata</summary>
    public sealed class ChiamataJS
    {
        public readonly string Funzione;
        public readonly JSONNode[] Argomenti;

        internal ChiamataJS(string funzione, JSONNode[] argomenti)
        {
            this.Funzione = funzione;
            this.Argomenti = argomenti;
        }

        public override string ToString()
        {
            return this.Funzione + "(" + string.Join(", ", this.Argomenti.Select(a => a.Json())) + ")";
        }
    }

    /// <summary>Un valore JavaScript: una stringa, un numero o un array di valori</summary>
    public class JSONNode
    {
        private static readonly JsonSerializerOptions opzioni = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly object valore;
        private readonly JSONNode[] elementi;

        private JSONNode(object valore)
        {
            this.valore = valore;
        }

        internal JSONNode(JSONNode[] elementi)
        {
            this.elementi = elementi;
        }

        public JSONNode this[int index]
        {
            get { return this.elementi[index]; }
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONNode(value);
        }

        public static implicit operator JSONNode(int value)
        {
            return new JSONNode(value);
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.ToString();
        }

        /// <summary>Il valore come testo (un array come JSON)</summary>
        public override string ToString()
        {
            return this.elementi != null ? this.Json() : Convert.ToString(this.valore, CultureInfo.InvariantCulture);
        }

        /// <summary>Il valore come lo scrive JavaScript</summary>
        public string Json()
        {
            if (this.elementi != null)
                return "[" + string.Join(", ", this.elementi.Select(e => e.Json())) + "]";
            return JsonSerializer.Serialize(this.valore, opzioni);
        }
    }
}
