// Stand-in for Unity's UnityEngine.UI graphics and scroll view (Graphic, MaskableGraphic, Text, Image, ScrollRect): plain holders of their values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        float m_Vertical;

        public Scrollbar verticalScrollbar { get; set; }

        // the scrollbar follows the scroll position
        public float verticalNormalizedPosition
        {
            get { return m_Vertical; }
            set { m_Vertical = value; if (verticalScrollbar != null) verticalScrollbar.value = value; }
        }
    }
}
