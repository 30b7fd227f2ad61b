// Stand-in for the game's RoR2.Orbs.OrbManager (the game is not available here).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2.Orbs
{
    /// <summary>
    /// Delivers orbs. An orb with no travel time arrives as soon as it is added; the others
    /// arrive on the first fixed step at or after their arrival time. The manager object is
    /// created on first use and survives scene loads.
    /// </summary>
    public class OrbManager : MonoBehaviour
    {
        private static OrbManager current;
        private readonly List<Orb> travellingOrbs = new List<Orb>();

        public static OrbManager instance
        {
            get
            {
                if (!current)
                {
                    GameObject host = new GameObject("OrbManager");
                    DontDestroyOnLoad(host);
                    current = host.AddComponent<OrbManager>();
                }
                return current;
            }
        }

        public void AddOrb(Orb orb)
        {
            if (orb == null) return;
            orb.Begin();
            orb.arrivalTime = Time.time + orb.duration;
            if (orb.duration <= 0f)
            {
                orb.OnArrival();
                return;
            }
            travellingOrbs.Add(orb);
        }

        private void FixedUpdate()
        {
            float now = Time.time;
            List<Orb> arrived = travellingOrbs.FindAll(orb => orb.arrivalTime <= now);
            if (arrived.Count == 0) return;
            travellingOrbs.RemoveAll(orb => orb.arrivalTime <= now);
            // Earliest arrival first; orbs due at the same time keep the order they were added in.
            foreach (Orb orb in arrived.OrderBy(o => o.arrivalTime)) orb.OnArrival();
        }
    }
}
