// Stand-in del motore Unity (UnityEngine): oggetti della scena e componenti.
// Regole della scena (nessuna scena Unity viene scritta): Find trova un oggetto attivo per nome o percorso
// "Padre/Figlio"; un oggetto nominato dal codice che ancora non esiste viene creato (la scena contiene ogni oggetto
// che il codice nomina); gli oggetti inattivi non si trovano, come in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Niente da liberare: la memoria la recupera il garbage collector</summary>
        public static void Destroy(Object obj)
        {
        }

        public override string ToString()
        {
            return name;
        }
    }

    public sealed class GameObject : Object
    {
        private bool attivo = true;
        private readonly List<Component> componenti = new List<Component>();
        internal readonly List<GameObject> Figli = new List<GameObject>();
        public GameObject Padre { get; private set; }
        public string tag { get; set; }
        public Transform transform { get; private set; }

        public GameObject(string nome) : this(nome, null)
        {
        }

        public GameObject(string nome, GameObject padre)
        {
            this.name = nome;
            this.tag = "Untagged";
            this.Padre = padre;
            if (padre != null)
                padre.Figli.Add(this);
            Motore.Oggetti.Add(this);
            this.transform = this.AddComponent<Transform>();
        }

        public bool activeSelf { get { return this.attivo; } }

        public bool activeInHierarchy
        {
            get { return this.attivo && (this.Padre == null || this.Padre.activeInHierarchy); }
        }

        /// <summary>Percorso completo dell'oggetto ("Padre/Figlio")</summary>
        public string Percorso
        {
            get { return this.Padre == null ? this.name : this.Padre.Percorso + "/" + this.name; }
        }

        public static GameObject Find(string name)
        {
            if (!Motore.Oggetti.Any(o => Corrisponde(o, name, false)))
                Crea(name);
            return Motore.Oggetti.FirstOrDefault(o => o.activeInHierarchy && Corrisponde(o, name, false));
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Motore.Oggetti.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
        }

        /// <summary>Cerca un oggetto per nome o percorso, attivo o no (per l'host e i collegamenti della scena)</summary>
        public static GameObject Cerca(string nome, bool ignoraMaiuscole)
        {
            return Motore.Oggetti.FirstOrDefault(o => Corrisponde(o, nome, ignoraMaiuscole) && o.activeInHierarchy)
                ?? Motore.Oggetti.FirstOrDefault(o => Corrisponde(o, nome, ignoraMaiuscole));
        }

        /// <summary>Crea l'oggetto col percorso dato (e i padri che mancano)</summary>
        public static GameObject Crea(string percorso)
        {
            int i = percorso.LastIndexOf('/');
            GameObject padre = i < 0 ? null : (Cerca(percorso.Substring(0, i), false) ?? Crea(percorso.Substring(0, i)));
            return new GameObject(percorso.Substring(i + 1), padre);
        }

        private static bool Corrisponde(GameObject o, string percorso, bool ignoraMaiuscole)
        {
            StringComparison cmp = ignoraMaiuscole ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            string[] parti = percorso.Split('/');
            for (int i = parti.Length - 1; i >= 0; i--, o = o.Padre)
                if (o == null || !string.Equals(o.name, parti[i], cmp))
                    return false;
            return true;
        }

        public void SetActive(bool value)
        {
            if (this.attivo == value)
                return;
            List<MonoBehaviour> prima = this.Comportamenti().Where(c => c.gameObject.activeInHierarchy).ToList();
            this.attivo = value;
            if (!Motore.Avviato)
                return;
            if (value)
            {
                foreach (MonoBehaviour c in this.Comportamenti().Where(c => c.gameObject.activeInHierarchy).ToList())
                    c.Attiva();
            }
            else
            {
                foreach (MonoBehaviour c in prima)
                    c.Disattiva();
            }
        }

        // I MonoBehaviour dell'oggetto e dei suoi figli
        private IEnumerable<MonoBehaviour> Comportamenti()
        {
            return this.componenti.OfType<MonoBehaviour>().Concat(this.Figli.SelectMany(f => f.Comportamenti()));
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)this.AddComponent(typeof(T));
        }

        public Component AddComponent(Type tipo)
        {
            Component c = (Component)Activator.CreateInstance(tipo);
            c.Collega(this);
            this.componenti.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Motore.Componenti.Add(mb);
                if (Motore.Avviato && this.activeInHierarchy)
                    mb.Attiva();
            }
            return c;
        }

        /// <summary>
        /// Un componente del motore, della UI o di un asset si aggiunge quando manca;
        /// i componenti del progetto si trovano solo dove l'host li ha messi
        /// </summary>
        public Component GetComponent(Type tipo)
        {
            Component c = this.componenti.FirstOrDefault(x => tipo.IsInstanceOfType(x));
            if (c == null && tipo.Assembly == typeof(GameObject).Assembly && !tipo.IsAbstract)
                c = this.AddComponent(tipo);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)this.GetComponent(typeof(T));
        }

        public T GetComponentInChildren<T>()
        {
            T c = (T)(object)this.componenti.FirstOrDefault(x => x is T);
            foreach (GameObject f in this.Figli)
                if (c == null)
                    c = f.GetComponentInChildren<T>();
            return c != null ? c : this.GetComponent<T>();
        }

        public IEnumerable<Component> Componenti { get { return this.componenti; } }

        public void SendMessage(string methodName)
        {
            this.SendMessage(methodName, null);
        }

        public void SendMessage(string methodName, object value)
        {
            object[] argomenti = value == null ? new object[0] : new object[] { value };
            bool trovato = false;
            foreach (Component c in this.componenti.ToList())
                trovato |= Motore.Esegui(c, methodName, argomenti);
            if (!trovato)
                Debug.LogError("SendMessage " + methodName + " has no receiver! (" + this.name + ")");
        }
    }
}
