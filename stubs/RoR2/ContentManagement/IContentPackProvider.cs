// Stand-in for the game's RoR2.ContentManagement.IContentPackProvider (the game is not available here).
using System.Collections;

namespace RoR2.ContentManagement
{
    /// <summary>
    /// A source of game content. <see cref="ContentManager"/> runs the three steps in order:
    /// load, then generate the pack into <see cref="GetContentPackAsyncArgs.output"/>, then
    /// finalize.
    /// </summary>
    public interface IContentPackProvider
    {
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);

        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);

        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }
}
