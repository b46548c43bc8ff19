// The build-mode tool bar, one slot per inventory tool with the selected slot highlighted.
using UnityEngine;
using UnityEngine.UI;

namespace Renvofen
{
	public class UniCanvas : MonoBehaviour
	{
		public Text[] slotTexts; // slot 1 is element 0
		public Image[] slotImages;
		public Color slotColor = Color.white;
		public Color selectedColor = Color.yellow;

		// empties every slot
		public void init ()
		{
			if (slotTexts != null) {
				foreach (Text t in slotTexts) {
					if (t != null) { t.text = string.Empty; }
				}
			}
			highlight(0);
		}

		public void insertToolIcon (int slotNum, UniTool tool)
		{
			int i = slotNum - 1;
			if (slotTexts == null || i < 0 || i >= slotTexts.Length || slotTexts[i] == null) {
				return;
			}
			string label;
			if (tool.blockType == BlockType.blueprint) {
				label = "Blueprint " + tool.ID;
			} else if ((int)tool.blockType >= 1 && (int)tool.blockType <= Block.names.Length) {
				label = Block.names[(int)tool.blockType - 1];
			} else {
				label = tool.blockType.ToString();
			}
			slotTexts[i].text = (slotNum % 10) + " " + label;
		}

		public void selectTool (int slotNum)
		{
			highlight(slotNum);
		}

		// the player left build mode for the vehicle
		public void enterCar ()
		{
			gameObject.SetActive(false);
		}

		void highlight (int slotNum)
		{
			if (slotImages == null) {
				return;
			}
			for (int i = 0; i < slotImages.Length; i++) {
				if (slotImages[i] != null) {
					slotImages[i].color = (i == slotNum - 1) ? selectedColor : slotColor;
				}
			}
		}
	}
}
