/*
 * Latches one-shot sound cues for one attack: Cast and Swipe each return true at most once, and
 * Close silences both for good, so repeated calls are harmless.
 */
namespace AcolyteAnimationTest
{
    public sealed class AudioCues
    {
        bool cast;
        bool swipe;
        bool closed;

        public bool Cast()
        {
            if (closed || cast)
            {
                return false;
            }
            cast = true;
            return true;
        }
        /// <summary>
        /// The first call with progress at or past start uses up the cue even when it returns
        /// false. Example with start .3 and end .5: .2 gives false, a first reading of .4 gives
        /// true, and a first reading of .6 gives false forever.
        /// </summary>
        public bool Swipe(float progress, float start, float end)
        {
            if (closed || swipe || progress < start)
            {
                return false;
            }
            swipe = true;
            return progress < end;
        }
        public void Close() { closed = true; }
    }
}
