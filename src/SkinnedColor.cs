/*
 * Swaps the main texture of the skinned mesh's second material: "blue" picks colorTextures[0], any
 * other name colorTextures[1]. The renderer needs at least two materials and the array at least
 * two textures.
 */
using UnityEngine;

public class SkinnedColor : MonoBehaviour
{
  public Texture[] colorTextures;
  SkinnedMeshRenderer skinRenderer;

  void setNameColor(string colorName)
  {
    skinRenderer = GetComponent<SkinnedMeshRenderer>();
    Material[] mats = skinRenderer.materials.Clone() as Material[];
    if (colorName == "blue")
      mats[1].mainTexture = colorTextures[0];
    else
      mats[1].mainTexture = colorTextures[1];
    skinRenderer.materials = mats.Clone() as Material[];
  }
}
