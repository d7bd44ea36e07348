using UnityEngine;
/// <summary>
/// Qesta classe serve per contenere e gestire i dati
/// del logbook prelevati dal database e che verranno visualizzati nella parte sinistra del logbook
/// </summary>
/// 

namespace Evbetro
{
    public class LogbookData
    {
        //Creazione delle variabili di questa classe.
        public string DataImmersione;
        public string NomeSubImmersione;
        public string NomeSitoImmersione;
        public Sprite ImmagineTipoImmersione;
        public string TipoImmersione;

        public SelectedChangedDelegate selectedChanged;

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Only a real change raises selectedChanged, so assigning the current value again
                // notifies nobody.
                if (_selected != value)
                {
                    _selected = value;

                    // With no listener attached, the new state is stored without notice.
                    if (selectedChanged != null)
                    {
                        selectedChanged(_selected);
                    }
                }
            }
        }

        int _idDive;
        /// <summary>
        /// IDDive reads and writes _idDive, apart from the IdDive field, so setting one leaves the
        /// other unchanged.
        /// </summary>
        public int IDDive
        {
            get { return _idDive; }
            set
            {
                _idDive = value;
            }
        }
        public int IdDive;

        public int DiveType;

        public string Latitude;

        public string Longitude;


    }



}
