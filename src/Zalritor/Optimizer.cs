/*
 * Adjusts quality level, terrain detail, LOD bias, shadow distance, terrain shadows, water
 * reflections and reflection probes step by step to keep the game's average frame rate near
 * targetFPS. startOptimizer must be called from outside: it finds the terrain, water and
 * directional lights, records the terrain's detail values as upper limits and the current quality
 * level as the highest allowed, then starts the adjustment coroutine four seconds later. Each pass
 * compares Game.s.fpsAvg with the target, lowering settings when too slow and raising them back
 * when fast enough. Update holds key-driven toggles for listed objects and components.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Zalritor;
using UnityStandardAssets.Water;

namespace Zalritor
{

  public class Optimizer : MonoBehaviour
  {
    public bool isEnabled = true;
    public float targetFPS = 60f;
    public bool optimizeShadows = true;
    public bool optimizeLOD = true;
    public float minBaseMapDistance = 2000f;
    public float minDetailObjectDistance = 50f;
    bool castShadows = true;
    public GameObject[] dbActiveObjs;
    public MonoBehaviour[] dbEnabledComponents;
    public float forceTerrainDetailDist;
    public float forceTerrainTreeDist;
    Terrain t;
    public Terrain assignTerrain;
    public Terrain terrainReflection;
    List<Light> dirLights;
    PlanarReflection planarReflection;
    WaterBase waterBase;
    int origReflectionMask;
    bool terrainWantsToCastShadows;
    ReflectionProbe[] refProbes;
    bool refProbesAreOn = true;
    /// <summary>
    /// Upper limits the recovery branch raises the terrain back toward, captured in startOptimizer
    /// after any forced distances are applied.
    /// </summary>
    float maxTreeBillboardDistance, maxDetailObjectDensity, maxDetailObjectDistance, maxTreeDist;
    public float minTreeBillboardDistance = 100f;
    [SerializeField]
    float minTreeDist = 200f;

    int maxQualitySettingsLevel;

    /// <summary>
    /// The terrain argument wins over assignTerrain, and the first Terrain found in the scene is
    /// the last fallback; with no terrain the terrain steps are skipped but the other adjustments
    /// still run.
    /// </summary>
    public void startOptimizer(Terrain _terrain = null)
    {
      if (!isEnabled) return;

      maxQualitySettingsLevel = QualitySettings.GetQualityLevel();

      if (_terrain!=null)
        t = _terrain;
      else
        t = assignTerrain;

      if (t == null)
      {
        t = FindObjectOfType<Terrain>();
        print("Optimizer: found terrain: " + t);
      }

      if (t != null)
        print("Optimizer: Assigned Terrain: " + t.name);

      refProbes = FindObjectsOfType<ReflectionProbe>();

      GameObject wtr = GameObject.FindGameObjectWithTag("Water");
      if (wtr != null)
      {
        waterBase = wtr.GetComponent<WaterBase>();
        planarReflection = wtr.GetComponent<PlanarReflection>();

        // The original mask is kept so reflections can be restored after being cut to 0.
        if (planarReflection)
          origReflectionMask = (int)planarReflection.reflectionMask;
      }

      dirLights = new List<Light>();

      foreach (Light l in FindObjectsOfType<Light>())
        if (l.type == LightType.Directional)
          dirLights.Add(l);

      if (t!=null)
      {
        terrainWantsToCastShadows = t.castShadows;

        if (t.basemapDistance < minBaseMapDistance)
          t.basemapDistance = minBaseMapDistance;

        if (forceTerrainDetailDist > 0)
          t.detailObjectDistance = forceTerrainDetailDist;

        if (forceTerrainTreeDist > 0)
          t.treeDistance = forceTerrainTreeDist;

        maxTreeBillboardDistance = t.treeBillboardDistance;
        maxDetailObjectDensity = t.detailObjectDensity;
        maxDetailObjectDistance = t.detailObjectDistance;
        maxTreeDist = t.treeDistance;
      }

      Invoke("startSlowUpdate", 4f);
    }

    void startSlowUpdate()
    {
      StartCoroutine(slowUpdate());
    }

    IEnumerator slowUpdate()
    {
      while (isEnabled)
      {
        // dif is negative when running below target, e.g. fpsAvg 50 against 60 gives -10.
        float dif = Game.s.fpsAvg - targetFPS;

        // The pause is short when far from target and long near it: dif -10 waits 1.5 + 10/11 ≈
        // 2.41 s, dif 0 waits 11.5 s.
        float wait = 1.5f + (10 / (1f + Mathf.Abs(dif)));

        // _______________________________________________________ QUALITY LEVEL
        if (dif < -9)
        {
          // Quality drops only below -9 and rises only above 9, never below level 1 nor above the
          // level recorded in startOptimizer; the gap between the thresholds keeps it from
          // flipping back and forth. The false argument skips expensive changes.
          if (QualitySettings.GetQualityLevel() > 1)
            QualitySettings.DecreaseLevel(false);
        } else if (dif > 9)
        {
          if (QualitySettings.GetQualityLevel() < maxQualitySettingsLevel)
            QualitySettings.IncreaseLevel(false);
        }


        // ______________________________________________________ TERRAIN
        if (t !=null)
        {
          // THINGS THAT MAKE THINGS WORSE
          if (dif < -8)
          {
            // TERRAIN
            if (t.treeBillboardDistance > minTreeBillboardDistance)
              t.treeBillboardDistance -= 5f;
            if (t.detailObjectDensity > 0.025f)
              t.detailObjectDensity -= 0.025f;
            // Far below target, under -12, detail objects are removed entirely instead of thinned
            // by 0.025.
            if (dif < -12)
              t.detailObjectDensity = 0f;

            // Detail distance shrinks by 30% per pass, e.g. 100 to 70 to 49, and once at or below
            // minDetailObjectDistance it is set to 0.
            if (t.detailObjectDistance > minDetailObjectDistance)
              t.detailObjectDistance *= 0.7f;
            else
              t.detailObjectDistance = 0;

            // Tree distance also shrinks by 30% but is held at minTreeDist as its floor.
            if (t.treeDistance > minTreeDist)
              t.treeDistance *= 0.7f;
            else
              t.treeDistance = minTreeDist;

            if (t.heightmapPixelError < 100f)
              t.heightmapPixelError += 2f;

            // Below -15, once basemapDistance is at or below minBaseMapDistance, it drops to 0, and
            // the next such pass stops drawing trees and foliage.
            if (t.basemapDistance > minBaseMapDistance)
              t.basemapDistance *= 0.7f;
            else if (dif < -15)
            {
              if (t.basemapDistance > 0)
                t.basemapDistance = 0;
              else
                t.drawTreesAndFoliage = false;
            }

            // ___________________ Optimize LOD
            if (optimizeLOD)
              if (QualitySettings.lodBias > 1f)
              {
                QualitySettings.lodBias -= 0.1f;
              }

            // _________________ Optimize Shaodw Distance
            if (optimizeShadows)
              if (QualitySettings.shadowDistance > 0)
              {
                // Shadow distance shrinks by the frame-rate shortfall, e.g. 10 units at dif -10.
                QualitySettings.shadowDistance -= Mathf.Abs(dif);
              }

          }
            // THINGS THAT MAKE THINGS BETTER
          else if (dif > 2)
          {
            // Recovery begins just above 2 over target and moves terrain values back toward the
            // limits captured at startup.
            if (!t.drawTreesAndFoliage)
              t.drawTreesAndFoliage = true;

            if (t.treeBillboardDistance < maxTreeBillboardDistance)
              t.treeBillboardDistance += 5f;
            if (t.detailObjectDensity < maxDetailObjectDensity)
              t.detailObjectDensity += 0.025f;

            if (t.treeDistance < maxTreeDist)
              t.treeDistance += 50f;

            if (t.detailObjectDistance < maxDetailObjectDistance)
              t.detailObjectDistance += 5f;
            if (t.detailObjectDistance < minDetailObjectDistance)
              t.detailObjectDistance = minDetailObjectDistance;

            if (t.heightmapPixelError > 5f)
              t.heightmapPixelError -= 2f;

            // Base map distance grows by 150 per pass while under the fog end distance, and never
            // ends a pass below minBaseMapDistance.
            if (t.basemapDistance < RenderSettings.fogEndDistance)
              t.basemapDistance += 150f;

            if (t.basemapDistance < minBaseMapDistance)
              t.basemapDistance = minBaseMapDistance;

            // ___________________ Optimize LOD
            if (optimizeLOD)
              if (QualitySettings.lodBias<3f)
              {
                QualitySettings.lodBias += 0.1f;
              }

            // _________________ Optimize Shadow Distance
            if (optimizeShadows)
              if (QualitySettings.shadowDistance < 500)
              {
                QualitySettings.shadowDistance += Mathf.Abs(dif);
              }
          }

          if (terrainReflection)
          {
            // The reflection terrain copies the main terrain's pixel error so both render at the
            // same detail.
            terrainReflection.heightmapPixelError = t.heightmapPixelError;
          }
        }

        // ___________________________________________ TURN OFF SHADOWS
        if (optimizeShadows)
        {
          // Terrain shadows go off below -20 and back on above 2, and only if the terrain cast
          // shadows at startup; castShadows records the current state so each switch happens once.
          if (dif > 2)
          {
            if (!castShadows)
            {
              castShadows = true;
              if (t != null && terrainWantsToCastShadows)
                t.castShadows = true;

              // An extra pause of wait seconds follows each actual switch, on top of the one at
              // the end of the pass.
              yield return new WaitForSeconds(wait);
            }
          }
          else if (dif < -20f)
          {

            if (castShadows)
            {
              castShadows = false;
              if (t != null && terrainWantsToCastShadows)
                t.castShadows = false;

              yield return new WaitForSeconds(wait);
            }
          }
        }
        // ___________________________________________ TURN OFF WATER REFLECTIONS
        if (waterBase != null && planarReflection != null)
        {
          // Water reflections are cut by setting the mask to 0 below -8 and restored to the saved
          // mask above 15; the terrain reflection object is disabled and enabled with them.
          if (dif > 15)
          {
            if (planarReflection.reflectionMask != origReflectionMask)
            {
              planarReflection.reflectionMask = origReflectionMask;

              if (terrainReflection)
                terrainReflection.enabled = true;

              yield return new WaitForSeconds(wait);
            }
          }
          else if (dif < -8f)
          {
            if (planarReflection.reflectionMask != 0)
            {
              planarReflection.reflectionMask = 0;

              if (terrainReflection)
                terrainReflection.enabled = false;

              yield return new WaitForSeconds(wait);
            }
          }
        }
        // ___________________________________________ TURN OFF Reflection Probes
        if (refProbes.Length > 0)
        {
          // Probes go off below -10 and back on above 2, with refProbesAreOn preventing repeated
          // toggles.
          if (dif > 2 && !refProbesAreOn)
          {
            refProbesAreOn = true;
              foreach (ReflectionProbe rp in refProbes)
              rp.enabled = true;
          }
          else if (dif < -10f)
          {
            if (refProbesAreOn)
            {
              refProbesAreOn = false;
              foreach (ReflectionProbe rp in refProbes)
                rp.enabled = false;
            }
          }

        }

              yield return new WaitForSeconds(wait);
      }
    }

    [Space(10)]
    [SerializeField]
    bool allowRuntimeDebugging;
    /// <summary>
    /// With allowRuntimeDebugging set, number key n toggles dbActiveObjs[n-1] active, or with
    /// LeftShift held toggles dbEnabledComponents[n-1] enabled.
    /// </summary>
    void Update()
    {
            // _________________ Debugger
      if (allowRuntimeDebugging)
      {
        if (dbActiveObjs.Length > 0 && !Input.GetKey(KeyCode.LeftShift))
          for (int i = 1; i <= dbActiveObjs.Length; i++)
          {
            if (Input.GetKeyDown("" + i))
            {
              int index = i - 1;
              if (index < dbActiveObjs.Length)
              {
                dbActiveObjs[index].SetActive(!dbActiveObjs[index].activeSelf);
                print("OBJECT: " + dbActiveObjs[index] + " ACTIVE= " + dbActiveObjs[index].activeSelf);
              }
            }
          }
        if (dbEnabledComponents.Length > 0 && Input.GetKey(KeyCode.LeftShift))
          for (int i = 1; i <= dbEnabledComponents.Length; i++)
          {
            if (Input.GetKeyDown("" + i))
            {
              int index = i - 1;
              if (index < dbEnabledComponents.Length)
              {
                dbEnabledComponents[i - 1].enabled = !dbEnabledComponents[i - 1].enabled;
                print("COMPONENT: " + dbEnabledComponents[index] + " ENABLED= " + dbEnabledComponents[index].enabled);
              }
            }
          }
      }
    }
  }
}
