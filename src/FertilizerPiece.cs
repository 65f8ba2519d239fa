/*
 * Spends a placed fertilizer piece on the plants, unfinished vines and picked regrowing pickables
 * around it, then destroys the piece. OnPlaced gathers colliders in a sphere whose radius grows
 * with Farming skill and extends them with every vine segment linked to one in range. It runs
 * three passes over that list. Plants get the tier written to their ZDO and their grow times
 * scaled, vines get a tier for VineGrowth, and pickables get their pick timestamp moved earlier.
 * Each pass claims network ownership before writing. Any success plays an effect and raises
 * Farming by the number treated; treating none refunds one item of the tier.
 */
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace Fertilizer
{
    internal class FertilizerPiece : MonoBehaviour, IPlaced
    {
        /// <summary>
        /// ZDO keys shared with the rest of the mod: FertilizedHash holds a plant's tier level,
        /// PickedTierHash the tier applied to a pickable's current pick, and VineFertilizedHash a
        /// vine's tier.
        /// </summary>
        internal static readonly int FertilizedHash = StringExtensionMethods.GetStableHashCode("garledex_fert_tier");
        internal static readonly int PickedFertilizedHash = StringExtensionMethods.GetStableHashCode("garledex_fert_picked");
        internal static readonly int PickedTierHash = StringExtensionMethods.GetStableHashCode("garledex_fert_picked_tier");
        internal static readonly int VineFertilizedHash = StringExtensionMethods.GetStableHashCode("garledex_fert_vine");

        /// <summary>
        /// Binds Plant.GetGrowTime once by name through reflection so it can be called as
        /// GetGrowTime(plant); OnPlaced compares its result with elapsed seconds.
        /// </summary>
        internal static readonly Func<Plant, float> GetGrowTime =
            AccessTools.MethodDelegate<Func<Plant, float>>(
                AccessTools.Method(typeof(Plant), "GetGrowTime"));

        /// <summary>
        /// Writable reference to the pickable's own m_pickedTime field, used to keep the component
        /// in step with the ZDO value.
        /// </summary>
        private static readonly AccessTools.FieldRef<Pickable, long> PickedTime =
            AccessTools.FieldRefAccess<Pickable, long>("m_pickedTime");

        /// <summary>
        /// Radius of the sphere probed around each vine segment to find the segments touching it.
        /// </summary>
        private const float VineLinkRadius = 2f;

        /// <summary>
        /// Caps the vine search; the cap is checked once per dequeued segment, so one segment's
        /// neighbours can push the total a little past it.
        /// </summary>
        private const int VineLinkLimit = 400;

        /// <summary>
        /// Interpolates between the two configured radii by the Farming skill factor, which Lerp
        /// clamps to 0..1. With the defaults 1.5 and 4, a factor of 0.5 gives 2.75 metres; without
        /// a local player the skill-0 radius is used.
        /// </summary>
        internal static float Radius()
        {
            Player player = Player.m_localPlayer;
            float skill = player != null ? player.GetSkillFactor(Skills.SkillType.Farming) : 0f;
            return Mathf.Lerp(ModConfig.RadiusAtSkill0.Value, ModConfig.RadiusAtSkill100.Value, skill);
        }

        private void Awake()
        {
        }

        public void OnPlaced()
        {
            // With the mod disabled the placed piece is still removed, with no refund.
            if (!ModConfig.EnableMod.Value)
            {
                ZNetScene.instance.Destroy(gameObject);
                return;
            }

            int tierLevel = Plugin.CurrentTier;
            float radius = Radius();
            int count = 0;
            int unhealthy = 0;
            int already = 0;
            int notGrown = 0;
            int notOwned = 0;

            // Several colliders often belong to one plant, so the set keeps each plant to one
            // visit and one count.
            HashSet<Plant> reached = new HashSet<Plant>();
            Collider[] colliders = Physics.OverlapSphere(transform.position, radius);
            // The vine expansion runs before all three passes, so linked segments outside the
            // sphere are also seen by the plant and pickable passes.
            colliders = WithConnectedVines(colliders);

            foreach (Collider hit in colliders)
            {
                Plant plant = hit.GetComponentInParent<Plant>();
                if (plant == null || !reached.Add(plant))
                {
                    continue;
                }

                // Only healthy plants are treated; any other status is counted and skipped.
                if (plant.GetStatus() != Plant.Status.Healthy)
                {
                    unhealthy++;
                    continue;
                }

                ZNetView netView = plant.GetComponent<ZNetView>();
                if (netView == null || !netView.IsValid())
                {
                    continue;
                }

                if (!netView.IsOwner())
                {
                    // Ownership is claimed and then checked again, because only the owner writes
                    // the ZDO; a plant still owned elsewhere is skipped.
                    netView.ClaimOwnership();
                }

                if (!netView.IsOwner())
                {
                    notOwned++;
                    continue;
                }

                ZDO zdo = netView.GetZDO();
                // Any nonzero stored tier blocks another application, even of a higher tier.
                if (zdo.GetInt(FertilizedHash, 0) != 0)
                {
                    already++;
                    Float(plant.transform, DamageText.TextType.Normal, "$MIRORIA_already_fertilized");
                    continue;
                }

                // A missing plant time defaults to now, giving zero elapsed seconds, so the plant
                // counts as still growing.
                long plantedTicks = zdo.GetLong(ZDOVars.s_plantTime, ZNet.instance.GetTime().Ticks);
                double elapsedSeconds = (ZNet.instance.GetTime() - new DateTime(plantedTicks)).TotalSeconds;
                // Once elapsed time reaches the grow time there is nothing left to shorten; the
                // debug log reports these as fully grown.
                if (elapsedSeconds >= GetGrowTime(plant))
                {
                    notGrown++;
                    continue;
                }

                // The tier must be written before Apply, because Apply reads it back from the ZDO
                // and returns early at level 0.
                zdo.Set(FertilizedHash, tierLevel, false);
                Fertilization.Apply(plant);
                Float(plant.transform, DamageText.TextType.Bonus, string.Format("+{0:0}%", PercentFor(tierLevel)));
                count++;
            }

            // Vine and pickable results feed the same count and already-fertilized total, which
            // decide the refund and the skill gain.
            count += FertilizeVines(colliders, tierLevel, out int alreadyVines);
            already += alreadyVines;

            count += FertilizePickables(colliders, tierLevel, out int alreadyPickables, out int notPickedYet, out int neverRegrows, out int noTimestamp);
            already += alreadyPickables;

            if (count > 0)
            {
                PlayEffect();
                RaiseFarming(count);
            }
            else
            {
                // Treating nothing means the item is handed back instead of being spent.
                Refund(tierLevel);
            }

            if (ModConfig.DebugLogging.Value)
            {
                // Debug only: one line per distinct pickable among the colliders, showing the
                // fields the pickable pass tests.
                HashSet<Pickable> picked = new HashSet<Pickable>();
                foreach (Collider hit in colliders)
                {
                    Pickable pickable = hit == null ? null : hit.GetComponentInParent<Pickable>();
                    if (pickable == null || !picked.Add(pickable))
                    {
                        continue;
                    }

                    ZNetView netView = pickable.GetComponent<ZNetView>();
                    bool valid = netView != null && netView.IsValid();
                    ZDO zdo = valid ? netView.GetZDO() : null;
                    Logger.LogInfo("In range: " + Utils.GetPrefabName(pickable.gameObject) +
                                   " id=" + (zdo == null ? "none" : zdo.m_uid.ToString()) +
                                   string.Format(" respawn={0:0.#} ", pickable.m_respawnTimeMinutes) +
                                   "vine=" + VineState(pickable) +
                                   " znetview=" + (netView == null ? "none" : (valid ? "valid" : "invalid")) +
                                   " owner=" + (valid && netView.IsOwner() ? "yes" : "no") +
                                   string.Format(" picked={0} ", zdo != null && zdo.GetBool(ZDOVars.s_picked, false)) +
                                   string.Format("pickedTicks={0}", zdo == null ? 0L : zdo.GetLong(ZDOVars.s_pickedTime, 0L)));
                }

                Logger.LogInfo(string.Format("Tier {0} ({1:0}%) fertilized {2} plant(s) ", tierLevel, PercentFor(tierLevel), count) +
                               string.Format("from a {0:0.0}m placement ", radius) +
                               string.Format("(skipped: {0} already fertilized, {1} unhealthy, ", already, unhealthy) +
                               string.Format("{0} fully grown, {1} not owned, {2} not picked yet, ", notGrown, notOwned, notPickedYet) +
                               string.Format("{0} vines already done, {1} never regrow, ", alreadyVines, neverRegrows) +
                               string.Format("{0} no pick time yet)", noTimestamp));
            }

            // Both the disabled path and this one destroy the piece, so it never stays in the
            // world.
            ZNetScene.instance.Destroy(gameObject);
        }

        /// <summary>
        /// Gives back one of the tier's Drop item; with a full inventory the item is not returned
        /// and a warning is logged.
        /// </summary>
        private static void Refund(int tierLevel)
        {
            Player player = Player.m_localPlayer;
            ItemDrop drop = Tier.ByLevel(tierLevel)?.Drop;
            if (player == null || drop == null)
            {
                return;
            }

            if (!player.GetInventory().AddItem(drop.gameObject, 1))
            {
                Logger.LogWarning("Nothing was fertilized and the bone meal could not be returned - inventory full.");
                return;
            }

            if (ModConfig.DebugLogging.Value)
            {
                Logger.LogInfo("Nothing fertilized; bone meal returned.");
            }
        }

        private static void RaiseFarming(int plants)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            // The before snapshot uses -1 when the skill can't be read, and serves only the debug
            // line comparing level and progress.
            Skills.Skill before = FarmingSkill(player);
            float levelBefore = before != null ? before.m_level : -1f;
            float accumulatorBefore = before != null ? before.m_accumulator : -1f;

            // Farming is raised once with the plant count as the amount, so ten plants count ten
            // times as much as one.
            player.RaiseSkill(Skills.SkillType.Farming, plants);

            if (!ModConfig.DebugLogging.Value)
            {
                return;
            }

            Skills.Skill after = FarmingSkill(player);
            if (before == null || after == null)
            {
                Logger.LogInfo(string.Format("Raised Farming by {0} (skill not readable)", plants));
                return;
            }

            Logger.LogInfo(string.Format("Farming +{0} action(s) for {1} plant(s): ", plants, plants) +
                           string.Format("level {0:0.##} -> {1:0.##}, ", levelBefore, after.m_level) +
                           string.Format("progress {0:0.##} -> {1:0.##} ", accumulatorBefore, after.m_accumulator) +
                           string.Format("({0:0.#}% to next)", after.GetLevelPercentage() * 100f) +
                           (after.m_level > levelBefore ? "  [LEVEL UP]" : string.Empty));
        }

        /// <summary>
        /// Linear search of the player's skill list; returns null when Farming isn't in it or the
        /// skills object is missing.
        /// </summary>
        private static Skills.Skill FarmingSkill(Player player)
        {
            Skills skills = player.GetSkills();
            if (skills == null)
            {
                return null;
            }

            foreach (Skills.Skill skill in skills.GetSkillList())
            {
                if (skill != null && skill.m_info != null && skill.m_info.m_skill == Skills.SkillType.Farming)
                {
                    return skill;
                }
            }

            return null;
        }

        private static int FertilizeVines(Collider[] hits, int tierLevel, out int already)
        {
            already = 0;

            HashSet<Vine> reached = new HashSet<Vine>();
            int count = 0;
            foreach (Collider hit in hits)
            {
                Vine vine = hit.GetComponentInParent<Vine>();
                // Vines that have finished growing are skipped without being counted.
                if (vine == null || !reached.Add(vine) || vine.IsDoneGrowing)
                {
                    continue;
                }

                ZNetView netView = vine.GetComponent<ZNetView>();
                if (netView == null || !netView.IsValid())
                {
                    continue;
                }

                if (!netView.IsOwner())
                {
                    netView.ClaimOwnership();
                }

                if (!netView.IsOwner())
                {
                    continue;
                }

                ZDO zdo = netView.GetZDO();
                if (zdo.GetInt(VineFertilizedHash, 0) != 0)
                {
                    already++;
                    Float(vine.transform, DamageText.TextType.Normal, "$MIRORIA_already_fertilized");
                    continue;
                }

                // The tier is stored on the vine's ZDO before VineGrowth.Apply is called for it.
                zdo.Set(VineFertilizedHash, tierLevel, false);
                VineGrowth.Apply(vine);
                Float(vine.transform, DamageText.TextType.Bonus, string.Format("+{0:0}%", PercentFor(tierLevel)));
                count++;
            }

            return count;
        }

        private static int FertilizePickables(Collider[] hits, int tierLevel, out int already, out int notPickedYet, out int neverRegrows, out int noTimestamp)
        {
            already = 0;
            notPickedYet = 0;
            neverRegrows = 0;
            noTimestamp = 0;

            // The percent comes straight from config (1..100) without the 99 cap that Apply uses,
            // so at 100 the whole remaining time is removed.
            float percent = PercentFor(tierLevel);
            HashSet<Pickable> reached = new HashSet<Pickable>();
            int count = 0;
            foreach (Collider hit in hits)
            {
                Pickable pickable = hit.GetComponentInParent<Pickable>();
                if (pickable == null || !reached.Add(pickable))
                {
                    continue;
                }

                // Each skip reason has its own counter, and these checks run before the
                // already-fertilized test, so the debug summary shows why a pickable was left
                // alone.
                if (pickable.m_respawnTimeMinutes <= 0f)
                {
                    neverRegrows++;
                    continue;
                }

                ZNetView netView = pickable.GetComponent<ZNetView>();
                if (netView == null || !netView.IsValid())
                {
                    continue;
                }

                if (!netView.IsOwner())
                {
                    netView.ClaimOwnership();
                }

                if (!netView.IsOwner())
                {
                    continue;
                }

                ZDO zdo = netView.GetZDO();
                if (!zdo.GetBool(ZDOVars.s_picked, false))
                {
                    notPickedYet++;
                    continue;
                }

                long pickedTicks = zdo.GetLong(ZDOVars.s_pickedTime, 0L);
                // A stored value of 0 or 1 is treated as no pick time.
                if (pickedTicks <= 1L)
                {
                    noTimestamp++;
                    continue;
                }

                // A positive stored tier means this pick has already been shortened once.
                if (zdo.GetInt(PickedTierHash, 0) > 0)
                {
                    already++;
                    Float(pickable.transform, DamageText.TextType.Normal, "$MIRORIA_already_fertilized");
                    continue;
                }

                double pickedMinutes = (ZNet.instance.GetTime() - new DateTime(pickedTicks)).TotalMinutes;
                double remainingMinutes = pickable.m_respawnTimeMinutes - pickedMinutes;
                // A timer that has already run out has nothing to shorten; this case is not
                // counted.
                if (remainingMinutes <= 0)
                {
                    continue;
                }

                // Example: 60 min remaining at 50% moves the pick time back 30 min (1.8e10 ticks),
                // leaving 30 min.
                long shifted = pickedTicks - (long)(remainingMinutes * (percent / 100d) * TimeSpan.TicksPerMinute);
                // Clamping keeps the stored tick count from going below 1.
                if (shifted < 1L)
                {
                    shifted = 1L;
                }

                // Both the ZDO and the local field get the new time so the component agrees with
                // the networked state; the tier is then recorded to block a second shift.
                zdo.Set(ZDOVars.s_pickedTime, shifted);
                PickedTime(pickable) = shifted;
                zdo.Set(PickedTierHash, tierLevel, false);

                if (ModConfig.DebugLogging.Value)
                {
                    // The "now" figure is remaining times (1 - percent/100), so 60 minutes left at
                    // 50% logs 30.0.
                    Logger.LogInfo(string.Format("{0}: {1:0.0} min left of ", Utils.GetPrefabName(pickable.gameObject), remainingMinutes) +
                                   string.Format("{0:0.0}, now {1:0.0}", pickable.m_respawnTimeMinutes, remainingMinutes * (1d - percent / 100d)));
                }

                Float(pickable.transform, DamageText.TextType.Bonus, string.Format("+{0:0}%", percent));
                count++;
            }

            return count;
        }

        private static string VineState(Pickable pickable)
        {
            Vine vine = pickable.GetComponent<Vine>();
            if (vine == null)
            {
                return "none";
            }

            return vine.IsDoneGrowing ? "done" : "growing";
        }

        /// <summary>
        /// Breadth-first search from every vine hit by the sphere, probing VineLinkRadius around
        /// each segment, so a connected vine is treated as a whole even where it reaches past the
        /// placement radius.
        /// </summary>
        private static Collider[] WithConnectedVines(Collider[] hits)
        {
            HashSet<Vine> found = new HashSet<Vine>();
            Queue<Vine> queue = new Queue<Vine>();

            foreach (Collider hit in hits)
            {
                Vine vine = hit == null ? null : hit.GetComponentInParent<Vine>();
                if (vine != null && found.Add(vine))
                {
                    queue.Enqueue(vine);
                }
            }

            // With no vine in range the original array is returned unchanged and no extra probing
            // happens.
            if (queue.Count == 0)
            {
                return hits;
            }

            while (queue.Count > 0 && found.Count < VineLinkLimit)
            {
                Vine vine = queue.Dequeue();
                Collider[] touching = Physics.OverlapSphere(vine.transform.position, VineLinkRadius);
                foreach (Collider hit in touching)
                {
                    Vine next = hit == null ? null : hit.GetComponentInParent<Vine>();
                    if (next != null && found.Add(next))
                    {
                        queue.Enqueue(next);
                    }
                }
            }

            // Every found vine's child colliders are appended, including those of seed vines
            // already in hits; the passes' hash sets absorb the duplicates.
            List<Collider> result = new List<Collider>(hits);
            foreach (Vine vine in found)
            {
                result.AddRange(vine.GetComponentsInChildren<Collider>());
            }

            if (ModConfig.DebugLogging.Value)
            {
                Logger.LogInfo(string.Format("Vine reached: {0} segment(s) connected to the {1} ", found.Count, hits.Length) +
                               "collider(s) in range" + (found.Count >= VineLinkLimit ? " (capped)" : ""));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns 0 when the tier or its config entry is missing.
        /// </summary>
        private static float PercentFor(int tierLevel)
        {
            return Tier.ByLevel(tierLevel)?.Reduction?.Value ?? 0f;
        }

        private static void Float(Transform over, DamageText.TextType type, string text)
        {
            if (!ModConfig.ShowFloatingText.Value)
            {
                return;
            }

            if (DamageText.instance == null || over == null)
            {
                return;
            }

            // The text is localized first, so both keys and plain figures work, and it appears 0.4
            // units above the object's origin.
            DamageText.instance.ShowText(type, over.position + Vector3.up * 0.4f, Localization.instance.Localize(text), true);
        }

        private void PlayEffect()
        {
            // A blank name disables the effect; an unknown name is skipped, with a warning only
            // when debug logging is on.
            string effect = ModConfig.PlaceEffect.Value;
            if (string.IsNullOrEmpty(effect))
            {
                return;
            }

            GameObject prefab = PrefabManager.Instance.GetPrefab(effect);
            if (prefab == null)
            {
                if (ModConfig.DebugLogging.Value)
                {
                    Logger.LogWarning("Effect prefab '" + effect + "' not found.");
                }
                return;
            }

            // Instantiated without a parent, the effect is independent of the piece and outlives
            // its destruction.
            UnityEngine.Object.Instantiate(prefab, transform.position, Quaternion.identity);
        }
    }
}
