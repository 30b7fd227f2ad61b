// Stand-in for the game's RoR2.ContentManagement.ContentManager (the game is not available here).
// Host entry: ContentManager.LoadContentPacks() collects the providers registered through
// collectContentPackProviders, runs LoadStaticContentAsync for every provider, then
// GenerateContentPackAsync, then FinalizeAsync, and keeps the resulting packs. Catalogues take
// their entries from those packs (EntityStateCatalog reads loadedContentPacks; BuffCatalog enters
// the packs' buff definitions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace RoR2.ContentManagement
{
    /// <summary>
    /// Gathers the game's content from content pack providers.
    /// </summary>
    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        // Filled by LoadContentPacks: one pack per provider, in provider order.
        internal static readonly List<ContentPack> loadedContentPacks = new List<ContentPack>();

        public static void LoadContentPacks()
        {
            List<IContentPackProvider> providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(provider =>
            {
                if (provider != null && !providers.Contains(provider)) providers.Add(provider);
            });

            foreach (IContentPackProvider provider in providers)
                Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));

            List<ContentPack> packs = new List<ContentPack>();
            foreach (IContentPackProvider provider in providers)
            {
                ContentPack pack = new ContentPack();
                Run(provider.GenerateContentPackAsync(new GetContentPackAsyncArgs(pack)));
                packs.Add(pack);
            }

            foreach (IContentPackProvider provider in providers)
                Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));

            loadedContentPacks.Clear();
            loadedContentPacks.AddRange(packs);
            foreach (ContentPack pack in packs)
                foreach (BuffDef buffDef in pack.buffDefs) BuffCatalog.Register(buffDef);
        }

        // Runs a step to completion, stepping into any nested enumerator it yields.
        private static void Run(IEnumerator step)
        {
            if (step == null) return;
            Stack<IEnumerator> running = new Stack<IEnumerator>();
            running.Push(step);
            while (running.Count > 0)
            {
                IEnumerator current = running.Peek();
                if (!current.MoveNext())
                {
                    running.Pop();
                    continue;
                }
                if (current.Current is IEnumerator nested) running.Push(nested);
            }
        }
    }
}
