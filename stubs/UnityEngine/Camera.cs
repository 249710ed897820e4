// Plain stand-in of the engine's camera: it draws nothing; its screen and world math is what the
// game's input and HUD read.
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
        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, transform.forward);
        public Vector3 WorldToScreenPoint(Vector3 position) => Vector3.zero;
    }

}
