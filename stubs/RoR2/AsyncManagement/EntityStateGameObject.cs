// Stand-in for the game's RoR2.AsyncManagement.EntityStateGameObject (the game is not available here).
using UnityEngine;

namespace RoR2.AsyncManagement
{
    /// <summary>
    /// A reference to a game prefab by asset GUID, loaded on its first use (from the assets the
    /// game's content registered, see GameAssets) and converted to the prefab; null when no asset
    /// has the GUID or the reference was released.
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
            if (!reference.asset) reference.asset = GameAssets.Load(reference.guid) as GameObject;
            return reference.asset;
        }
    }
}
