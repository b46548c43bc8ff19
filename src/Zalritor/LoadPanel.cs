/*
 * Menu panel that lists save slots. The back button returns the main controller to its main panel,
 * and each slot button reports its index to slotClicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
    public class LoadPanel : MenuPanelBase
    {
        public MainMenuControler mainRef;
        public Button backBtn;
        public Button[] saveSlots;

        void Start()
        {
            backBtn.onClick.AddListener(doBackClick);
            for (int i = 0; i < saveSlots.Length; i++)
            {
                Button b = saveSlots[i];
                // Copying the index gives each lambda its own value. Capturing i instead would
                // pass saveSlots.Length to every slot.
                int tempI = i;
                b.onClick.AddListener(() => { slotClicked(tempI); });
            }
        }

        public void slotClicked(int index)
        {
            Button b = saveSlots[index];
            if(b.transform.Find("raceField").GetComponent<Text>().text != "Gol"){
            }
        }

        public override void Init()
        {
            Debug.Log("LoadPanel>Init()");
        }

        void doBackClick()
        {
            mainRef.setCPanel(mainRef.mainPanel);
        }
    }
}
