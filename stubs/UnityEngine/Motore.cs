// Stand-in del motore Unity (UnityEngine): il ciclo di vita della scena, i frame e le coroutine.
// Unity è l'host di questi script e non si può avere: questa è una sostituzione minima che fa girare il codice
// del progetto. Motore è l'interfaccia per l'host (host/): crea la scena, la avvia, esegue i frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Motore
    {
        internal static readonly List<GameObject> Oggetti = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Componenti = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutine = new List<Coroutine>();
        public static bool Avviato { get; private set; }
        public static float Tempo { get; private set; }
        public static readonly Dictionary<string, string> NomiCampi = new Dictionary<string, string>();

        /// <summary>Svuota la scena (per ricominciare, p.es. nei test)</summary>
        public static void Azzera()
        {
            Oggetti.Clear();
            Componenti.Clear();
            Coroutine.Clear();
            NomiCampi.Clear();
            Avviato = false;
            Tempo = 0;
        }

        /// <summary>Avvia la scena: collega i campi, poi Awake e OnEnable dei componenti attivi</summary>
        public static void Avvia()
        {
            foreach (MonoBehaviour c in Componenti.ToList())
                CollegaCampi(c);
            Avviato = true;
            foreach (MonoBehaviour c in Componenti.ToList())
                if (c.gameObject.activeInHierarchy)
                    c.Attiva();
        }

        /// <summary>Un frame: Start dei componenti nuovi, Update di tutti gli attivi, poi le coroutine</summary>
        public static void Frame(float durata)
        {
            Tempo += durata;
            foreach (MonoBehaviour c in Componenti.ToList())
                if (c.gameObject.activeInHierarchy && !c.Avviato)
                {
                    c.Avviato = true;
                    Esegui(c, "Start");
                }
            foreach (MonoBehaviour c in Componenti.ToList())
                if (c.gameObject.activeInHierarchy && c.Avviato)
                    Esegui(c, "Update");
            foreach (Coroutine cr in Coroutine.ToList())
                if (cr.Attesa <= Tempo)
                    cr.Avanza();
        }

        /// <summary>Fine dell'applicazione: OnApplicationQuit di ogni componente</summary>
        public static void Esci()
        {
            foreach (MonoBehaviour c in Componenti.ToList())
                Esegui(c, "OnApplicationQuit");
        }

        /// <summary>Chiama il metodo (pubblico o no) col nome dato, se c'è; un'eccezione viene registrata</summary>
        internal static bool Esegui(object obj, string metodo, params object[] argomenti)
        {
            MethodInfo mi = Metodo(obj.GetType(), metodo, argomenti.Length);
            if (mi == null)
                return false;
            Invoca(obj, mi, argomenti);
            return true;
        }

        /// <summary>Chiama il metodo; se restituisce una coroutine la avvia; un'eccezione viene registrata</summary>
        public static void Invoca(object obj, MethodInfo mi, object[] argomenti)
        {
            try
            {
                object r = mi.Invoke(obj, argomenti);
                if (r is IEnumerator && obj is MonoBehaviour)
                    ((MonoBehaviour)obj).StartCoroutine((IEnumerator)r);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        // Metodi già cercati (Update e Start si cercano a ogni frame)
        private static readonly Dictionary<string, MethodInfo> Metodi = new Dictionary<string, MethodInfo>();

        public static MethodInfo Metodo(Type tipo, string nome, int parametri)
        {
            string chiave = tipo.FullName + "." + nome + "/" + parametri;
            MethodInfo mi;
            if (Metodi.TryGetValue(chiave, out mi))
                return mi;
            for (Type t = tipo; t != null && mi == null; t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == nome && m.GetParameters().Length == parametri);
            Metodi[chiave] = mi;
            return mi;
        }

        // Ogni campo pubblico non impostato di tipo GameObject punta all'oggetto col nome del campo,
        // uno di tipo componente all'unica istanza di quel tipo, uno Sprite a uno sprite vuoto
        private static void CollegaCampi(MonoBehaviour c)
        {
            // Unity does not bind fields by name: it fills them from references saved in the
            // scene, and an unassigned Sprite field stays null rather than getting an empty
            // sprite.
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(c) != null)
                    continue;
                string nome;
                if (!NomiCampi.TryGetValue(c.GetType().Name + "." + f.Name, out nome))
                    nome = f.Name;
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(c, GameObject.Cerca(nome, true) ?? GameObject.Crea(nome));
                else if (f.FieldType == typeof(Sprite))
                    f.SetValue(c, new Sprite());
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly != typeof(Motore).Assembly)
                    f.SetValue(c, Componenti.FirstOrDefault(x => f.FieldType.IsInstanceOfType(x)));
                else if (typeof(Component).IsAssignableFrom(f.FieldType))
                    f.SetValue(c, (GameObject.Cerca(nome, true) ?? GameObject.Crea(nome)).GetComponent(f.FieldType));
            }
        }
    }
}
