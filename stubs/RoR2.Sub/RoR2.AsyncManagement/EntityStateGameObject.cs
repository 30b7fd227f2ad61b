// Stand-in for the game's RoR2.AsyncManagement.EntityStateGameObject (the game is not available here).
using UnityEngine;

namespace RoR2.AsyncManagement
{
    /// <summary>
    /// A reference to a game prefab by asset GUID, converted to the prefab on use. The game's
    /// asset files are not present here, so a reference never loads and converts to null
    /// (callers treat that as a missing asset).
    /// </summary>
    public class EntityStateGameObject
    {
        private readonly string guid;
        private GameObject asset;
        private bool released;

        public EntityStateGameObject(string guid)
        {
            this.guid = guid;
        }

        public void Release()
        {
            released = true;
            asset = null;
        }

        public static implicit operator GameObject(EntityStateGameObject reference)
        {
            if (reference == null || reference.released) return null;
            return reference.asset;
        }
    }
}
