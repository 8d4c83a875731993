// Stand-in for Unity's Camera: not the engine; only what the game calls. Every camera here is orthographic.

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderTexture targetTexture;
        float fixedAspect = -1f;

        // The first active, enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        // Follows the screen until set, as Unity's.
        public float aspect { get => fixedAspect > 0f ? fixedAspect : pixelWidth / (float)pixelHeight; set => fixedAspect = value; }

        // Screen pixels from the bottom left; z is the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float nx = v.x / (orthographicSize * aspect), ny = v.y / orthographicSize;
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Quaternion r = transform.rotation;
            return new Ray(transform.position + r * Local(position, nearClipPlane), r * Vector3.forward);
        }

        // The camera-space point under a screen point at depth z.
        Vector3 Local(Vector3 screen, float z)
        {
            float nx = screen.x / pixelWidth * 2f - 1f, ny = screen.y / pixelHeight * 2f - 1f;
            return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
        }
    }
}
