// Stand-in for the game's RoR2.Util (the game is not available here).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class Util
    {
        /// <summary>The rolls' generator, seeded as a run's is.</summary>
        private static readonly System.Random random = new System.Random(12345);

        /// <summary>
        /// True where this peer controls the object: the owner client, or the server for an
        /// object without a client owner.
        /// </summary>
        public static bool HasEffectiveAuthority(GameObject gameObject)
        {
            if (!gameObject) return false;
            NetworkIdentity identity = gameObject.GetComponent<NetworkIdentity>();
            return identity && identity.hasAuthority;
        }

        /// <summary>Maps a value from one range onto another, linearly.</summary>
        public static float Remap(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
        }

        /// <summary>Rolls a chance given in percent.</summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster)
        {
            if (percentChance <= 0f) return false;
            if (percentChance >= 100f) return true;
            return random.NextDouble() * 100.0 < percentChance;
        }

        /// <summary>Posts the sound event on the object and returns its playing id.</summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString)) return 0u;
            return AkSoundEngine.PostEvent(soundString, gameObject);
        }

        /// <summary>A rotation looking along the direction, or no rotation for a zero direction.</summary>
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }
    }
}
