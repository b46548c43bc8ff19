/*
 * Asset that stores a list of CharacterElement entries.
 */
using System.Collections.Generic;
using UnityEngine;

//PURPOSE: To hold CarElements that are specific to a mission or character
public class CharacterElementHolder : ScriptableObject {
	public List<CharacterElement> content;
}
