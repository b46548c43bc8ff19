/*
 * Unity component holding an array of door hinge audio clips.
 */
using UnityEngine;

public class GameAudio : MonoBehaviour
{
    public AudioClip[] doorHingeClips;
}
