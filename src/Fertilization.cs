/*
 * Turns the tier level stored on a plant's ZDO into shorter grow times, and adds tier names to the
 * hover text of plants and pickables. Harmony patches run Apply after Plant.Awake and before every
 * Plant.SUpdate. A tier written later, locally or by another client, therefore takes effect on the
 * next update, while the FertilizedScale marker limits the scaling to once per loaded instance.
 * TreatedTier reads the tier recorded on a picked pickable for the hover text and the due command.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Fertilizer
{
    internal static class Fertilization
    {
        internal static void Apply(Plant plant)
        {
            if (plant == null || !ModConfig.EnableMod.Value)
            {
                return;
            }

            // Without this marker each SUpdate would multiply the grow times again and compound
            // the reduction.
            if (plant.GetComponent<FertilizedScale>() != null)
            {
                return;
            }

            ZNetView netView = plant.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid())
            {
                return;
            }

            ZDO zdo = netView.GetZDO();
            if (zdo == null)
            {
                return;
            }

            // An unset key reads as 0, so plants that were never treated leave here.
            int level = zdo.GetInt(FertilizerPiece.FertilizedHash, 0);
            if (level <= 0)
            {
                return;
            }

            Tier tier = Tier.ByLevel(level);
            ConfigEntry<float> reduction = tier?.Reduction;
            if (reduction == null)
            {
                return;
            }

            // Clamping to 0..99 keeps the factor at 0.01 or more, so grow times never reach zero;
            // for example 75% gives a factor of 0.25, turning 4000 into 1000.
            float percent = Mathf.Clamp(reduction.Value, 0f, 99f);
            float factor = 1f - percent / 100f;
            plant.m_growTime *= factor;
            plant.m_growTimeMax *= factor;
            // A newly loaded instance starts without the marker and is scaled once by the Awake
            // patch.
            plant.gameObject.AddComponent<FertilizedScale>();
        }

        internal static Tier TreatedTier(Pickable pickable)
        {
            ZNetView netView = pickable.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid())
            {
                return null;
            }

            // Returns the Tier for the level stored under PickedTierHash; an unset key reads as 0.
            return Tier.ByLevel(netView.GetZDO().GetInt(FertilizerPiece.PickedTierHash, 0));
        }
    }

    [HarmonyPatch(typeof(Plant), "GetHoverText")]
    internal static class PlantHoverTextPatch
    {
        private static void Postfix(Plant __instance, ref string __result)
        {
            if (!ModConfig.EnableMod.Value || string.IsNullOrEmpty(__result))
            {
                return;
            }

            ZNetView netView = __instance.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid())
            {
                return;
            }

            int level = netView.GetZDO().GetInt(FertilizerPiece.FertilizedHash, 0);
            if (level <= 0)
            {
                return;
            }

            Tier tier = Tier.ByLevel(level);
            if (tier == null)
            {
                return;
            }

            __result = __result + "\n" + tier.DisplayName;
        }
    }

    [HarmonyPatch(typeof(Pickable), "GetHoverText")]
    internal static class PickableHoverTextPatch
    {
        private static void Postfix(Pickable __instance, ref string __result)
        {
            if (!ModConfig.EnableMod.Value)
            {
                return;
            }

            Vine vine = __instance.GetComponent<Vine>();
            Tier growthTier = vine != null ? VineGrowth.TreatedTier(vine) : null;
            Tier berryTier = Fertilization.TreatedTier(__instance);

            if (growthTier == null && berryTier == null)
            {
                return;
            }

            string text = __result;

            // When the game's hover text is empty, the localized hover name becomes the base so
            // the tier lines still show.
            if (string.IsNullOrEmpty(text))
            {
                text = Localization.instance.Localize(__instance.GetHoverName());
            }

            // Without a vine growthTier is null, so the early return above guarantees berryTier is
            // set here.
            if (vine == null)
            {
                __result = text + "\n" + berryTier.DisplayName;
                return;
            }

            if (growthTier != null)
            {
                text = text + "\n" + Localization.instance.Localize("$MIRORIA_fert_growth") + ": " + growthTier.DisplayName;
            }

            if (berryTier != null)
            {
                text = text + "\n" + Localization.instance.Localize("$MIRORIA_fert_berries") + ": " + berryTier.DisplayName;
            }

            __result = text;
        }
    }

    [HarmonyPatch(typeof(Plant), "Awake")]
    internal static class PlantAwakePatch
    {
        private static void Postfix(Plant __instance)
        {
            Fertilization.Apply(__instance);
        }
    }

    [HarmonyPatch(typeof(Plant), "SUpdate")]
    internal static class PlantSUpdatePatch
    {
        /// <summary>
        /// As a prefix, this puts the scaled times in place before this SUpdate call checks growth.
        /// </summary>
        private static void Prefix(Plant __instance)
        {
            Fertilization.Apply(__instance);
        }
    }
}
