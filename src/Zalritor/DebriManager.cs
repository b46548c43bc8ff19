/*
 * Keeps a fixed pool of debris rigidbodies that are created once, parked far below the map and
 * asleep, and reused in round-robin order. createSkidChunk places, sizes and launches the next
 * chunk in the pool. FixedUpdate adds extra gravity to chunks that are awake. The pool and its
 * arrays exist only when skidChunksEnabled is true at Start.
 */
using UnityEngine;
namespace Zalritor{
public class DebriManager : MonoBehaviour {
	public bool skidChunksEnabled = true;
	public GameObject skidChunkPrefab;
	public int totalSkidChunks = 64;
	public float drag;
	public float xtraGrav = 2;
	private mgPlanet planet;
	private float physicsGravMag;
	private GameObject[] skidChunks;
	private Rigidbody[] rbs;
	private int cSkidChunk;
	private Transform worldTF;
	private Vector3 gravityDir = Vector3.down;


	// Use this for initialization
	void Start () {
		if(!skidChunksEnabled){
			return;
		}
		physicsGravMag = Physics.gravity.magnitude;
		planet = FindObjectOfType<mgPlanet>();

		Transform debriParent = new GameObject("SkidChunks").transform;
		if (MapManager.s && MapManager.s.worldTF){
			debriParent.transform.parent = MapManager.s.worldTF;
		}
		
		skidChunks = new GameObject[totalSkidChunks];
		rbs = new Rigidbody[totalSkidChunks];
		for (int i=0;i<skidChunks.Length;i++){
			skidChunks[i] = Instantiate(skidChunkPrefab);
			skidChunks[i].transform.parent = debriParent;
			// Each chunk is parked at a different depth, 9999 plus its index below the origin, so
			// idle chunks don't overlap.
			skidChunks[i].transform.position = Vector3.down*(i+9999);
			Rigidbody rb = skidChunks[i].GetComponent<Rigidbody>();
			rb.drag = drag;
			rbs[i] = rb;
			rb.Sleep();
			if (planet){
				planet.addRigidbody(rb);
			}
		}
	}//****************
	void FixedUpdate(){
		if(xtraGrav>0 && rbs!=null){
			// Acceleration in multiples of world gravity. With the default xtraGrav of 2, chunks
			// fall about three times as fast as normal. Sleeping chunks get no force.
			Vector3 force = gravityDir*xtraGrav*physicsGravMag;
			for(int i=0;i<rbs.Length;++i){
				if(!rbs[i].IsSleeping()){
					rbs[i].AddForce(force, ForceMode.Acceleration);
				}
			}
		}
	}//*****************
	public void createSkidChunk(Vector3 pos, float sc, Vector3 vel){
		if(!skidChunksEnabled){
			return;
		}
		// Randomizes the size to between half and all of sc. That size also sets mass and scales
		// the launch velocity.
		sc = (sc+Random.value*sc)/2;
		// Ring buffer: with 64 chunks, the 65th call reuses slot 0 wherever that chunk is.
		if (cSkidChunk>=skidChunks.Length){
			cSkidChunk = 0;
		}
		skidChunks[cSkidChunk].transform.position = pos;
		skidChunks[cSkidChunk].transform.localScale = new Vector3(sc,sc,sc);
		Rigidbody skidChunkRB = skidChunks[cSkidChunk].GetComponent<Rigidbody>();
		skidChunkRB.velocity = vel*sc;
		skidChunkRB.mass = sc;
		// Skips collisions for new chunks when the average frame rate drops below 50, which trades
		// debris contact for speed.
		if (Game.s.fpsAvg<50){
			skidChunkRB.detectCollisions = false;
		} else {
			skidChunkRB.detectCollisions = true;
		}
		cSkidChunk++;
	}//****************
}//********************
}
