// Stand-in for UnityEngine.Avatar (Unity is not available here).
namespace UnityEngine
{
    // In a stand-in bundle: Avatar <assetName> valid=<bool>   (valid by default)
    public class Avatar : Object
    {
        private bool valid = true;

        private Avatar()
        {
        }

        public bool isValid => valid;

        internal override bool ReadBundleProperties(BundleEntry entry)
        {
            valid = entry.GetBool("valid", true);
            return true;
        }
    }
}
