/*
 * An enemy that pushes its rigidbody toward its PlayerEntity's target, which Awake sets to the
 * client's object. Awake caches components, initialises the entity, gives the minion a Player with
 * an id from a shared static counter, and lowers its speed according to that id. Start then
 * assigns it to the client's enemy team. FixedUpdate applies a distance-scaled force on every
 * other physics step, and sayOuch plays a random hurt clip, rate-limited across all minions.
 */
using UnityEngine;

namespace Zalritor
{
    public class Minion : MonoBehaviour
    {
        /// <summary>
        /// Shared by all minions and incremented before use, so the first minion gets id 2.
        /// </summary>
        public static int cID = 1;
        public float speed = 10;
        public string nickname = "Minion";
        public AudioClip[] ouchClips;

        [HideInInspector] public Transform tf;
        [HideInInspector] public Rigidbody rb;

        private int id;
        private PlayerEntity curEntity;
        private Player player;

        private int cFrame;
        private float timeOfLastBounce;
        /// <summary>
        /// Static, so the 0.2 s cooldown in sayOuch limits all minions together rather than each
        /// one.
        /// </summary>
        private static float lastOuchClipTime = 0;
        [SerializeField] private bool onGround = false;
        private bool headingTowardGoal = false;
        private bool withinGoal = false;
        private AudioSource audioSrc;

        public void Awake()
        {
            tf = transform;
            rb = GetComponent<Rigidbody>();
            curEntity = GetComponent<PlayerEntity>();
            audioSrc = GetComponent<AudioSource>();

            curEntity.init();
            // Makes FixedUpdate chase the client's object.
            curEntity.assignTarget(Game.s.client.gameObject);

            player = gameObject.AddComponent<Player>();
            cID++;
            id = cID;
            player.init(false, cID, cID, 1, true);
            player.nickname = nickname + " " + cID;
            curEntity.insertPlayer(player);

            speed -= id % 5; // the counter is never reset, so speeds cycle (8, 7, 6, 10, 9) instead of turning negative

            gameObject.tag = "Minion";
        }

        private void Start()
        {
            player.assignTeam(Game.s.client.enemyTeamName, false);
        }

        void OnDestroy()
        {

            StopAllCoroutines();
        }

        private void sayOuch()
        {
            // Skips the clip if any minion spoke within the last 0.2 s.
            if (Time.time - lastOuchClipTime < 0.2f)
                return;

            audioSrc.PlayOneShot(ouchClips[Random.Range(0, ouchClips.Length)]);
            // Pitch is randomised between 0.8 and 1.6.
            audioSrc.pitch = Random.Range(0.8f, 1.6f);
            lastOuchClipTime = Time.time;
        }

        void FixedUpdate()
        {
            if (!curEntity.targetTF)
                return;

            // Steps with an even count return early, so force is applied on odd-numbered steps
            // only.
            cFrame++;

            // avoid updating every frame (recalc freq):
            if (cFrame % 2 == 0)
                return;

            // Squared distance avoids a square root; 16 corresponds to 4 units.
            float sqrDistToTarget = Vector3.SqrMagnitude(tf.position - curEntity.targetTF.position);

            if (sqrDistToTarget > 16)  // are we far away enough from target? if not, we'll let hover in place
            {
                // Force is direction × mass × speed × clamp(sqrDist × 0.001, 1, 3). The multiplier
                // stays 1 up to about 31.6 units and reaches 3 at about 54.8 units. Multiplying by
                // mass keeps the acceleration the same whatever the mass.
                rb.AddForce((curEntity.targetTF.position - tf.position).normalized * rb.mass * speed * Mathf.Clamp(sqrDistToTarget * 0.001f, 1, 3));
            }
        }
    }
}
