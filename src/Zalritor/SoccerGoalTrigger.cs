/*
 * Goal volume for soccer. When the ball enters, it lights fireworks, shows a score message and
 * locks itself. After 5 seconds, one call hides the fireworks and announces the next round, and
 * another resets the round. The reset unlocks the goal, puts the ball at the reset point, places
 * the client's car 90 units from that point facing it, and gives every player who is driving 100
 * health.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class SoccerGoalTrigger : MonoBehaviour {
		
		public GameObject soccerBallObj;
		public GameObject fireworksObj;
		public Transform resetSoccerBallPos;
		bool triggerLocked = false;
		public Text infoTxt;
		Game g;
		
		// Use this for initialization
		void Awake ()
		{
			g = FindObjectOfType<Game>();
			triggerLocked = false;
		}

		void OnTriggerEnter(Collider col)
		{
			// The lock stops repeat scores while the ball stays in the goal during the 5-second
			// celebration.
			if(triggerLocked) return;

			// Any collider whose name matches the ball object's name counts as a goal.
			if(col.name==soccerBallObj.name)
			{
				fireworksObj.SetActive(true);
				Invoke ("resetSoccerBallAndPlayers", 5);
				Invoke ("stopFireworks", 5);

				g.showInfoTxt("You Scored!\n+1",3);
				triggerLocked=true;
			}

		}
		void stopFireworks()
		{
			fireworksObj.SetActive(false);
			g.showInfoTxt("Next Round!",3);
		}

		void Update()
		{
			// In the editor, pressing T resets the round by hand.
			if(Application.isEditor && Input.GetKeyDown(KeyCode.T))
			{
				resetSoccerBallAndPlayers();
			}
		}
		
		void resetSoccerBallAndPlayers()
		{
			triggerLocked = false;
			soccerBallObj.transform.position = resetSoccerBallPos.position;

			Player curPlayer;
			foreach(Object ob in FindObjectsOfType(typeof(Player)))
			{
				curPlayer=(Player)ob;

				if(curPlayer.drivingCar)
				{
					// Both offsets are non-negative, so the client's car lands at a random
					// direction in the +X/+Z quarter. Normalizing the offset and multiplying by 90
					// puts it exactly 90 units away.
					float rx = Random.Range (0f,600f);
					float rz = Random.Range (0f,600f);
					if(curPlayer.isClient)
					{
						curPlayer.drivingCar.tf.position = resetSoccerBallPos.position + new Vector3(rx,0,rz).normalized*90;
						curPlayer.drivingCar.tf.LookAt(resetSoccerBallPos);
					}
					curPlayer.curEntity.addHealth(100,PlayerEntity.InjuryCause.None);
				}
			}
		}
	}
}
