// Stand-in for the game's RoR2.HurtBoxReference (the game is not available here).
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// A hurt box as it goes over the network: the body object and the hurt box's place in the
    /// body's HurtBoxGroup (plus one; zero for a hurt box outside any group).
    /// </summary>
    public struct HurtBoxReference
    {
        private GameObject rootObject;
        private byte hurtBoxIndexPlusOne;

        public static HurtBoxReference FromHurtBox(HurtBox hurtBox)
        {
            HurtBoxReference reference = default(HurtBoxReference);
            if (!hurtBox) return reference;
            reference.rootObject = hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : hurtBox.gameObject;
            if (hurtBox.hurtBoxGroup)
            {
                int index = Array.IndexOf(hurtBox.hurtBoxGroup.hurtBoxes, hurtBox);
                if (index >= 0 && index < byte.MaxValue) reference.hurtBoxIndexPlusOne = (byte)(index + 1);
            }
            return reference;
        }

        public HurtBox ResolveHurtBox()
        {
            if (!rootObject) return null;
            if (hurtBoxIndexPlusOne > 0)
            {
                HurtBoxGroup group = rootObject.GetComponentInChildren<HurtBoxGroup>();
                int index = hurtBoxIndexPlusOne - 1;
                return group && index < group.hurtBoxes.Length ? group.hurtBoxes[index] : null;
            }
            return rootObject.GetComponentInChildren<HurtBox>();
        }

        public void Write(NetworkWriter writer)
        {
            writer.Write(rootObject);
            writer.Write(hurtBoxIndexPlusOne);
        }

        public void Read(NetworkReader reader)
        {
            rootObject = reader.ReadGameObject();
            hurtBoxIndexPlusOne = reader.ReadByte();
        }
    }
}
