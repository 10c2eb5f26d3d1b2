// Stand-in of the Unity engine (not the engine itself), written for this project's scripts:
// Camera with a plain pinhole projection computed from its transform.
namespace UnityEngine
{
    /// <summary>Projection: a point is taken into the camera's local frame (position and rotation of its transform; the
    /// camera looks along its local +Z with +Y up). Perspective, with the engine's default field of view of 60 degrees:
    /// screen = centre + (x/z, y/z) / tan(30 degrees) * (Screen.height/2), z = depth along forward. No clipping planes;
    /// a camera looking straight down (rotation Euler(90,0,0)) gives the plain top-down view: world +X is screen right,
    /// world +Z is screen up.</summary>
    public sealed class Camera : Behaviour
    {
        const float fieldOfView = 60f;

        /// <summary>The first enabled camera, on an active object tagged "MainCamera", in creation order.</summary>
        public static Camera main
        {
            get
            {
                foreach (var g in Engine.LiveObjects())
                {
                    if (!g.CompareTag("MainCamera") || !g.activeInHierarchy) continue;
                    var c = g.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        float PixelsPerUnitAt(float depth)
        {
            float half = Screen.height * 0.5f;
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return half / (tan * (depth == 0f ? 1E-6f : depth));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var t = transform;
            var v = Quaternion.Inverse(t.rotation) * (position - t.position);
            float k = PixelsPerUnitAt(v.z);
            return new Vector3(Screen.width * 0.5f + v.x * k, Screen.height * 0.5f + v.y * k, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var t = transform;
            float k = PixelsPerUnitAt(position.z);
            var v = new Vector3((position.x - Screen.width * 0.5f) / k, (position.y - Screen.height * 0.5f) / k, position.z);
            return t.position + t.rotation * v;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) => ScreenToWorldPoint(new Vector3(position.x * Screen.width, position.y * Screen.height, position.z));
    }
}
