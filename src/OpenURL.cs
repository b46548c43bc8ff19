/*
 * Hands the URL field to Application.OpenURL whenever open() is invoked.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour {

    public string URL = string.Empty;

    public void open()
    {
        Application.OpenURL(URL);
    }
}
