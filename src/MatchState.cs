/*
 * Declares the enums for solo modes, powerup kinds and match phases; only the phases have explicit
 * integer values.
 */
using UnityEngine;

namespace SnowballSquad {
    public enum SoloMode
    {
        Duel,
        Survival,
        Waves
    }

    public enum PowerupKind { Speed, Shield, QuickPack }
    public enum MatchPhase { Countdown = 0, Fighting = 1, Paused = 2, Finished = 3 }
}
