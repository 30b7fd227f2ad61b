// Stand-in for the Wwise AkGameObj component (the game is not available here).
using UnityEngine;

/// <summary>
/// Makes its GameObject a sound emitter: it registers with the sound engine and reports its
/// position.
/// </summary>
public class AkGameObj : MonoBehaviour
{
    public bool forceUpdateEveryFrame;

    private bool registered;
    private Vector3 reportedPosition;

    public AKRESULT Register()
    {
        if (!AkSoundEngine.IsInitialized()) return AKRESULT.AK_Fail;
        registered = true;
        return AKRESULT.AK_Success;
    }

    public void SetPosition()
    {
        reportedPosition = transform.position;
    }
}
