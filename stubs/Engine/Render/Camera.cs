// Stand-in for Unity's Camera (UnityEngine): main-camera lookup and real perspective screen/world maths.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Perspective-only camera maths built from field of view, clip planes and the full screen's
    /// aspect, with no viewport rect or orthographic mode; main finds an active camera tagged
    /// MainCamera.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public sealed class Camera : Behaviour
    {
        float fov = 60f, near = 0.3f, far = 1000f;
        bool customProjection;
        Matrix4x4 projection;

        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public float fieldOfView { get { return fov; } set { fov = value; } }
        public float nearClipPlane { get { return near; } set { near = value; } }
        public float farClipPlane { get { return far; } set { far = value; } }

        internal float aspect { get { return Screen.height > 0 ? Screen.width / (float)Screen.height : 1f; } }
        float tanHalf { get { return (float)Math.Tan(fov * 0.5 * Math.PI / 180.0); } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection) return projection;
                Matrix4x4 m = new Matrix4x4();
                float t = tanHalf;
                m.m00 = 1f / (aspect * t);
                m.m11 = 1f / t;
                m.m22 = -(far + near) / (far - near);
                m.m23 = -2f * far * near / (far - near);
                m.m32 = -1f;
                return m;
            }
            set { projection = value; customProjection = true; }
        }

        public void ResetProjectionMatrix() { customProjection = false; }
        public void ResetWorldToCameraMatrix() { }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, t.right), y = Vector3.Dot(d, t.up), z = Vector3.Dot(d, t.forward);
            float w = Screen.width, h = Screen.height, th = tanHalf;
            float zz = Math.Abs(z) < 1e-7f ? (z < 0f ? -1e-7f : 1e-7f) : z;
            return new Vector3((x / (zz * th * aspect) * 0.5f + 0.5f) * w, (y / (zz * th) * 0.5f + 0.5f) * h, z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            float th = tanHalf;
            float nx = pos.x / Screen.width * 2f - 1f, ny = pos.y / Screen.height * 2f - 1f;
            Vector3 dir = t.right * (nx * th * aspect) + t.up * (ny * th) + t.forward;
            return new Ray(t.position + dir * near, dir);
        }
    }
}
