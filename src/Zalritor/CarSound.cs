/*
 * Builds and drives the audio for one vehicle. init must run first: until it creates carAudio,
 * FixedUpdate does nothing. It adds turbo, skid, runway, jump and three crash sources on every
 * copy, plus looped engine, wind and water layers only when the car's player is the local client,
 * and makes all of them full 3D without Doppler. FixedUpdate then sets volumes and pitches each
 * physics step from the car's speed factor, water contact and ground type. Public methods trigger
 * one-shot sounds, and collisions spawn spark or grass effects plus a crash clip chosen by impact
 * strength, at most once per frame.
 */
using UnityEngine;

namespace Zalritor {
public class CarSound : MonoBehaviour
{
    private Game g;
    private mgCar car;

    /// <summary>
    /// FixedUpdate keeps the engine pitch between this value and maxEnginePitch.
    /// </summary>
    public float minEnginePitch = 0.5f;
	public float maxEnginePitch = 3.0f;
	/// <summary>
	/// With 0.5, a speed factor of 1 lifts the pitch from 0.5 to 1.0.
	/// </summary>
	public float enginePitchFactor = 0.5f;

    /// <summary>
    /// Engine layers mixed by speed: a single clip fades in with speed, and with several clips only
    /// the first three get a volume.
    /// </summary>
    public AudioClip[] engineReg;
    private AudioSource[] engineRegSrc;
    public AudioClip takeoffClip;
    public AudioClip windClip;
    public AudioClip waterClip;
    public AudioClip crashSnd1, crashSnd2, crashSnd3;
    public AudioClip crashSnd4, crashSnd5, crashSnd6;
    public AudioClip crashSnd7, crashSnd8, crashSnd9;
    public AudioClip jumpSound;
    public AudioClip skidSound_Street;
    public AudioClip skidSound_Dirt;
    public AudioClip skidSound_Snow;
    //
    public AudioClip snd_Explode;
    public AudioClip snd_Turbo;
    public AudioClip snd_TurboOff;
    public AudioClip snd_Splash;

    public float jumpVol = 0.5f;
    /// <summary>
    /// The jump volume during a fade; it is reset to jumpVol when the fade ends.
    /// </summary>
    private float _jumpVol = 1f;
    private AudioSource sndTurbo;
    private AudioSource TankAudio;
    private AudioSource windAudio;
    private AudioSource waterAudio;
    private AudioSource skidAudio;
    private AudioSource sndJump;
    private AudioSource carAudio;
    private AudioSource carAudio2;
    private AudioSource carAudio3;
	
    public float skidVol = 1.0f;
    public float engineVol = 0.5f;
	public float windVolume = 0.2f;
	public float turboVol = 0.5f;
    //
    private AudioSource runwayAudio;
    /// <summary>
    /// car.curSpeedFactor times 0.15, refreshed every FixedUpdate; all speed-based volumes and
    /// pitches come from it.
    /// </summary>
    private float curSpeedFactor;
    /// <summary>
    /// Game.cframe of the last crash sound, so that a second crash sound in the same frame is
    /// blocked.
    /// </summary>
    private int prevCrashFrame;

    // Ground

    private string curGroundType = string.Empty;

    /// <summary>
    /// Set by stopJump and cleared when the fade finishes or jump is called again.
    /// </summary>
    private bool fadeJumpVol;

    public void init () {
        g = Game.s;

        // In the garage the component destroys itself and creates no sources.
        if (g.isInGarage) {
            Destroy( this );
            return;
        }

        car = GetComponent<mgCar>();

        // Has no clip of its own; it only plays one-shots.
        sndTurbo = this.gameObject.AddComponent<AudioSource>();
        skidAudio = this.gameObject.AddComponent<AudioSource>();
        skidAudio.loop = true;
        skidAudio.volume = 0.0f;
        skidAudio.Play();
        skidAudio = this.gameObject.AddComponent<AudioSource>();
        skidAudio.loop = true;
        // Picks the clip for the scene's ground type and starts it silent; Skid raises the volume
        // later.
        setSkidAudio(g.groundType);
        runwayAudio = this.gameObject.AddComponent<AudioSource>();

        if (car.player.isClient){
            // Prepare multiple sources of engine sound:
            engineRegSrc = new AudioSource[1*this.engineReg.Length];
            int i = 0;
            foreach (AudioClip sndX in this.engineReg){
                AudioSource newSource = this.gameObject.AddComponent<AudioSource>();
                newSource.loop = true;
                newSource.clip = sndX;
                newSource.volume = 0.0f;
                newSource.Play();
                engineRegSrc[i] = newSource;
                i++;
            }
        }

        if (car.player.isClient) {
            if (windClip != null) {
                windAudio = this.gameObject.AddComponent<AudioSource>();
                windAudio.loop = true;
                windAudio.clip = windClip;
                windAudio.volume = 0.0f;
                windAudio.Play();
            }

            if (waterClip != null) {
                waterAudio = this.gameObject.AddComponent<AudioSource>();
                waterAudio.loop = true;
                waterAudio.clip = waterClip;
                waterAudio.volume = 0.0f;
                waterAudio.Play();
            }
        }

        this.sndJump = this.gameObject.AddComponent<AudioSource>();
        this.carAudio = this.gameObject.AddComponent<AudioSource>();
        this.carAudio2 = this.gameObject.AddComponent<AudioSource>();
        this.carAudio3 = this.gameObject.AddComponent<AudioSource>();

        // Runs after all sources are added so that every AudioSource on the object gets these
        // settings.
        foreach (AudioSource sndSrcX in this.gameObject.GetComponents<AudioSource>()){
            sndSrcX.dopplerLevel = 0.0f;
            sndSrcX.spatialBlend = 1.0f;  // 3d sound
        }
    }

    public void playRunwaySnd (AudioClip clip) {
        // Has its own source, so it does not cut the engine or crash sounds.
        runwayAudio.PlayOneShot( clip );
    }

    private void setSkidAudio (string groundType) {

        this.curGroundType = groundType;

        // Matching is case-sensitive. A ground type with no case keeps the previous clip, and
        // "Mud" shares the dirt clip.
        switch (groundType)
        {
            case "street":
                skidAudio.clip = skidSound_Street;
                break;
            case "dirt":
                skidAudio.clip = skidSound_Dirt;
                break;
            case "Mud":
                skidAudio.clip = skidSound_Dirt;
                break;
            case "snow":
                skidAudio.clip = skidSound_Snow;
                break;
        }

        // The clip restarts at volume zero; Skid raises it and FixedUpdate lets it decay.
        skidAudio.volume = 0.0f;
        skidAudio.Play();
    }


    public void explode () {
        if (snd_Explode != null){
            // Stopping carAudio first cuts any crash clip playing on that channel.
            carAudio.Stop();
            carAudio.PlayOneShot(snd_Explode, g.sfxVol);
        }
    }
    public void splash () {
        if (snd_Splash != null){
            carAudio.Stop();
            carAudio.PlayOneShot(snd_Splash, g.sfxVol);
        }
    }

    // double tap boost takeoff on land:
    public void takeOff () {
        if (takeoffClip != null) {
            // This spatial blend is never reset, so later turbo clips also play mostly 2D.
            sndTurbo.spatialBlend = 0.2f;
            sndTurbo.PlayOneShot(takeoffClip, turboVol);
        }
    }

    public void startTurbo () {
        if (sndTurbo != null) {
            sndTurbo.Stop();
            sndTurbo.PlayOneShot(snd_Turbo, (turboVol*g.sfxVol));
        }
    }
    public void stopTurbo () {
        if (sndTurbo != null) {
            sndTurbo.Stop();
            sndTurbo.PlayOneShot(snd_TurboOff, (turboVol*g.sfxVol));
        }
    }


    public void jump () {
        // A new jump cancels any fade in progress and restores the full jump volume.
        this.fadeJumpVol = false;
        this._jumpVol = this.jumpVol;
        sndJump.volume = _jumpVol;
        sndJump.PlayOneShot(jumpSound);
    }
    public void stopJump () {
        // sound fade out instead of stop():
        this.fadeJumpVol = true;
    }

    void FixedUpdate () {

        if (!carAudio) return;

        this.curSpeedFactor = car.curSpeedFactor * 0.15f;

        if (this.fadeJumpVol) {
            // The volume falls by 3% per step. From 0.5 it drops below 0.05 after 76 steps, which
            // is about 1.5 s at 50 steps per second.
            this._jumpVol *= 0.97f;
            if (this._jumpVol < 0.05f){
                this.fadeJumpVol = false;
                sndJump.Stop();
                this._jumpVol = this.jumpVol;
            } else {
                sndJump.volume = this._jumpVol;
            }
        }

        // Wind simulation on guest console:
		if (windAudio != null) {
            // With a planet, only the local client's wind follows curVelocityMag times playerFrict
            // times 8. Otherwise it follows the speed factor. Each step the Lerp moves halfway to
            // the target.
            if (g.hasPlanet) {
                // Atmospheric wind effect on player:
                if (car.player.isClient) {
                    // gradually trigger the wind sound on local client:
                    windAudio.volume = Mathf.Lerp(windAudio.volume, (car.curVelocityMag * g.planet.playerFrict * 8f), 0.5f);
                }
            } else {
                // Air resistance wind effect:
                windAudio.volume = Mathf.Lerp(windAudio.volume, (curSpeedFactor * windVolume * 5f), 0.5f);
            }

		}

        // Water resistance:
        if (waterAudio != null) {
            if (car.cOnWater > 0) {
                waterAudio.volume = Mathf.Lerp(waterAudio.volume, (curSpeedFactor * 5f), 0.5f);
            } else {
                // A Lerp with t of 1 sets the volume straight to zero as soon as water contact
                // ends.
                waterAudio.volume = Mathf.Lerp(waterAudio.volume, 0.0f, 1.0f);
            }
        }

        // Skid Noise Simulation:
        if (skidAudio) {
            // Offroad forces the dirt clip, otherwise the scene's ground type is used.
            // setSkidAudio runs only on a change because it restarts the clip.
            if (car.isOffroad) {
                if (curGroundType != "dirt") setSkidAudio("dirt");
            } else {
                if (curGroundType != g.groundType) setSkidAudio(g.groundType);
            }
            // Decays by 10% per step, so the skid fades out unless Skid keeps raising it.
            skidAudio.volume *= 0.9f;
        }

        // pitch up car engines at high speed:
        float enginePitch = minEnginePitch + (this.curSpeedFactor * this.enginePitchFactor);
        // For example, a speed factor of 2 gives 0.5 + 2×0.5 = 1.5, which is inside the default
        // clamp.
        enginePitch = Mathf.Clamp(enginePitch, minEnginePitch, maxEnginePitch);
        this.setPitch(enginePitch);

        if (engineRegSrc != null) {
            if (engineRegSrc.Length == 1) {
                engineRegSrc[0].volume = (curSpeedFactor*0.5f) * (engineVol*g.sfxVol);
            } else {
                // Mixing multiple engine sounds as the car thrust up in speed:
                if (engineRegSrc.Length > 0){
                    // The first layer fades out as the second fades in. With engineVol 0.5, sfxVol
                    // 1 and a speed factor of 0.6, the layers get 0.1, 0.15 and 0.3.
                    engineRegSrc[0].volume = ((1-curSpeedFactor)*0.5f) * (engineVol*g.sfxVol);
                }
                if (engineRegSrc.Length > 1){
                    engineRegSrc[1].volume = (curSpeedFactor*0.5f) * (engineVol*g.sfxVol);
                }
                if (engineRegSrc.Length > 2){
                    engineRegSrc[2].volume = ((curSpeedFactor-0.3f)*2f) * (engineVol*g.sfxVol);
                }
            }
        }

        // Pitch accelerates when going faster.

        if (windAudio) {
		    // The pitch starts at 0.5 at rest and rises by 2 per unit of speed factor.
		    windAudio.pitch = 0.5f + (curSpeedFactor*2);
		}

        if (waterAudio) {
		    waterAudio.pitch = 0.5f + (curSpeedFactor*2);
		}

    }

	float Sinerp(float start, float end, float value)
	{
        // Eases along a quarter sine: a value of 0.5 lands about 0.707 of the way from start to
        // end.
        return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
    }


    // play skid sound effects from client only:
    public void Skid (float vol) {
        // Only the local client plays skids. vol is scaled by skidVol, ignored below 0.1 and
        // capped at 1.
        if (!this.car.player.isClient) return;
        if (!skidAudio) return;

        vol *= this.skidVol;

        if (vol < 0.1) return;
        skidAudio.volume = Mathf.Clamp01(vol);
    }




    // some threats to crash sound: crash
    private void crash (double v) {
        if (!carAudio) return;
        // Only one crash sound can start per frame, even if several collisions arrive in that
        // frame.
        if (Game.cframe == this.prevCrashFrame) return;

        // Big bang!
        if (v >= 0.22 && v < 0.25) {
            carAudio.PlayOneShot(crashSnd1, 1f);
        }
        // Bang sounds in between on different sources:
        if (v >= 0.24 && v < 0.27) {
            carAudio2.PlayOneShot(crashSnd2, 1f);
        }
        if (v >= 0.26 && v < 0.31) {
            carAudio3.PlayOneShot(crashSnd3, 1f);
        }
        if (v >= 0.30 && v < 0.40) {
            carAudio.PlayOneShot(crashSnd4, 1f);
        }
        if (v >= 0.40 && v < 0.50) {
            carAudio2.PlayOneShot(crashSnd5, 1f);
        }
        if (v >= 0.50 && v < 0.60) {
            carAudio3.PlayOneShot(crashSnd6, 1f);
        }
        if (v >= 0.60 && v < 0.70) {
            carAudio.PlayOneShot(crashSnd7, 1f);
        }
        if (v >= 0.70 && v < 0.80) {
            carAudio2.PlayOneShot(crashSnd8, 1f);
        }
        if (v >= 0.80) {
            carAudio3.PlayOneShot(crashSnd9, 1f);
        }

        this.prevCrashFrame = Game.cframe;
    }


    void OnCollisionEnter (Collision col) {
        if (!this.car) {
            return;
        }
        // Optimized cars get no collision sounds or effects.
        if (this.car.optimized) {
            return;
        }

        float v;

        // The strength is the relative speed divided by 100 and capped at 1, so 50 m/s gives 0.5.
        v = Mathf.Clamp01(col.relativeVelocity.magnitude * 0.01f);

        if (col.contacts.Length > 0) {
            // Scales the strength by how head-on the hit is. A 50 m/s hit at 60° to the contact
            // normal gives 0.25, which plays only crashSnd2.
            v *= Mathf.Clamp01(Mathf.Abs(Vector3.Dot(col.relativeVelocity.normalized, col.contacts[0].normal)));

            if (this.car.fx_spark != null){
                GameObject fx;
                // Grass is chosen by the tag on the other object's root. The effect is turned to
                // face along the normal and destroyed after two seconds.
                if (col.transform.root.tag == "Grass") {
                    fx = Instantiate(this.car.fx_grass, col.contacts[0].point, Quaternion.identity);
                } else {
                    fx = Instantiate(this.car.fx_spark, col.contacts[0].point, Quaternion.identity);
                }
                fx.transform.LookAt(fx.transform.position + col.contacts[0].normal);
                Destroy(fx, 2f);
            }

            this.crash(v);
        }
    }


    private void setPitch (float pitch) {
        // A pitch of zero or less is logged and skipped; otherwise every engine layer gets the
        // same pitch.
        if (pitch <= 0){
            print("WARNING: pitch=" + pitch);
            return;
        }

        if (this.engineRegSrc == null) return;
        int i = 0;
        foreach (AudioSource sndX in this.engineRegSrc){
            if (i >= 0) {
                sndX.pitch = pitch;
            }
            i++;
        }
    }


}
}
