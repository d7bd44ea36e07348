// Stand-in di Online Maps (OnlineMaps): la mappa tiene posizione, zoom e marcatori; niente viene disegnato.
using System.Collections.Generic;
using UnityEngine;

public class OnlineMaps : MonoBehaviour
{
    private readonly List<KeyValuePair<Vector2, string>> marcatori = new List<KeyValuePair<Vector2, string>>();

    /// <summary>Il centro della mappa (x = longitudine, y = latitudine)</summary>
    public Vector2 position { get; set; }

    public int zoom { get; set; }

    /// <summary>I marcatori sulla mappa: posizione ed etichetta</summary>
    public IReadOnlyList<KeyValuePair<Vector2, string>> Marcatori { get { return this.marcatori; } }

    public void AddMarker(Vector2 markerPosition, string label)
    {
        this.marcatori.Add(new KeyValuePair<Vector2, string>(markerPosition, label));
    }

    public void RemoveAllMarkers()
    {
        this.marcatori.Clear();
    }

    /// <summary>Posizione, zoom e marcatori in una riga (per l'host)</summary>
    public override string ToString()
    {
        List<string> m = new List<string>();
        foreach (KeyValuePair<Vector2, string> k in this.marcatori)
            m.Add(k.Value + " " + k.Key);
        return "position " + this.position + " zoom " + this.zoom + " markers: " + string.Join("; ", m);
    }
}
