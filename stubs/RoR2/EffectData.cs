// Stand-in for the game's RoR2.EffectData (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>Where and how an effect is spawned, and what it follows.</summary>
    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public float genericFloat;

        internal GameObject rootObject;
        internal int modelChildIndex = -1;

        /// <summary>Attaches the effect to a named child of the object's model, by ChildLocator index.</summary>
        public void SetChildLocatorTransformReference(GameObject newRootObject, int newChildIndex)
        {
            rootObject = newRootObject;
            modelChildIndex = newChildIndex;
        }

        public void SetHurtBoxReference(HurtBox hurtBox)
        {
        }

        /// <summary>The child transform set by SetChildLocatorTransformReference, or null.</summary>
        internal Transform ResolveChildLocatorTransformReference()
        {
            if (!rootObject || modelChildIndex < 0) return null;
            ModelLocator modelLocator = rootObject.GetComponent<ModelLocator>();
            Transform model = modelLocator ? modelLocator.modelTransform : rootObject.transform;
            ChildLocator childLocator = model ? model.GetComponent<ChildLocator>() : null;
            return childLocator ? childLocator.FindChild(modelChildIndex) : null;
        }
    }
}
