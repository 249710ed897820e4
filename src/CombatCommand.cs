/*
 * Groups one set of combat inputs, a 2D move vector, a 3D aim vector and four action flags, with
 * no behavior of its own.
 */
using UnityEngine;

namespace SnowballSquad
{
    public struct CombatCommand
    {
        public Vector2 move;
        public Vector3 aim;
        public bool charge;
        public bool release;
        public bool dodge;
        public bool ability;
    }
}
