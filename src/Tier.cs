using BepInEx.Configuration;
using UnityEngine;

namespace Fertilizer
{
    /// <summary>
    /// One strength of bone meal. Its item prefab is "BoneMeal" + Level and its piece prefab is
    /// "Fertilize" + Level.
    /// </summary>
    internal class Tier
    {
        /// <summary>
        /// ModConfig.Bind takes its defaults by Level - 1, so the levels must stay 1 to 3.
        /// </summary>
        internal static readonly Tier[] All =
        {
            new Tier(1, "Bone Meal", new Color(0.95f, 0.92f, 0.8f)),
            new Tier(2, "Rich Bone Meal", new Color(0.55f, 0.85f, 0.45f)),
            new Tier(3, "Prime Bone Meal", new Color(1f, 0.8f, 0.3f))
        };

        internal readonly int Level;

        internal readonly string DisplayName;

        internal readonly Color Tint;

        /// <summary>
        /// Percent of the remaining grow time removed. Set by ModConfig.Bind.
        /// </summary>
        internal ConfigEntry<float> Reduction;

        /// <summary>
        /// The tier's item. Set when the item is added, once the game's prefabs are ready.
        /// </summary>
        internal ItemDrop Drop;

        private Tier(int level, string displayName, Color tint)
        {
            Level = level;
            DisplayName = displayName;
            Tint = tint;
        }

        /// <summary>
        /// Returns null for any level that is not a tier's, 0 (untreated) included.
        /// </summary>
        internal static Tier ByLevel(int level)
        {
            foreach (Tier tier in All)
            {
                if (tier.Level == level)
                {
                    return tier;
                }
            }

            return null;
        }
    }
}
