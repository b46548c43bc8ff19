/*
 * Plays out one shot for a gun: a team-coloured muzzle flash, a projectile that it fires and
 * shields from its own shooter, car recoil, an ejected shell and a sound. Each shot that passes
 * the checks in shoot spends one round of cAmmo, and shooting stops at zero unless InfinityAmmo
 * refills it. fire must run on the projectile before the collision-ignore loop, since that loop
 * reads proj.player, which fire assigns.
 */
using UnityEngine;

namespace Zalritor {
    [RequireComponent(typeof(AudioSource))]
    public class WeaponLauncher : MonoBehaviour {
        public GameObject projectilePrefab;
        public bool raycastFromCamera;
        public bool InfinityAmmo = false;
        public float turboJuiceCost = 1f;
        public int cAmmo = 10;
        public int AmmoMax = 10;
        public GameObject shellObj;
        public float ShellLifeTime = 4f;
        public float shellScale = 1.5f;
        public int ShellOutForce = 300;
        public GameObject Muzzle;
        public GameObject[] MuzzleColors;
        public float MuzzleLifeTime = 2f;
        public AudioClip[] gunSounds;
        public float gunSoundsVol = 0.5f;
        public float recoilForceMag;
        float nextFireTime;
        GameObject target;
        AudioSource asrc;
        Transform tf;
        Game g;
        Collider[] entityColliders;

        /// <summary>
        /// Caches the transform and makes sure an AudioSource exists, reusing one or adding one,
        /// with doppler off and fully 3D blending.
        /// </summary>
        void Awake() {
            tf = transform;            
            if (!asrc) {
                asrc = GetComponent<AudioSource>();
                if (!asrc) {
                    asrc = gameObject.AddComponent<AudioSource>();
                }
                asrc.dopplerLevel = 0;
                asrc.spatialBlend = 1;
            }
        }

        public void shoot(mgGun gun) {            
            if (gun == null)
                return;
            g = Game.s;
            // The aim point is taken into the fire point's local space; a shot is refused when it
            // lies more than one unit behind the muzzle and within 0.8 vertically, e.g. local (0,
            // 0, -5) returns while (0, 2, -5) still fires.
            Vector3 relAimPos = gun.firePoint.InverseTransformPoint(gun.aimPos);
            if (relAimPos.z < -1 && Mathf.Abs(relAimPos.y) < 0.8f)
                return;
            // Forcing one round lets the decrement below leave zero while every call still passes
            // the ammo check.
            if (InfinityAmmo)
                cAmmo = 1;
            if (cAmmo > 0) {
                float distFromCam = Vector3.Distance(tf.position, Camera.main.transform.position);                
                nextFireTime = Time.time;                
                cAmmo--;
                // Turbo is charged only while above zero, so 0.5 left with a cost of 1 ends at
                // -0.5.
                if (gun.player.isInCar && gun.player.drivingCar.turboJuice > 0)
                    gun.player.drivingCar.turboJuice -= turboJuiceCost;
                if (MuzzleColors.Length > 0) {
                    if (gun.player.teamName == "blue") {
                        Muzzle = MuzzleColors[0];
                    } else {
                        Muzzle = MuzzleColors[1];
                    }
                }
                if (Muzzle) {
                    GameObject muzzle = Instantiate(Muzzle, gun.firePoint.position, transform.rotation);
                    muzzle.transform.parent = gun.firePoint;
                    muzzle.transform.LookAt(gun.aimPos);
                    Destroy(muzzle, MuzzleLifeTime);
                }
                if (projectilePrefab) {
                    Vector3 projPos = gun.firePoint.position;
                    // When the aim point lies less than 0.4 ahead of the muzzle, the spawn point
                    // is pulled back 0.4 along its forward axis.
                    if (relAimPos.z < 0.4f)
                        projPos -= gun.firePoint.forward * 0.4f;
                    GameObject go = Instantiate(projectilePrefab, projPos, Quaternion.identity);
                    mgProjectile proj = go.GetComponent<mgProjectile>();
                    // Only the local client's and bots' projectiles get doDamage, which gates the
                    // HitBox damage call in mgProjectile.Update.
                    if (gun.player == g.client || gun.player.isBot)
                        proj.doDamage = true;
                    go.transform.LookAt(gun.aimPos, Vector3.up);
                    proj.fire(gun.player, go, raycastFromCamera && gun.player.isClient);                    
                    if (gun.player.isInCar) {
                        gun.player.drivingCar.rb.AddForce(-go.transform.forward * recoilForceMag, ForceMode.Acceleration);
                    }
                    if (proj.rb != null) {
                        // The projectile ignores every enabled collider of the shooter's current
                        // entity so it cannot strike whoever fired it.
                        Collider projCol = proj.rb.GetComponent<Collider>();
                        foreach (Collider col in proj.player.curEntity.colliders) {
                            if (col.enabled)
                                Physics.IgnoreCollision(projCol, col);
                        }
                    }
                }
                // Shells appear only within 60 units of the main camera, start offset by up plus
                // right, inherit the gun's velocity and get twice ShellOutForce along that offset
                // plus a random part.
                if (shellObj && distFromCam < 60) {
                    Vector3 dir = tf.up + tf.right;
                    Vector3 shellPos = tf.position + dir * 0.3f;
                    GameObject shellInstance = Instantiate(shellObj, tf.position + dir, UnityEngine.Random.rotation);
                    shellInstance.transform.localScale = new Vector3(shellScale, shellScale, shellScale);
                    Rigidbody shellRig = shellInstance.GetComponent<Rigidbody>();
                    shellRig.velocity = gun.rb.velocity;
                    shellRig.AddForce(dir * 2 * ShellOutForce + Game.getRndVector(1) * ShellOutForce);
                    Destroy(shellInstance.gameObject, ShellLifeTime);
                }
                // A random clip plays at the global effects volume times gunSoundsVol, e.g. 0.8 ×
                // 0.5 = 0.4.
                if (gunSounds.Length > 0 && asrc) {
                    asrc.PlayOneShot(gunSounds[UnityEngine.Random.Range(0, gunSounds.Length)], g.sfxVol * gunSoundsVol);
                }                
            }            
        }        
    }
}
