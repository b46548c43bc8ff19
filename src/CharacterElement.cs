// One serializable entry of a CharacterElementHolder's list.
using System;

[Serializable]
public class CharacterElement {
}
