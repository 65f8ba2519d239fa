using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Fertilizer
{
    /// <summary>
    /// Applies a stored fertilizer tier to a spreading vine's grow time, and reads it back.
    /// </summary>
    internal static class VineGrowth
    {
        internal static void Apply(Vine vine)
        {
            if (vine == null || !ModConfig.EnableMod.Value)
            {
                return;
            }

            // The same marker as for plants, so the grow time is scaled once per instance.
            if (vine.GetComponent<FertilizedScale>() != null)
            {
                return;
            }

            ConfigEntry<float> reduction = TreatedTier(vine)?.Reduction;
            if (reduction == null)
            {
                return;
            }

            // As for plants, at least 1% of the grow time is kept, and only the instance field
            // changes, so the scaling is redone each time the vine is loaded.
            vine.m_growTime *= 1f - Mathf.Clamp(reduction.Value, 0f, 99f) / 100f;
            vine.gameObject.AddComponent<FertilizedScale>();
        }

        internal static Tier TreatedTier(Vine vine)
        {
            ZNetView netView = vine.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid())
            {
                return null;
            }

            return Tier.ByLevel(netView.GetZDO().GetInt(FertilizerPiece.VineFertilizedHash, 0));
        }
    }

    [HarmonyPatch(typeof(Vine), "Awake")]
    internal static class VineAwakePatch
    {
        private static void Postfix(Vine __instance)
        {
            // Reapplies the scaling when a treated vine is loaded again.
            VineGrowth.Apply(__instance);
        }
    }
}
