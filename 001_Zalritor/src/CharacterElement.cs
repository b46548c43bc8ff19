// Stand-in for the game's missing CharacterElement: one serializable entry of a CharacterElementHolder's list.
using System;

[Serializable]
public class CharacterElement {
}
