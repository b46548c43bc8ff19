/*
 * Makes an object into a bot cow. Start initializes its PlayerEntity, adds a Player registered as
 * a red-team bot with a numbered nickname, records its starting pose as the spawn point, and in
 * soccer games picks a target. FixedUpdate turns the cow toward its target and drives it forward
 * while it is more than 20 units away.
 */
using UnityEngine;

namespace Zalritor {
	public class SoccerCow : MonoBehaviour {

		Transform tf;

		Rigidbody rb;
		public float speed=10;
		/// <summary>
		/// The counter is shared by all cows and is increased before use, so the first cow gets id
		/// 2.
		/// </summary>
		public static int cowID=1;
		int id;
		PlayerEntity curEntity;
		Player playerCow;
        
		// Use this for initialization
		void Start ()
		{
			tf = transform;
			rb = GetComponent<Rigidbody>();

			curEntity=GetComponent<PlayerEntity>();
			curEntity.init ();

			playerCow = gameObject.AddComponent<Player>();
			cowID++;
			id=cowID;
			playerCow.init(false, cowID, cowID, 1, true);
			playerCow.assignTeam("red", true);
			playerCow.nickname="Cow "+cowID;
			curEntity.insertPlayer(playerCow);

			curEntity.spawnTF=new GameObject().transform;
			curEntity.spawnTF.position=curEntity.tf.position;
			curEntity.spawnTF.rotation=curEntity.tf.rotation;

			// Later cows are slower: with the default 10, ids 2, 3 and 4 get speeds 8, 7 and 6; the counter is never
			// reset, so it counts in fives (id 5 gets 10 again) and no cow stops or runs backwards.
			speed-=id % 5;

			//enemy teams
			if(Game.s.isSoccerGame)
            { 
				// Ids alternate between targets, so cow 2 chases the ball and cow 3 chases the
				// Player-tagged object.
				if(id % 2==0) //even number
                {
					curEntity.assignTarget(GameObject.Find("SoccerBall"));
                }
				 else
                {
					curEntity.assignTarget(GameObject.FindGameObjectWithTag("Player"));
				}
            }
		}
		
		// Update is called once per frame
		void FixedUpdate () 
		{
			Quaternion startTf=transform.rotation;
			tf.LookAt (curEntity.targetTF.position);
			tf.rotation = Quaternion.Slerp(startTf, tf.rotation, 5 * Time.deltaTime);
			if (Vector3.Distance (tf.position, curEntity.targetTF.position) >20) 
			{
				rb.AddRelativeForce (0, 0, rb.mass * speed);
				// While the cow is rising, a downward force of 0.7 times mass times speed works
				// against its climb.
				if (rb.velocity.y > 0)
					rb.AddForce (0, -rb.mass * speed * 0.7f, 0);
			}
		}
	}
}
