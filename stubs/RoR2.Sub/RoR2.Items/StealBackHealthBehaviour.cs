// Stand-in for the game's RoR2.Items.StealBackHealthBehaviour (the game is not available here).
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Items
{
    /// <summary>
    /// Item behaviour of N'kuhana's Grace, on the body that holds the item. On the server it
    /// keeps one Grace buff stack on the body while the body has recoverable health, and none
    /// otherwise.
    /// </summary>
    public class StealBackHealthBehaviour : MonoBehaviour
    {
        private CharacterBody body;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body || !body.healthComponent) return;
            BuffDef buff = DLC4Content.Buffs.AcoStealBackHealthBuff;
            if (!buff) return;
            bool pooled = body.healthComponent.regainableHealth > 0f;
            if (pooled && !body.HasBuff(buff)) body.AddBuff(buff);
            else if (!pooled && body.HasBuff(buff)) body.RemoveBuff(buff);
        }
    }
}
