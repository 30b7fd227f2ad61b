// Stand-in for the game's RoR2.EffectManager (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>Spawns effect prefabs from EffectData. Effects are not pooled here.</summary>
    public static class EffectManager
    {
        /// <summary>
        /// The transmit flag is ignored in this stub, so the effect only appears locally; in the
        /// game a true value also sends the effect to the other network peers.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || effectData == null) return;
            Transform parent = effectData.ResolveChildLocatorTransformReference();
            Vector3 position = parent ? parent.position : effectData.origin;
            Quaternion rotation = parent ? parent.rotation : effectData.rotation;
            GameObject instance = Object.Instantiate(effectPrefab, position, rotation);
            if (parent) instance.transform.SetParent(parent, true);
            EffectComponent component = instance.GetComponent<EffectComponent>();
            if (!component) return;
            component.effectData = effectData;
            if (component.applyScale) instance.transform.localScale = Vector3.one * effectData.scale;
        }

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
        {
            SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = Util.QuaternionSafeLookRotation(normal) }, transmit);
        }

        /// <summary>Spawns the effect on a named child (muzzle) of the object's model.</summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!effectPrefab || !obj) return;
            ModelLocator modelLocator = obj.GetComponent<ModelLocator>();
            Transform model = modelLocator ? modelLocator.modelTransform : obj.transform;
            ChildLocator childLocator = model ? model.GetComponent<ChildLocator>() : null;
            int index = childLocator ? childLocator.FindChildIndex(muzzleName) : -1;
            Transform muzzle = childLocator ? childLocator.FindChild(index) : null;
            if (!muzzle) return;
            EffectData effectData = new EffectData { origin = muzzle.position, rotation = muzzle.rotation };
            effectData.SetChildLocatorTransformReference(obj, index);
            SpawnEffect(effectPrefab, effectData, transmit);
        }

        /// <summary>No effect is pooled here.</summary>
        public static bool ShouldUsePooledEffect(GameObject effectPrefab)
        {
            // Always false in this stub, so callers always take the non-pooled path; the game can
            // pool effect instances and reuse them.
            return false;
        }

        /// <summary>An active instance of the effect under the parent, marked with a helper.</summary>
        public static EffectManagerHelper GetAndActivatePooledEffect(GameObject effectPrefab, Transform parent, bool inResetLocal)
        {
            if (!effectPrefab) return null;
            GameObject instance = Object.Instantiate(effectPrefab, parent);
            if (inResetLocal)
            {
                instance.transform.localPosition = Vector3.zero;
                instance.transform.localRotation = Quaternion.identity;
            }
            instance.SetActive(true);
            EffectManagerHelper helper = instance.GetComponent<EffectManagerHelper>();
            return helper ? helper : instance.AddComponent<EffectManagerHelper>();
        }

        /// <summary>Destroys the instance (no pool to return it to) and clears the reference.</summary>
        public static void ReturnToPoolOrDestroyInstance(EffectManagerHelper helper, ref GameObject instance)
        {
            if (instance) Object.Destroy(instance);
            else if (helper) Object.Destroy(helper.gameObject);
            instance = null;
        }
    }
}
