/*
 * Added to UI buttons so the cursor switches to its hover look when the pointer enters and back on
 * exit or click, but only while the button's Selectable is interactable.
 */
using UnityEngine;

namespace Zalritor {
	public class PointerEventsController : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.IPointerClickHandler {
		private UnityEngine.UI.Selectable btn;

		void Start(){
			// The handlers read btn without a null check, so the object must carry a Selectable.
			btn = GetComponent<UnityEngine.UI.Selectable> ();
		}

		public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData){
			if (btn.IsInteractable ()) {
				Game.setCursorHover (true);
			}
		}

		public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData){
			if (btn.IsInteractable ()) {
				Game.setCursorHover (false);
			}
		}

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData){
			if (btn.IsInteractable ()) {
				Game.setCursorHover (false);
			}
		}
	}
}
