// Stand-in for the game's RoR2.EntityStateConfiguration (the game is not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// The configured field values of one entity state type (its effects, muzzles and sounds),
    /// applied to every new state of exactly that type. The game's content creates these.
    /// </summary>
    public class EntityStateConfiguration : ScriptableObject
    {
        public Type targetType;

        /// <summary>Field name to value.</summary>
        public readonly Dictionary<string, object> fieldValues = new Dictionary<string, object>();
    }
}
