/*
 * Fires once on spawn: plays a random sound, pushes every rigidbody within the radius, damages
 * enemies in range, spawns a random effect prefab and scatters debris chunks. Values passed to
 * init take effect only if it is called before Start, which reads them once.
 */
using UnityEngine;
using Renvofen;

namespace Zalritor {

public class Explosion : MonoBehaviour {
	public GameObject[] fxPrefabs;
	private Transform tf;
	public float scaleFX = 1.0f;
	public float gravityModifier;
	
	private GameObject fxPrefab;
	private Vector3 inheritVel;
	
	public float force 			= 3000.0f;
	public float playerForceCoef	= 0.0001f;
	public float clientForceCoef = 0.8f;
	public float radius 		= 50.0f;
	public float damageCoef		= 1.0f;
	public float debriScale		= 5.0f;

	public AudioClip[] Sounds;

	void Awake()
	{
		tf 					= transform;
	}
	
	public void init(float force, float playerForceCoef, float radius, float damageCoef, Vector3 inheritVel)
	{
		this.force = force;
		this.playerForceCoef = playerForceCoef;
		this.radius = radius;
		this.damageCoef = damageCoef;
		this.inheritVel = inheritVel;
	}
	
	void Start () {
		Vector3 pos = transform.position;
		Collider[] colliders = Physics.OverlapSphere (pos, radius);

		if(Sounds.Length > 0)
		{
		AudioSource.PlayClipAtPoint (Sounds[Random.Range(0, Sounds.Length)], transform.position);
		} 
		foreach (Collider hit in colliders) {

			float appliedForce;
			appliedForce = force;

		// The push is heavily scaled down: the defaults 3000 * 0.0001 give an applied force of
		// 0.3.
		appliedForce *= playerForceCoef;

		if(hit.transform.root.tag == "Player")
		{
		PlayerEntity p = hit.transform.root.GetComponent<PlayerEntity>();
		// Player-tagged roots get a further cut (0.8 by default) and take no damage here.
		appliedForce *= clientForceCoef;
		}
		else if(hit.transform.root.tag == "Enemy")
		{
		PlayerEntity p = hit.transform.root.GetComponent<PlayerEntity>();
		if(p) {
			// Damage is negative and proportional to the applied force. It is dealt once per
			// collider in range, so a unit with several colliders is hit several times.
			float amount = -damageCoef * appliedForce * 0.00003f;
			p.addHealth(amount, PlayerEntity.InjuryCause.None);
		}
		}
        
		if (hit.GetComponent<Rigidbody>())
		{
		// Both the hit collider's own rigidbody and its root's rigidbody are pushed, with an
		// upward modifier of 1 lifting targets.
		hit.GetComponent<Rigidbody>().AddExplosionForce(appliedForce, pos, radius, 1.0f);
		}
		if (hit.transform.root.GetComponent<Rigidbody>())
		hit.transform.root.GetComponent<Rigidbody>().AddExplosionForce(appliedForce, pos, radius, 1.0f);
		}

		if(fxPrefabs.Length > 0)
		{
		int rndIndex 	= Random.Range(0, fxPrefabs.Length);
		if(fxPrefabs[rndIndex] == null)
		{
			print ("WARNING: Prefab Missing: #" + rndIndex);
			// A missing prefab ends Start early, so no gravity change or debris follows.
			return;
		}

		// The effect spawns raised by scaleFX and scaled by it, then is parented to the explosion.
		fxPrefab = Instantiate(fxPrefabs[rndIndex], transform.position + Vector3.up * scaleFX, Quaternion.identity);
		fxPrefab.transform.localScale = Vector3.one * scaleFX;
		fxPrefab.transform.parent = tf;
		
		if(inheritVel != Vector3.zero) { InheritVelocity inhVelScript = fxPrefab.AddComponent<InheritVelocity>();
		// The effect drifts with the source's velocity through InheritVelocity, with 0.95 passed
		// as its second value.
		inhVelScript.init(inheritVel, 0.95f);
		}
		
		if(gravityModifier != 0)
		{
			if(transform.childCount > 0)
			{
				// The freshly parented effect is already one of these children, so it is covered
				// here as well as below.
				for(int i = 0; i < transform.childCount; i++)
				{
					GameObject child =  transform.GetChild(i).gameObject;

					if(child.GetComponent<ParticleSystem>() != null){
						child.GetComponent<ParticleSystem>().gravityModifier = gravityModifier;
						}
					}
			}

			fxPrefab.GetComponent<ParticleSystem>().gravityModifier = gravityModifier;
			for(int c = 0; c < fxPrefab.transform.childCount; c++)
			{
				GameObject child = fxPrefab.transform.GetChild(c).gameObject;

				if(child.GetComponent<ParticleSystem>() != null){
				child.GetComponent<ParticleSystem>().gravityModifier = gravityModifier;
					}
			}
		}

		}

		if(debriScale > 0)
		{
		float _scale = debriScale;
		// Chunk count is twice debriScale, rounded down: 5 gives 10 chunks.
		for(int i=1; i<=Mathf.FloorToInt(_scale * 2); i++)
		{
			Vector3 chunkPos =new Vector3(Random.value * _scale, Random.value * _scale, Random.value * _scale) - (Vector3.one * _scale * 0.5f) + Vector3.up * _scale;
			// For scale 5 each offset ends within -1.25..1.25 on x and z and 1.25..3.75 on y, so
			// debris spawns above the blast.
			chunkPos *= 0.5f;
			float scale = _scale + Random.value * _scale;
			Vector3 veloMod = (chunkPos * 5f);
			// Chunks fly outward along their offset at five times its length, plus half the source
			// velocity.
			veloMod += inheritVel * 0.5f;
			Game.s.debriManager.createSkidChunk(tf.position + chunkPos, scale, veloMod);
		}
		}
	}
}

}
