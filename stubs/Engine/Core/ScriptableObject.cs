// Stand-in for Unity's ScriptableObject (UnityEngine): a plain asset object holding fields.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { }
    }
}
