/*
 * Declares a marker attribute that can be used only on properties, plus an empty MonoBehaviour
 * base.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Property)]
public class ExposePropertyAttribute : Attribute {}

public class ExposableMonobehaviour : MonoBehaviour {
}
