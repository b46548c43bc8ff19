/*
 * On start, plays one randomly chosen clip from sounds through the attached AudioSource.
 */
using System;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(AudioSource))]
public class calvetorSound : MonoBehaviour
{
    public AudioClip[] sounds;

    AudioSource audioSource;


    public void Start()
    {
        if (GetComponent(typeof(AudioSource)))
            audioSource = GetComponent<AudioSource>();
        if (audioSource && sounds.Length > 0)
        {
            // Integer Range excludes the maximum, so three clips give index 0, 1 or 2.
            audioSource.clip = sounds[UnityEngine.Random.Range(0, sounds.Length)];
            audioSource.Play();
        }
    }
}
