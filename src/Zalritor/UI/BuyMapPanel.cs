/*
 * Map size buttons set their label and clickability from ClientData each time they are enabled. A
 * click picks the map, then either buys it through BuyMapsPanel or hides the panel and loads the
 * map scene. A purchase deducts Bucks, records ownership, shows the purchased panel and loads the
 * scene one second later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor.UI {
	public class BuyMapBtn : MonoBehaviour {
		public int size;
		public int price;
		public string sizeDesc = "Acres";

		private Text priceTxt;
		private bool isOwned;
		private bool canAfford;
		private Button btn;
		
		void OnEnable(){
			// The listener is added only once, the first time btn is fetched, so enabling the
			// button again does not stack listeners.
			if(!btn){
				btn = GetComponent<Button>();
				btn.onClick.AddListener(() => {doClick();});
			}
			updateBtn();
		}

		void updateBtn(){
			// A price of 0 counts as already owned.
			if(price == 0){
				isOwned = true;
			}else{
				isOwned = ClientData.s.isOwned(size);
			}
			priceTxt = transform.GetChild(0).GetComponent<Text>(); 
			canAfford = price <= ClientData.s.Bucks;
			btn.interactable = canAfford || isOwned;
			GetComponent<ButtonTextPointer>().disabledClr = btn.interactable ? Color.grey : Color.red;
			string priceStr = "$"+mgExtensions.commas(price);
			if(isOwned){priceStr = string.Empty;}
			priceTxt.text = size + " " + sizeDesc + "\n" + priceStr;
		}

		public void doClick(){
			// This is integer division: size 10 gives 2, and so does size 12.
			ClientData.s.chooseMap(size / 5);
			// Unaffordable buttons are not interactable, so the else branch is reached when the
			// map is already owned.
			if(!isOwned && canAfford){
				BuyMapsPanel.s.purchase(price,size);
				// Relabels the button as owned while the purchase coroutine waits.
				updateBtn();
			}else{
				BuyMapsPanel.s.hide();
				LoadScene.s.loadSceneName(BuyMapsPanel.s.mapSceneName);
			}
		}
	}

	public class BuyMapsPanel : MonoBehaviour {

		public Text playerBucksTxt;
		public Text playerNetWorthTxt;
		public GameObject purchasedPanel;

		public string mapSceneName = "Farm"; //Name of Scene to load  after purchase
		public string purchaseCommodityName = "Acre"; // This could be Land or Farms or Plots
		public static BuyMapsPanel s;

		void Start(){
			s = this;
			updateBucks();
		}

		public void updateBucks(){
			playerBucksTxt.text = "You have $"+mgExtensions.commas(ClientData.s.Bucks);
			playerNetWorthTxt.text = "_Net Worth_\n$" + mgExtensions.commas(ClientData.s.netWorth);
		}

		public void purchase(int price,int amount){
			ClientData.s.Bucks -= price;
			ClientData.s.ownMap(amount);
			StartCoroutine(showPurchaseAndLoadScene(amount));
		}

		IEnumerator showPurchaseAndLoadScene(int amount){
			showPurchased(amount);
			yield return new WaitForSeconds(1);
			LoadScene.s.loadSceneName(mapSceneName);
		}

		public void showPurchased(int amount){
			purchasedPanel.SetActive(true);
			purchasedPanel.GetComponentInChildren<Text>().text = "You Purchased\n"+amount+" "+purchaseCommodityName+"s!";
			hide();
		}

		public void hide(){
			mgExtensions.HideChildren(transform);
		}

	}
}
