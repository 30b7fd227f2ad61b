// Stand-in for the game's RoR2.CharacterBodyInheritStats (the game is not available here).
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>Which stats a spawned body takes over from the kind of body it came from.</summary>
    public class CharacterBodyInheritStats : NetworkBehaviour
    {
        [Flags]
        public enum StatType
        {
            None = 0,
        }

        public StatType NetworkinheritStatTypes { get; set; }

        public BodyIndex NetworksourceBodyIndex { get; set; } = BodyIndex.None;
    }
}
