/*
 * Aims a bot's gun each frame at either the client player or the soccer ball, and shoots when the
 * chosen target is in front of it. A random draw in the range from 0 to distance times health
 * decides which: below 90 means the player. At distance 30 and health 100, the player is chosen
 * about 3% of frames.
 */
using UnityEngine;

namespace Zalritor {
public class mgGunCow : mgGun {

	Transform soccerBallT;

	// Use this for initialization
	void Start () {
		soccerBallT=GameObject.Find("SoccerBall").transform;
	}
	
	// Update is called once per frame
	void Update () {
		if(g.client==null) return;

		// Spawn-protected bots hold fire while inactive or until spawnProtectionSecs have passed
		// since they were killed.
		if(pentity.isSpawnProtectable && pentity.player.isBot)
		{
			if(!pentity.isActive || pentity.player.secsSinceKilled<g.spawnProtectionSecs)
				return;
		}

		float distToPlayer=Vector3.Distance(tf.position, g.client.tf.position);
		isFiring=false;

		if(UnityEngine.Random.Range(0,distToPlayer*pentity.health)<90f) {
			Vector3 ae=(g.client.tf.position-pentity.tf.position);
			Vector3 aen=ae.normalized;
			float forwardDot=Vector3.Dot(tf.forward, aen);
			// A dot above 0.7 means the target is within about 45 degrees of the gun's forward
			// axis.
			if(forwardDot>0.7) {

				isFiring=true;
				Vector3 velocityPlayer=g.client.drivingCar.rb.velocity;
				float aheadCoef=UnityEngine.Random.Range(enemyFireAheadCoef, enemyFireAheadCoef*3f);
				// The aim leads the player by their velocity and forward axis, scaled by a random
				// factor between enemyFireAheadCoef and three times it, and sits one unit above
				// them.
				aimPos=g.client.tf.position+velocityPlayer*aheadCoef+g.client.tf.forward*distToPlayer*aheadCoef;
				aimPos.y=g.client.tf.position.y+1f;
			}
		}
		 else
        {
            
			Vector3 ae=(soccerBallT.position-pentity.tf.position);
			Vector3 aen=ae.normalized;
			float forwardDot=Vector3.Dot(tf.forward, aen);

			if(forwardDot>0.7) {

				isFiring=true;
				aimPos=soccerBallT.position;
			}
            
		}

        if (isFiring && Time.time - timeOfLastShot >= pentity.baseShootDelay) // this Update replaces mgGun's, which sets the delay shoot() waits
        {
            shoot();
        }
	}
}
}
