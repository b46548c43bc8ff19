using UnityEngine;

public class StringHolder : ScriptableObject
{
	// must declare and initialize string (or any other literals)
	// inside an array.
	public string[] content;
}
