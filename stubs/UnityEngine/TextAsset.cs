// Stand-in for UnityEngine.TextAsset (Unity is not available here).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        private string content = string.Empty;

        public string text => content;

        internal override bool ReadBundleProperties(BundleEntry entry)
        {
            // A file key wins over inline text, and a side file that cannot be read fails the
            // whole entry.
            if (entry.TryGet("file", out var file)) return entry.TryReadSideFile(file, out content);
            content = entry.Get("text", string.Empty);
            return true;
        }
    }
}
