// Stand-in of the engine's camera: it draws nothing; its screen and world math (orthographic and
// perspective, pixels from the bottom-left of the screen or target texture) is real, as the game's
// input and HUD read it.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = .3f;
        public float farClipPlane { get; set; } = 1000;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public float aspect => targetTexture ? targetTexture.width / (float)targetTexture.height : Screen.width / (float)Screen.height;
        public static Camera main => Object.FindObjectsByType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public void Render() => RenderTexture.Render(this);
        int pixelWidth => targetTexture ? targetTexture.width : Screen.width;
        int pixelHeight => targetTexture ? targetTexture.height : Screen.height;
        // Half the view height at one unit in front (perspective) or in all (orthographic).
        float HalfHeight => orthographic ? orthographicSize : Mathf.Tan(fieldOfView * .5f * Mathf.Deg2Rad);
        /// <summary>The ray from the near plane through a pixel: along the view for orthographic, from the eye for perspective.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float h = HalfHeight, x = (position.x / pixelWidth * 2 - 1) * h * aspect, y = (position.y / pixelHeight * 2 - 1) * h;
            Quaternion r = transform.rotation;
            if (orthographic) return new Ray(transform.position + r * new Vector3(x, y, nearClipPlane), r * Vector3.forward);
            Vector3 d = r * new Vector3(x, y, 1);
            return new Ray(transform.position + d * nearClipPlane, d);
        }
        /// <summary>Pixel x and y of a world point, and z its depth in front of the camera in world units.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight * (orthographic ? 1 : v.z);
            return new Vector3((v.x / (h * aspect) + 1) * .5f * pixelWidth, (v.y / h + 1) * .5f * pixelHeight, v.z);
        }
    }

}
