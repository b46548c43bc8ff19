/*
 * Drives a jet's exhaust particles, lens flare and halo from the owning car's speed. If the car
 * has a player, Start polls slowUpdate ten times a second. The flare and halo are shown only on
 * the local player's own car and follow the player's active state.
 */
using UnityEngine;

namespace Zalritor {
public class JetEffect : MonoBehaviour {

    private LensFlare _lensFlare;
    private Behaviour _halo;
    private ParticleSystem _particles;
    public float size = 1f;

    private bool isEnabled = true;
    private bool isPlayer;

    private mgCar car;
    private Game g;

    void Start () {
        g = GameObject.FindObjectOfType<Game>();
        car = transform.root.GetComponent<mgCar>();
        isPlayer = (car.player == g.client);

        _lensFlare = GetComponent<LensFlare>();
        _particles = GetComponent<ParticleSystem>();

        // Looked up by type name and cast to Behaviour; it is null when the object has none.
        _halo = GetComponent("Halo") as Behaviour;

        if (!isPlayer) _lensFlare.enabled = false;
        if (!isPlayer && _halo != null) _halo.enabled = false;

        if (car.player) this.InvokeRepeating("slowUpdate", 0.1f, 0.1f);
    }

    void setEnabled (bool _bool) {
        this.isEnabled = _bool;
        if (isPlayer) {
            _lensFlare.enabled = _bool;
            if (_halo != null) {
                _halo.enabled = _bool;
            }
        }
    }

    void slowUpdate () {

        if (car.player.isActive && !this.isEnabled) {
            setEnabled(true);
        } else if (!car.player.isActive && this.isEnabled) {
            setEnabled(false);
        }
        if (!this.isEnabled){
            return;
        }

        // For example, at a velocity of 80 the emission is 40, the start size is the smaller of
        // 1.2 and size, the start speed is the smaller of 40 and 40×size, and the flare brightness
        // is 0.04.
        float vel = car.curVelocityMag * 0.5f;
        _particles.emissionRate = Mathf.Clamp(vel, 0f, 100f);
        _particles.startSize = Mathf.Clamp(vel * 0.03f, 0f, size);
        _particles.startSpeed = Mathf.Clamp(vel, 0f, 40f*this.size);
        _lensFlare.brightness = vel * 0.001f;
    }

}
}
