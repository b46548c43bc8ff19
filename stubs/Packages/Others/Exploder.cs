// Stand-in for the Exploder asset's ExploderObject: the exploded object is taken out of the scene (its visual fragments are not made).
using UnityEngine;

namespace Exploder
{
    public class ExploderObject : MonoBehaviour
    {
        public float Force = 30f;

        public void ExplodeObject(GameObject obj)
        {
            if (obj != null) obj.SetActive(false);
        }
    }
}
