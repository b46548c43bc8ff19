// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, EventSystem selection, event data and pointer handler interfaces.
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub, while Unity keeps it and serves the
        /// data's input module and selected object from it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        GameObject selected;

        public GameObject currentSelectedGameObject { get { return selected; } }

        // selecting deselects the previous object: an input field gains or loses focus with it
        public void SetSelectedGameObject(GameObject selected)
        {
            if (this.selected == selected) return;
            GameObject previous = this.selected;
            this.selected = selected;
            if (previous != null) foreach (Selectable s in previous.GetComponents<Selectable>()) s.onDeselect();
            if (selected != null) foreach (Selectable s in selected.GetComponents<Selectable>()) s.onSelect();
        }
    }
}
