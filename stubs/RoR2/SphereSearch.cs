// Stand-in for the game's RoR2.SphereSearch (the game is not available here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Finds the hurt boxes inside a sphere, then narrows and orders them; each step returns the
    /// search so calls chain.
    /// </summary>
    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;

        private readonly List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            candidates.Clear();
            foreach (Collider collider in Physics.OverlapSphere(origin, radius, mask, queryTriggerInteraction))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                if (hurtBox && !candidates.Contains(hurtBox)) candidates.Add(hurtBox);
            }
            return this;
        }

        /// <summary>Keeps the hurt boxes whose body is on one of the teams.</summary>
        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(hurtBox =>
            {
                CharacterBody body = hurtBox.healthComponent ? hurtBox.healthComponent.body : null;
                TeamIndex team = body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
                return !teamMask.HasTeam(team);
            });
            return this;
        }

        /// <summary>Keeps the first hurt box of each health.</summary>
        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            HashSet<HealthComponent> seen = new HashSet<HealthComponent>();
            candidates.RemoveAll(hurtBox => !hurtBox.healthComponent || !seen.Add(hurtBox.healthComponent));
            return this;
        }

        /// <summary>Orders the hurt boxes nearest first.</summary>
        public SphereSearch OrderCandidatesByDistance()
        {
            candidates.Sort((a, b) => (a.transform.position - origin).sqrMagnitude.CompareTo((b.transform.position - origin).sqrMagnitude));
            return this;
        }

        public int GetCandidatesCount()
        {
            return candidates.Count;
        }

        public void GetHurtBoxes(List<HurtBox> dest)
        {
            dest.AddRange(candidates);
        }
    }
}
