// Stand-in for the Wwise AkGameObj component (the game is not available here).
using UnityEngine;

/// <summary>
/// Makes its GameObject a sound emitter; the sounds it posts are kept by AkSoundEngine.
/// </summary>
public class AkGameObj : MonoBehaviour
{
    public bool forceUpdateEveryFrame;

    public AKRESULT Register()
    {
        return AkSoundEngine.IsInitialized() ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }

    public void SetPosition()
    {
    }
}
