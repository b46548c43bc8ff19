/*
 * Hides child renderers that are far from the main camera, with a cutoff that grows with each
 * model's bounds and with the game's average frame rate. Start caches the renderer transforms and
 * starts a coroutine that checks every 0.3 s, but only rechecks all models once the camera has
 * moved more than increment units since the last pass or a rescan was requested. A destroyed child
 * makes the pass rescan the children and force the next pass.
 */
using UnityEngine;
using System.Collections;


namespace Zalritor
{
  class mgLOD : MonoBehaviour
  {
    bool isEnabled = true;
    public float minDist = 35f;
    public int increment = 10;
    public float fpsInfluence = 0.3f;

    Vector3 lastCamPos;
    [HideInInspector]
    bool forceUpdate = false;
    Transform[] hideModels;
    Transform tf;
    Transform camTf;
    bool physicsEnabled = true;
    Game g;
    public float bias = 0.4f;


    /// <summary>
    /// Turns collision detection on or off for the Rigidbody on each renderer and on its parent,
    /// rescanning children first; a call with the state already set does nothing.
    /// </summary>
    void enablePhysics(bool _bool)
    {
      if (physicsEnabled == _bool)
        return;

      updateHideModels();

      foreach (var t in hideModels)
      {
        if (t.parent && t.parent.GetComponent<Rigidbody>())
          t.parent.GetComponent<Rigidbody>().detectCollisions = _bool;

        if (t.GetComponent<Rigidbody>())
          t.GetComponent<Rigidbody>().detectCollisions = _bool;
      }

      physicsEnabled = _bool;
    }

    void Start()
    {
      g = Game.s;
      tf = transform;
      camTf = Camera.main.transform;

      updateHideModels();

      lastCamPos = camTf.position;
      StartCoroutine(startUpdate());
    }

    IEnumerator startUpdate()
    {
      while (isEnabled)
      {
        if (Vector3.Distance(lastCamPos, camTf.position) > increment || forceUpdate)
        {
          forceUpdate = false;
          // Example: bias 0.4, fpsAvg 60 and fpsInfluence 0.3 give 0.4 * (10 + 18) = 11.2, so a
          // model with extents magnitude 2 hides beyond 35 + 22.4 = 57.4 units.
          float sizeBias = bias * (10f + Game.s.fpsAvg * fpsInfluence);

          foreach (var t in hideModels)
          {
            if (t==null)
            {
              updateHideModels();
              forceUpdate = true;
              break;
            }

            if (Vector3.Distance(t.position, camTf.position) > minDist + t.GetComponent<Renderer>().bounds.extents.magnitude * sizeBias)
              t.GetComponent<Renderer>().enabled = false;
            else if (t.gameObject.GetComponent<Rigidbody>() && t.gameObject.GetComponent<Rigidbody>().IsSleeping())
            {
              t.GetComponent<Renderer>().enabled = true;
              // A body that was asleep gets Sleep again after its renderer is shown, so it stays
              // at rest.
              t.gameObject.GetComponent<Rigidbody>().Sleep();
            }
            else
              t.GetComponent<Renderer>().enabled = true;
          }
          lastCamPos = camTf.position;
        }

        yield return new WaitForSeconds(0.3f);
      }
    }

    void updateHideModels()
    {
      if (!isEnabled)
        return;

      Renderer[] renderers = GetComponentsInChildren<Renderer>();
      hideModels = new Transform[renderers.Length];
      for (int i = 0; i < renderers.Length; i++)
        hideModels[i] = renderers[i].transform;
    }
  }
}
