// Stand-in for the game's RoR2.HitBox and RoR2.HitBoxGroup (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>A box, given by its transform, in which an overlap attack hits.</summary>
    public class HitBox : MonoBehaviour
    {
    }

    /// <summary>Named set of hit boxes that one overlap attack uses together.</summary>
    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }
}
