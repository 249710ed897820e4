/*
 * Creates the orthographic main camera and moves it each frame. While fighting it drifts toward
 * the player, it keeps a minimum view size, and it adds a decaying shake that is hidden while
 * paused.
 */
using UnityEngine;

namespace SnowballSquad
{
    public sealed class CameraController : MonoBehaviour
    {
        private MatchManager match;
        private float shake;
        private Vector3 basePosition;
        public Camera View{get;private set;}

        public void Initialize(MatchManager owner)
        {
            match=owner;
            View=gameObject.AddComponent<Camera>();gameObject.tag="MainCamera";
            View.orthographic=true;View.nearClipPlane=.1f;View.farClipPlane=90;
            View.backgroundColor=new Color(.70f,.83f,.87f);View.clearFlags=CameraClearFlags.SolidColor;
            transform.rotation=Quaternion.Euler(49,0,0);
            basePosition=new Vector3(0,23,-19.4f);transform.position=basePosition;
            gameObject.AddComponent<AudioListener>();
        }

        /// <summary>
        /// Keeps the stronger of the current and the new shake, so a weak hit cannot cut short a
        /// strong one.
        /// </summary>
        public void Shake(float strength)=>shake=Mathf.Max(shake,strength);

        private void LateUpdate()
        {
            // orthographicSize is the half-height: aspect 1.0 gives 15.5, so at least 15.5 units
            // stay visible on each side, while at 16:9 15.5/1.78≈8.7 loses to the 11.5 floor.
            View.orthographicSize=Mathf.Max(11.5f,15.5f/View.aspect);
            float dt=Time.unscaledDeltaTime;shake=Mathf.MoveTowards(shake,0,dt*1.2f);
            Vector3 focus=new Vector3(0,23,-19.4f);
            if(match.Player&&match.Phase==MatchPhase.Fighting)
            {
                Vector3 player=match.Player.transform.position;
                // The camera pans by 55% of the player's offset, limited to the map half size
                // minus 12 and 9, so smaller maps keep it centred.
                float limitX=Mathf.Max(0,match.Map.HalfSize.x-12),limitZ=Mathf.Max(0,match.Map.HalfSize.y-9);
                focus+=new Vector3(Mathf.Clamp(player.x*.55f,-limitX,limitX),0,Mathf.Clamp(player.z*.55f,-limitZ,limitZ));
            }
            // The factor 1-exp(-3dt) settles at the same speed at any frame rate; unscaled time
            // keeps this independent of Time.timeScale.
            basePosition=Vector3.Lerp(basePosition,focus,1-Mathf.Exp(-3*dt));
            float currentShake=match.Phase==MatchPhase.Paused?0:shake;
            transform.position=basePosition+new Vector3(Mathf.Sin(Time.unscaledTime*79)*currentShake,Mathf.Cos(Time.unscaledTime*63)*currentShake,0);
        }
    }
}
