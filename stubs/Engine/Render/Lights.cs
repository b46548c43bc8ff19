// Stand-in for Unity's Light, LensFlare, ReflectionProbe, Cloth and TextMesh (UnityEngine): held values.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public float spotAngle { get; set; } = 30f;
    }

    public sealed class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }

    /// <summary>
    /// ReflectionProbe and Cloth hold nothing here, unlike Unity's, which carry many settings.
    /// </summary>
    public sealed class ReflectionProbe : Behaviour { }

    public sealed class Cloth : Component { }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}
