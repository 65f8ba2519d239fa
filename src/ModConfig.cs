/*
 * Declares the mod's BepInEx settings and binds them in Bind. Bind must run before any entry is
 * read, because every field is null until then. It also creates one reduction entry per Tier and
 * stores it on that tier. Entries given the Synced attributes are admin-only under Jotunn's config
 * sync.
 */
using BepInEx.Configuration;
using Jotunn.Configs;

namespace Fertilizer
{
    internal static class ModConfig
    {
        internal static ConfigEntry<bool> EnableMod;

        internal static ConfigEntry<float> RadiusAtSkill0;

        internal static ConfigEntry<float> RadiusAtSkill100;

        internal static ConfigEntry<bool> ShowFloatingText;

        internal static ConfigEntry<bool> EnableScanner;

        internal static ConfigEntry<string> PlaceEffect;

        internal static ConfigEntry<bool> DebugLogging;

        /// <summary>
        /// A new attributes object is built on each access, so no two entries share one instance.
        /// </summary>
        private static ConfigurationManagerAttributes Synced => new ConfigurationManagerAttributes
        {
            IsAdminOnly = true
        };

        internal static void Bind(ConfigFile cfg)
        {
            EnableMod = cfg.Bind("General", "EnableMod", true,
                new ConfigDescription("Master switch.", null, Synced));

            RadiusAtSkill0 = cfg.Bind("Area", "RadiusAtSkill0", 1.5f,
                new ConfigDescription("Radius in metres covered at Farming skill 0.",
                    new AcceptableValueRange<float>(0.5f, 20f), Synced));

            RadiusAtSkill100 = cfg.Bind("Area", "RadiusAtSkill100", 4f,
                new ConfigDescription("Radius in metres covered at Farming skill 100.",
                    new AcceptableValueRange<float>(0.5f, 20f), Synced));

            // Defaults are picked by tier level minus one, so every tier level must lie in 1..3 or
            // the lookup throws.
            float[] defaults = { 25f, 50f, 75f };
            foreach (Tier tier in Tier.All)
            {
                // The key includes the tier's display name, so renaming a tier starts a new entry;
                // values range 1..100, and Fertilization.Apply caps the effective value at 99.
                tier.Reduction = cfg.Bind("Fertilizer", "Reduction" + tier.Level + " - " + tier.DisplayName, defaults[tier.Level - 1],
                    new ConfigDescription("Percent of remaining grow time removed by " + tier.DisplayName + ".",
                        new AcceptableValueRange<float>(1f, 100f), Synced));
            }

            ShowFloatingText = cfg.Bind("Feedback", "ShowFloatingText", true,
                "Shows a floating figure over each plant as it is fertilized, and over any that were already done.");

            EnableScanner = cfg.Bind("Feedback", "EnableScanner", true,
                "Shows picked plants that would otherwise be invisible, while the Cultivator is out with Fertilize selected.");

            PlaceEffect = cfg.Bind("Feedback", "PlaceEffect", "vfx_Place_replant",
                "Vanilla effect prefab played where the fertilizer is spread. Blank for none.");

            DebugLogging = cfg.Bind("Debug", "DebugLogging", false,
                "Logs how many plants each placement affected, and why any were skipped.");
        }
    }
}
