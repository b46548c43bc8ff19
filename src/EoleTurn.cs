/*
 * Spins the object about its local X axis at 15 degrees per second.
 */
using System;
using UnityEngine;

[Serializable]
public class EoleTurn : MonoBehaviour
{
    public void Update()
    {
        transform.Rotate(-Vector3.left * 15 * Time.deltaTime, Space.Self);
    }
}
