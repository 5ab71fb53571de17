// Stand-in for the Unity engine's Camera: real projection between the world and the screen; it draws nothing.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_Near = 0.3f;
        [SerializeField] float m_Far = 1000f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] Rect m_Rect = new Rect(0, 0, 1, 1);
        [SerializeField] float m_Aspect = -1f;

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_Near; } set { m_Near = value; } }
        public float farClipPlane { get { return m_Far; } set { m_Far = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public Rect pixelRect { get { return new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height); } }
        public float aspect { get { return m_Aspect > 0f ? m_Aspect : pixelRect.width / pixelRect.height; } set { m_Aspect = value; } }
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public static Camera main
        {
            get { return allCameras.FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")); }
        }
        public static Camera[] allCameras
        {
            get { return Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray(); }
        }
        /// <summary>
        /// Unity's Camera.current is the camera that is rendering at that moment and is null
        /// outside rendering, but this stub always answers the same camera as main.
        /// </summary>
        public static Camera current { get { return main; } }

        float TanHalf { get { return Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); } }

        /// Screen pixels to the camera's local frame at a distance along its view.
        Vector3 ScreenToLocal(Vector3 s, float z)
        {
            Rect r = pixelRect;
            float nx = (s.x - r.x) / r.width * 2f - 1f, ny = (s.y - r.y) / r.height * 2f - 1f;
            if (m_Orthographic) return new Vector3(nx * m_OrthographicSize * aspect, ny * m_OrthographicSize, z);
            return new Vector3(nx * TanHalf * aspect * z, ny * TanHalf * z, z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 l = transform.InverseTransformPoint(world);
            Rect r = pixelRect;
            float nx, ny;
            if (m_Orthographic) { nx = l.x / (m_OrthographicSize * aspect); ny = l.y / m_OrthographicSize; }
            else
            {
                float z = Mathf.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
                nx = l.x / (z * TanHalf * aspect); ny = l.y / (z * TanHalf);
            }
            return new Vector3(r.x + (nx + 1f) * 0.5f * r.width, r.y + (ny + 1f) * 0.5f * r.height, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 screen) { return transform.TransformPoint(ScreenToLocal(screen, screen.z)); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { Rect r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
        public Ray ScreenPointToRay(Vector3 screen)
        {
            Vector3 near = transform.TransformPoint(ScreenToLocal(screen, m_Near));
            Vector3 far = transform.TransformPoint(ScreenToLocal(screen, m_Orthographic ? m_Far : 1f + m_Near));
            return new Ray(near, m_Orthographic ? transform.forward : far - transform.position);
        }
        public Ray ViewportPointToRay(Vector3 v) { return ScreenPointToRay(ViewportToScreenPoint(v)); }
        /// <summary>
        /// Render has an empty body here, while Unity's Camera.Render draws the camera's view into
        /// its target at once.
        /// </summary>
        public void Render() { }
        public void CopyFrom(Camera other)
        {
            Serialization.CopyFields(other, this, null);
            cullingMask = other.cullingMask; depth = other.depth; backgroundColor = other.backgroundColor; clearFlags = other.clearFlags;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }
    }
}
