// Stand-in for Unity's uGUI (UnityEngine.UI): state and events, nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        void Set(bool value, bool notificar)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notificar) onValueChanged.Invoke(m_IsOn);
        }
    }

    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
        /// <summary>
        /// Both methods are empty in this stub; uGUI's layout group measures and positions its
        /// children here.
        /// </summary>
        public void CalculateLayoutInputHorizontal() { }
        public void SetLayoutHorizontal() { }
    }
}
