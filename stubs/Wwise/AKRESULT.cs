// Stand-in for the Wwise AKRESULT result codes (the game is not available here).
public enum AKRESULT
{
    AK_Success = 1,
    AK_Fail = 2
}
