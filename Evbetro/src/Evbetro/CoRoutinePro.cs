using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// CoRoutine annidate con valore di ritorno e gestione delle eccezioni, avanzate da Update()
/// (chiamato a ogni frame da IRDAManager.Update).
/// <pre>
/// yield return IEnumerator          esegue la routine annidata fino alla fine, poi riprende (ReturnVal = null all'avvio)
/// yield return null                 attende il prossimo passo
/// yield return WaitForSeconds(s)    attende s secondi (UnityEngine.WaitForSeconds o CoRoutinePro.WaitForSeconds)
/// yield return altro valore         il valore diventa ReturnVal e la routine prosegue
/// eccezione                         ReturnVal = Catch(eccezione); la routine che l'ha sollevata termina e riprende chi l'ha avviata
/// </pre>
/// </summary>
public class CoRoutinePro
{
    /// <summary>
    /// Routine in esecuzione: pila delle routine annidate
    /// </summary>
    private class Routine
    {
        /// <summary>
        /// The routine on top is the one stepped. When it ends, the one below it resumes.
        /// </summary>
        public Stack<IEnumerator> Pila = new Stack<IEnumerator>();
        public Action<object> AlTermine;
        public double Intervallo;
        public double ProssimoPasso;
    }

    /// <summary>
    /// One clock is shared by every instance, so waits and intervals count elapsed real time, not
    /// frames.
    /// </summary>
    private static Stopwatch orologio = Stopwatch.StartNew();

    private List<Routine> routines = new List<Routine>();

    /// <summary>
    /// Trasforma l'eccezione sollevata in una routine nel valore di ReturnVal (se null, ReturnVal è l'eccezione)
    /// </summary>
    public Func<Exception, object> Catch;

    /// <summary>
    /// Ultimo valore restituito da una routine o da Catch
    /// </summary>
    public object ReturnVal;

    /// <summary>
    /// Avvia una routine, avanzata a ogni Update
    /// </summary>
    public void StartCoRoutine(IEnumerator routine)
    {
        StartCoRoutine(routine, null, 0f, false);
    }

    /// <summary>
    /// Avvia una routine
    /// </summary>
    /// <param name="routine">Routine da eseguire</param>
    /// <param name="alTermine">Chiamata con ReturnVal quando la routine termina (può essere null)</param>
    /// <param name="intervallo">Secondi minimi tra due passi della routine</param>
    /// <param name="subito">True per eseguire il primo passo subito, senza attendere Update</param>
    public void StartCoRoutine(IEnumerator routine, Action<object> alTermine, float intervallo, bool subito)
    {
        Routine r = new Routine { AlTermine = alTermine, Intervallo = intervallo };
        r.Pila.Push(routine);
        routines.Add(r);
        if (subito)
            passo(r);
    }

    /// <summary>
    /// Avanza di un passo le routine in esecuzione
    /// </summary>
    public void Update()
    {
        // Iterates a copy, since a step may remove its routine and AlTermine may start new ones.
        // New routines wait for the next Update.
        foreach (Routine r in routines.ToArray())
        {
            // ProssimoPasso starts at 0, so a new routine is stepped at the first Update.
            if (orologio.Elapsed.TotalSeconds >= r.ProssimoPasso)
                passo(r);
        }
    }

    /// <summary>
    /// Routine che attende i secondi indicati
    /// </summary>
    public static IEnumerator WaitForSeconds(float secondi)
    {
        double fine = orologio.Elapsed.TotalSeconds + secondi;
        // With zero or negative seconds the routine ends at once without yielding.
        while (orologio.Elapsed.TotalSeconds < fine)
            yield return null;
    }

    private void passo(Routine r)
    {
        // The interval is measured from the start of this step.
        r.ProssimoPasso = orologio.Elapsed.TotalSeconds + r.Intervallo;
        // Keeps stepping within this call until a routine yields null or the whole stack ends.
        // Other yielded values do not pause it.
        while (r.Pila.Count > 0)
        {
            IEnumerator corrente = r.Pila.Peek();
            object valore;
            try
            {
                if (!corrente.MoveNext())
                {
                    r.Pila.Pop();
                    continue;
                }
                valore = corrente.Current;
            }
            catch (Exception e)
            {
                r.Pila.Pop();
                // ReturnVal is shared by all routines of this instance, so a value set by one is
                // seen by the next.
                ReturnVal = (Catch != null) ? Catch(e) : e;
                continue;
            }

            if (valore == null)
                return;
            if (valore is UnityEngine.WaitForSeconds)
            {
                // Unity's wait is replaced by the stopwatch-based waiter, pushed on top of the
                // stack.
                r.Pila.Push(WaitForSeconds(((UnityEngine.WaitForSeconds)valore).Seconds));
            }
            else if (valore is IEnumerator)
            {
                ReturnVal = null;
                r.Pila.Push((IEnumerator)valore);
            }
            else
                ReturnVal = valore;
        }
        routines.Remove(r);
        if (r.AlTermine != null)
            r.AlTermine(ReturnVal);
    }
}
