// Stand-in del motore Unity (UnityEngine.UI): i widget tengono solo il loro stato; niente viene disegnato.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; }
    }

    /// <summary>Il testo del campo è quello del Text dello stesso oggetto (la sua etichetta)</summary>
    public class InputField : Component
    {
        public string text
        {
            // Unity's InputField stores its own text and only shows it through its Text; here the
            // Text on the same object is the only store.
            get { return this.GetComponent<Text>().text; }
            set { this.GetComponent<Text>().text = value; }
        }
    }

    public class Toggle : Component
    {
        private bool acceso;

        /// <summary>Chiamato quando lo stato cambia (la scena lo collega)</summary>
        public Action<bool> onValueChanged;

        /// <summary>Un cambio avvisa onValueChanged</summary>
        public bool isOn
        {
            get { return this.acceso; }
            set
            {
                if (value == this.acceso)
                    return;
                this.acceso = value;
                if (this.onValueChanged != null)
                    this.onValueChanged(value);
            }
        }
    }

    public class Image : Component
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
    }

    public class Button : Component
    {
        public bool interactable { get; set; } = true;
        public Image image { get { return this.GetComponent<Image>(); } }
    }

    public class RectTransform : Component
    {
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public class Dropdown : Component
    {
        private int valore;

        public List<OptionData> options { get; } = new List<OptionData>();

        /// <summary>Chiamato quando il valore cambia (la scena lo collega)</summary>
        public Action<int> onValueChanged;

        /// <summary>Il valore resta tra 0 e l'ultima opzione; un cambio avvisa onValueChanged</summary>
        public int value
        {
            get { return this.valore; }
            set
            {
                if (value == this.valore || this.options.Count == 0)
                    return;
                this.valore = Math.Max(0, Math.Min(value, this.options.Count - 1));
                if (this.onValueChanged != null)
                    this.onValueChanged(this.valore);
            }
        }

        public void ClearOptions()
        {
            this.options.Clear();
            this.valore = 0;
        }

        public class OptionData
        {
            public string text { get; set; }
        }
    }
}
