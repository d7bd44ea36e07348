// Stand-in del motore Unity (UnityEngine): componenti, MonoBehaviour e coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; private set; }

        public Transform transform { get { return this.gameObject.transform; } }

        internal virtual void Collega(GameObject go)
        {
            this.gameObject = go;
            this.name = go.name;
        }

        public T GetComponent<T>()
        {
            return this.gameObject.GetComponent<T>();
        }

        public void SendMessage(string methodName)
        {
            this.gameObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            this.gameObject.SendMessage(methodName, value);
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here: setting it calls neither OnEnable nor OnDisable, unlike Unity, where
        /// enabling or disabling a behaviour calls them.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private bool svegliato;
        internal bool Avviato;

        // Awake la prima volta, poi OnEnable
        internal void Attiva()
        {
            if (!this.svegliato)
            {
                this.svegliato = true;
                Motore.Esegui(this, "Awake");
            }
            Motore.Esegui(this, "OnEnable");
        }

        // OnDisable; le coroutine dell'oggetto si fermano, come in Unity
        internal void Disattiva()
        {
            Motore.Coroutine.RemoveAll(c => c.Proprietario == this);
            Motore.Esegui(this, "OnDisable");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine, null);
            Motore.Coroutine.Add(c);
            c.Avanza();
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            IEnumerator routine = (IEnumerator)Motore.Metodo(this.GetType(), methodName, 0).Invoke(this, null);
            Coroutine c = new Coroutine(this, routine, methodName);
            Motore.Coroutine.Add(c);
            c.Avanza();
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Motore.Coroutine.Where(c => c.Proprietario == this && c.Nome == methodName).ToList())
                c.Ferma();
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    /// <summary>
    /// Coroutine: riprende su null (frame seguente), WaitForSeconds, WaitForEndOfFrame, una Coroutine restituita
    /// (alla sua fine); un'eccezione viene registrata e la coroutine termina
    /// </summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Proprietario;
        internal readonly string Nome;
        private readonly Stack<IEnumerator> pila = new Stack<IEnumerator>();
        private Coroutine attesaDi;
        internal float Attesa;
        internal bool Finita;

        internal Coroutine(MonoBehaviour proprietario, IEnumerator routine, string nome)
        {
            this.Proprietario = proprietario;
            this.Nome = nome;
            this.pila.Push(routine);
        }

        internal void Ferma()
        {
            this.Finita = true;
            Motore.Coroutine.Remove(this);
        }

        internal void Avanza()
        {
            if (this.attesaDi != null && !this.attesaDi.Finita)
                return;
            this.attesaDi = null;
            while (!this.Finita)
            {
                IEnumerator r = this.pila.Peek();
                bool continua;
                try
                {
                    continua = r.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    this.Ferma();
                    return;
                }
                if (this.Finita)
                    return;
                if (!continua)
                {
                    this.pila.Pop();
                    if (this.pila.Count == 0)
                        this.Ferma();
                    continue;
                }
                object y = r.Current;
                if (y is IEnumerator)
                {
                    this.pila.Push((IEnumerator)y);
                    continue;
                }
                if (y is WaitForSeconds)
                    this.Attesa = Motore.Tempo + ((WaitForSeconds)y).Seconds;
                else if (y is Coroutine)
                    this.attesaDi = (Coroutine)y;
                return;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds)
        {
            this.Seconds = seconds;
        }

        public float Seconds { get; private set; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is discarded, so adding a component with this attribute does not add the
        /// required component, unlike Unity's AddComponent, which does.
        /// </summary>
        public RequireComponent(Type tipo)
        {
        }
    }
}
