// Stand-in for the game's RoR2.ContentManagement step arguments LoadStaticContentAsyncArgs,
// GetContentPackAsyncArgs and FinalizeAsyncArgs (the game is not available here).
namespace RoR2.ContentManagement
{
    /// <summary>Arguments of <see cref="IContentPackProvider.LoadStaticContentAsync"/>.</summary>
    public class LoadStaticContentAsyncArgs
    {
        internal LoadStaticContentAsyncArgs()
        {
        }

        public void ReportProgress(float progress)
        {
        }
    }

    /// <summary>Arguments of <see cref="IContentPackProvider.GenerateContentPackAsync"/>; the provider fills <see cref="output"/>.</summary>
    public class GetContentPackAsyncArgs
    {
        public readonly ContentPack output;

        internal GetContentPackAsyncArgs(ContentPack output)
        {
            this.output = output;
        }

        public void ReportProgress(float progress)
        {
        }
    }

    /// <summary>Arguments of <see cref="IContentPackProvider.FinalizeAsync"/>.</summary>
    public class FinalizeAsyncArgs
    {
        internal FinalizeAsyncArgs()
        {
        }

        public void ReportProgress(float progress)
        {
        }
    }
}
