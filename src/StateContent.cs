using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;

namespace AcolyteAnimationTest
{
	/// <summary>
	/// Publishes the suite's entity state types: aerial strike, sprint dash and
	/// the two utility combo states. Also publishes the brand and no-grace buffs.
	/// </summary>
	public sealed class StateContent : IContentPackProvider
	{
		private readonly ContentPack content = new ContentPack();
		public string identifier
		{
			get { return "com.miradex.acolyterebalance"; }
		}

		public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
		{
			// Entity states must be in a content pack before the game can resolve them.
			content.entityStateTypes.Add(new System.Type[] {
				typeof(AerialClawFinisher),
				typeof(SprintDashFinisher),
				typeof(SprintUtilityCombo),
				typeof(JumpUtilityCombo)
			});
			content.buffDefs.Add(Brand.Create());
			content.buffDefs.Add(new BuffDef[] { NoGrace.Create() });
			args.ReportProgress(1f);
			yield break;
		}

		public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
		{
			// Copies what LoadStaticContentAsync filled, so it must run after loading.
			ContentPack.Copy(content, args.output);
			args.ReportProgress(1f);
			yield break;
		}

		public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
		{
			args.ReportProgress(1f);
			yield break;
		}
	}
}
