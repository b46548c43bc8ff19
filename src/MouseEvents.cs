using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//solution from http://docs.unity3d.com/ScriptReference/EventSystems.IEventSystemHandler.html
public class MouseEvents : MonoBehaviour
{
	public UnityEngine.Events.UnityEvent onMouseEnter;
	public UnityEngine.Events.UnityEvent onMouseExit;
	public UnityEngine.Events.UnityEvent onMouseDown;
	public UnityEngine.Events.UnityEvent onMouseUp;
	public UnityEngine.Events.UnityEvent onMouseOver;
	public UnityEngine.Events.UnityEvent onMouseDrag;

	void OnMouseEnter(){
		if (onMouseEnter != null){onMouseEnter.Invoke();}
	}
	void OnMouseExit(){
		if (onMouseExit != null){onMouseExit.Invoke();}
	}
	void OnMouseDown(){		//Called when the mouse is pressed down on some GUIElement or Collider.
		if (onMouseDown != null){onMouseDown.Invoke();}
	}
	void OnMouseUp(){		//Called when the mouse is released over some GUIElement or Collider.
		if (onMouseUp != null){onMouseUp.Invoke();}
	}
	void OnMouseOver(){
		if (onMouseOver != null){onMouseOver.Invoke();}
	}
	void OnMouseDrag(){
		if (onMouseDrag != null){onMouseDrag.Invoke();}
	}
}
