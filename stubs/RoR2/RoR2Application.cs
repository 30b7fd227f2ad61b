// Stand-in for the game's RoR2.RoR2Application (the game is not available here).
using System;
using UnityEngine;

namespace RoR2
{
    /// <summary>The game application; onLoad runs once the game's content has loaded.</summary>
    public class RoR2Application : MonoBehaviour
    {
        public static Action onLoad;
    }
}
