/*
 * Keeps this object's position on the first particle of a particle system each frame. If no system
 * is assigned, it uses the one on the same object, and it reuses a particle buffer sized to the
 * system's particle cap.
 */
using UnityEngine;

public class FollowParticle : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem m_System;
    private ParticleSystem.Particle[] m_Particles;

    public FollowParticle()
    {
    }

    private void LateUpdate()
    {
        this.InitializeIfNeeded();
        // The call copies at most the buffer length and returns the count copied. On zero live
        // particles the object stays where it last was.
        if (this.m_System.GetParticles(this.m_Particles) > 0)
        {
            base.transform.position = this.m_Particles[0].position;
        }
    }

    private void InitializeIfNeeded()
    {
        if (this.m_System == null)
        {
            this.m_System = base.GetComponent<ParticleSystem>();
        }
        // Regrows the buffer whenever the cap has risen since the last frame, so no live particle
        // is left out of the copy.
        if ((this.m_Particles == null) || (this.m_Particles.Length < this.m_System.main.maxParticles))
        {
            this.m_Particles = new ParticleSystem.Particle[this.m_System.main.maxParticles];
        }
    }
}
