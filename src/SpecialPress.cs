using RoR2;

namespace AcolyteAnimationTest
{
	/// <summary>
	/// Blocks native lance charging while a claimed press is still held.
	/// Releasing the button clears the claim.
	/// </summary>
	public sealed class SpecialPress
	{
		private bool claimed;

		/// <summary>
		/// A claimed press keeps blocking until any call reports the button up.
		/// </summary>
		public bool Blocks(bool down)
		{
			if (!down)
			{
				claimed = false;
				return false;
			}
			return claimed;
		}

		/// <summary>
		/// Only the first tick of an unclaimed press counts.
		/// </summary>
		public static bool Fresh(bool down, bool justPressed, bool alreadyClaimed)
		{
			return down && justPressed && !alreadyClaimed;
		}

		public void Claim()
		{
			claimed = true;
		}

		public void Clear()
		{
			claimed = false;
		}
	}
}
