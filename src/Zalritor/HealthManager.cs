/*
 * Shows a child "HealthBar" for three seconds after each updateHealth call with positive health,
 * and hides it at zero or below. Awake caches the bar, its "HealthGreen" child and the Healthbar
 * scaleCoef, plus armorCoef when a PlayerEntity is present. While the timer runs, Update sizes the
 * green part by health, grows the whole bar with camera distance, and counts the timer down.
 */
using UnityEngine;

namespace Zalritor{
	public class HealthManager : MonoBehaviour {
		private Transform healthBarGreenTF;
		private Transform tf;
		private GameObject healthBarObj;
		private float health;
		private float healthBarScaleCoef;
		private float cShowHealth;
		public float healthBarYPosCoef = -2;
		public float healthBarMinSize = 3;
		private PlayerEntity pentity;
		private float armorCoef = 1;
		
		private void Awake(){
			tf = transform;
			if(tf.Find("HealthBar")){
				healthBarObj = tf.Find("HealthBar").gameObject;
				healthBarGreenTF = healthBarObj.transform.Find("HealthGreen");
				healthBarScaleCoef = healthBarObj.GetComponent<Healthbar>().scaleCoef;
			}
			pentity = GetComponent<PlayerEntity>();
			if(pentity){
				armorCoef = pentity.armorCoef;
			}
		}
		
		private void OnEnable(){
			healthBarObj.SetActive(false);
		}
		
		public void updateHealth(float _health){
			health = _health;
			if(health <= 0){
				cShowHealth = 0;
				healthBarObj.SetActive(false);
				return;
			}
			cShowHealth = 3;
			healthBarObj.SetActive(true);
		}
		
		private void Update(){
			if(cShowHealth > 0){
				// Health 100 gives the green part a z-scale of 2.
				float healthBarHeight = health  * 0.02f;
				healthBarGreenTF.localScale = new Vector3(0.25f, 0.25f, healthBarHeight);
				float cameraDist = Vector3.Distance(Camera.main.transform.position,  tf.position)  * 0.001f;
				// The camera distance is scaled by 0.001, so at 1000 units with scaleCoef 0.15 the
				// size is 3 + 1 * 0.15 = 3.15.
				healthBarHeight = healthBarMinSize + cameraDist * healthBarScaleCoef;
				Vector3 hbScale = new Vector3(healthBarHeight, healthBarHeight  * 0.7f, healthBarHeight);
				// A lower armorCoef lengthens the bar: armorCoef 0.5 adds 1 to z, and 1 adds 0.5.
				hbScale.z += 1 / armorCoef  * 0.5f;
				healthBarObj.transform.localScale = hbScale;
				healthBarObj.transform.position = tf.position + Vector3.up * (10 + healthBarHeight * healthBarYPosCoef);
				cShowHealth -= Time.deltaTime;
				if(cShowHealth <= 0){
					cShowHealth = 0;
					healthBarObj.SetActive(false);
				}
			}
		}
	}
}
