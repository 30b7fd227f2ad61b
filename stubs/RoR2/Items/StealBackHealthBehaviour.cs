// Stand-in for the game's RoR2.Items.StealBackHealthBehaviour (the game is not available here).
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Items
{
    /// <summary>
    /// Item behaviour of N'kuhana's Grace, on the body that holds the item. On the server it
    /// turns the body's recoverable health into attack speed: it keeps one untimed Grace buff
    /// stack per percent of full health in the recoverable pool, adding and removing only the
    /// stacks it gave.
    /// </summary>
    public class StealBackHealthBehaviour : MonoBehaviour
    {
        private CharacterBody body;
        private int stacksGiven;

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
            HealthComponent health = body.healthComponent;
            int target = health.fullHealth > 0f ? Mathf.FloorToInt(health.regainableHealth / health.fullHealth * 100f) : 0;
            for (; stacksGiven < target; stacksGiven++) body.AddBuff(buff);
            for (; stacksGiven > target && body.HasBuff(buff); stacksGiven--) body.RemoveBuff(buff);
        }

        private void OnDestroy()
        {
            BuffDef buff = DLC4Content.Buffs.AcoStealBackHealthBuff;
            for (; stacksGiven > 0 && body && body.HasBuff(buff); stacksGiven--) body.RemoveBuff(buff);
        }
    }
}
