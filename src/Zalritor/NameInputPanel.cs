/*
 * Collects a name and a nickname, showing an error when either is blank after trimming and
 * otherwise returning to the main panel; Escape quits the application.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace Zalritor
{
	public class NameInputPanel : MenuPanelBase
	{
		public MainMenuControler mainRef;

		public InputField nameField;
		public InputField nickField;
		public Button	  okButton;
		public Text		  errorText;

		public void Update()
		{
			if (Input.GetKey(KeyCode.Escape)) {
				Application.Quit();
			}
		}

		public void Start () 
		{
			okButton.onClick.AddListener(doOkClick);
		}

		public void OnEnable()
		{
			// Hides the error each time the panel is shown again.
			errorText.enabled = false;
		}
			
		void doOkClick()
		{
			if (nameField.text.Trim() == string.Empty ||
				nickField.text.Trim() == string.Empty) {
				errorText.enabled = true;
			}
			else {
				print("DEPRECATED: InteropEventDispatcher > dispatchNameInputDoneEvent()");
				mainRef.setCPanel(mainRef.mainPanel);
			}
		}
	}
}
