/*
 * Keeps a Button's child Text colour in step with the button: Start stores the original colour,
 * pointer enter and exit switch between white and that colour while interactable, and Update
 * watches for interactability changes to apply the disabled colour or restore the hover-dependent
 * one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonTextPointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler 
{
	public Color disabledClr;
	public Color hoverClr;

	private Color origClr;
	private Button btn;
	private Text txt;
    
	private bool isInteractable;
    private bool pointerIsHovering;
    // Use this for initialization
	void Start ()
	{
		txt = GetComponentInChildren<Text>();
		origClr = txt.color;

		btn = GetComponent<Button>();
		isInteractable = btn.IsInteractable();
		
		if( !btn.IsInteractable() )
		{
			txt.color = disabledClr;
			isInteractable = false;
		}
	}
    
    
    public void OnPointerEnter( PointerEventData eventData )
    {
        pointerIsHovering = true;
	    if( btn.IsInteractable() )
		    txt.color = Color.white;
    }

    public void OnPointerExit( PointerEventData eventData )
    {
        pointerIsHovering = false;
	    if( btn.IsInteractable() )
	    	txt.color = origClr;
    }
	
	void Update()
	{
		// Comparing the cached flag with the live state rewrites the colour only on a transition,
		// not every frame.
		if( !isInteractable && btn.IsInteractable() )
		{
            txt.color = pointerIsHovering ? Color.white : origClr;
			isInteractable = true;
		}
		else if( isInteractable && !btn.IsInteractable() )
		{
			txt.color = disabledClr;
			isInteractable = false;
		}
	}
}
