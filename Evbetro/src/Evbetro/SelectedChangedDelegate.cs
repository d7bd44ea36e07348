namespace Evbetro
{
    /// <summary> Avviso di selezione cambiata di una riga del logbook (LogbookData.Selected) </summary>
    public delegate void SelectedChangedDelegate(bool selected);
}
