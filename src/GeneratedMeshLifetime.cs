/*
 * Ties a runtime-made Mesh to a host GameObject and destroys the mesh when that host component is
 * destroyed.
 */
using UnityEngine;

namespace SnowballSquad
{
    public sealed class GeneratedMeshLifetime : MonoBehaviour
    {
        private Mesh owned;
        public static void Own(GameObject host,Mesh mesh)
        {
            host.AddComponent<GeneratedMeshLifetime>().owned=mesh;
        }
        private void OnDestroy()
        {
            if(owned)Destroy(owned);
        }
    }
}
