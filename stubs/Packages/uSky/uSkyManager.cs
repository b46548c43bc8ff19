// Stand-in for uSky's uSkyManager: the time of day (Timeline, 0..24 hours) that wraps round while the sky updates.
using UnityEngine;

public class uSkyManager : MonoBehaviour
{
    public float Timeline = 17f;
    public bool SkyUpdate = true;

    public float Timeline01 { get { return Timeline / 24f; } }

    void Update()
    {
        if (!SkyUpdate) return;
        if (Timeline >= 24f) Timeline = 0f;
        if (Timeline < 0f) Timeline = 24f;
    }
}
