// Stand-in for Unity's Canvas (UnityEngine): no layout pass to force here.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }
}
