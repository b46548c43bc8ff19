// Small helpers and extension methods for web requests, numbers, vectors and transforms.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Zalritor {
    public static class mgExtensions {

        public static bool hasError(this UnityWebRequest www) {
            return !string.IsNullOrEmpty(www.error);
        }

        // the response body
        public static string text(this UnityWebRequest www) {
            // A request without a download handler yields an empty string rather than throwing.
            return www.downloadHandler == null ? string.Empty : www.downloadHandler.text;
        }

        // 1234567 -> "1,234,567"
        public static string commas(this int n) {
            // The invariant culture keeps the separator a comma in every locale; -1234 gives
            // "-1,234" and 0 gives "0".
            return n.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void DestroyChildren(this Transform tf) {
            // Counting down keeps each index valid if a removal shortens the child list.
            for (int i = tf.childCount - 1; i >= 0; i--)
                Object.Destroy(tf.GetChild(i).gameObject);
        }

        public static void HideChildren(this Transform tf) {
            // Only direct children are deactivated; their descendants become inactive in the
            // hierarchy but keep their own active flags.
            for (int i = 0; i < tf.childCount; i++)
                tf.GetChild(i).gameObject.SetActive(false);
        }

        public static List<GameObject> GetAllChildren(this GameObject go) {
            List<GameObject> children = new List<GameObject>();
            Transform tf = go.transform;
            for (int i = 0; i < tf.childCount; i++)
                children.Add(tf.GetChild(i).gameObject);
            return children;
        }

        public static Vector3 ClampY0(this Vector3 v) {
            return new Vector3(v.x, 0, v.z);
        }

        // v moved by up to range on each axis (y kept when flat)
        public static Vector3 rnd(this Vector3 v, float range, bool flat = false) {
            // Random.Range on floats is inclusive at both ends, so with range 2 each offset lies
            // in [-2, 2].
            return v + new Vector3(Random.Range(-range, range), flat ? 0 : Random.Range(-range, range), Random.Range(-range, range));
        }

        public static Vector3 RoundToInts(this Vector3 v) {
            // Mathf.Round sends halves to the even neighbour: 2.5 becomes 2 and 3.5 becomes 4.
            return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
        }

        // a new, unattached snapshot of the transform's pose under the same parent
        public static Transform Copy(this Transform tf) {
            Transform copy = new GameObject(tf.name + "-copy").transform;
            // Parenting without keeping the world position means that copying the three local
            // values reproduces the source's world pose at this moment; the caller owns the new
            // object.
            copy.SetParent(tf.parent, false);
            copy.localPosition = tf.localPosition;
            copy.localRotation = tf.localRotation;
            copy.localScale = tf.localScale;
            return copy;
        }
    }
}
