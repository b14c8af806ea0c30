// Stand-in for the TextMeshPro plug-in (TMPro): text, input field and dropdown state with uGUI's events.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";
        /// <summary>
        /// This stub only stores the string; TextMeshPro also marks the layout and vertices dirty
        /// so the new text is drawn.
        /// </summary>
        public virtual string text { get => m_text; set => m_text = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] bool m_ReadOnly;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        int posicion;
        static TMP_InputField foco;

        public string text { get => m_Text; set => SetText(value, true); }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int stringPosition { get => posicion; set => posicion = Mathf.Clamp(value, 0, m_Text.Length); }
        public int caretPosition { get => posicion; set => stringPosition = value; }

        // Un solo campo con foco, como con el EventSystem; se activa al momento.
        public bool isFocused => foco == this;
        public void ActivateInputField() => foco = this;

        public virtual void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string value, bool notificar)
        {
            if (m_Text == value) return;
            m_Text = value ?? "";
            if (posicion > m_Text.Length) posicion = m_Text.Length;
            if (notificar) m_OnValueChanged.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }

        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public int value { get => m_Value; set => SetValue(value, true); }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }


        // Como TMP_Dropdown.SetValue: sin opciones o sin cambio no hace nada; si no, acota y avisa.
        void SetValue(int v, bool notificar)
        {
            if (v == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (notificar) m_OnValueChanged.Invoke(m_Value);
        }

        /// <summary>
        /// Empty in this stub; TMP_Dropdown updates its caption text and image from the selected
        /// option.
        /// </summary>
        public void RefreshShownValue() { }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}

namespace TMPro.Examples
{
    internal class Vacio { }
}
