/*
 * Periodically compares this object's distance to the main camera with MaxDist, and turns the
 * listed objects and components on or off together. Squared distances avoid a square root on each
 * check.
 */
using UnityEngine;

namespace Zalritor{
public class DisableDist : ExposableMonobehaviour
{
  public GameObject[] objs;
  public MonoBehaviour[] components;
  /// <summary>
  /// Serialized data loads straight into this field without running the setter, which is why Start
  /// recomputes the squared value.
  /// </summary>
  [HideInInspector, SerializeField] float maxDist;
	private float maxDistSqr;
  [ExposeProperty]
  public float MaxDist
  {
    get { return maxDist; }
    set
    {
      maxDist = value;
      // Keeps the cached square in sync whenever MaxDist is set through the property.
      maxDistSqr = MaxDist*MaxDist;
    }
  }
  public float checkRate = 1f;
  private Transform tf;
  private Transform camTF;
  private PlayerEntity pentity;
  private bool hasPentity = false;

  void Start()
  {
    tf = transform;
    camTF = Camera.main.transform;
    maxDistSqr = MaxDist*MaxDist;
    pentity = GetComponent<PlayerEntity>();
    hasPentity = (pentity == null) ? false : true;
    // A checkRate of zero or less checks only once, at Start.
    if(checkRate > 0f)
      InvokeRepeating("slowUpdate", 0f, checkRate);
    else
      slowUpdate();
  }
  void slowUpdate()
  {
    // some DisableDist objects dont move, tho some that do inherit PlayerEntity
    if(hasPentity)
      if(pentity.isActive==false)
        return;

    // With MaxDist 100 the limit is 10000; at 120 units, 14400 exceeds it, so everything is
    // disabled.
    if((tf.position - camTF.position).sqrMagnitude > maxDistSqr)
    {
      for(int i=0; i<objs.Length; i++)
        objs[i].SetActive(false);
      for(int i=0; i<components.Length; i++)
        components[i].enabled = false;
    }
    else
    {
      for(int i=0; i<objs.Length; i++)
        objs[i].SetActive(true);
      for(int i=0; i<components.Length; i++)
        components[i].enabled = true;
    }
  }


}
}
