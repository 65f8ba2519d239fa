using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace Fertilizer
{
    /// <summary>
    /// The mod's start. The loader adds it to a GameObject. Awake binds the config and registers
    /// the strings, the command, the patches and the scanner, and the items and pieces follow once
    /// the game's prefabs are ready.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "garledex.Fertilizer";

        public const string ModName = "Fertilizer";

        public const string ModVersion = "1.0.0";

        /// <summary>
        /// The level of the tier whose Fertilize piece the local player has selected, or 0 when
        /// no such piece is selected.
        /// </summary>
        internal static int CurrentTier
        {
            get
            {
                Player player = Player.m_localPlayer;
                Piece piece = player != null ? player.GetSelectedPiece() : null;
                if (piece == null)
                {
                    return 0;
                }

                string name = Utils.GetPrefabName(piece.gameObject);
                foreach (Tier tier in Tier.All)
                {
                    if (name == "Fertilize" + tier.Level)
                    {
                        return tier.Level;
                    }
                }

                return 0;
            }
        }

        private void Awake()
        {
            ModConfig.Bind(Config);

            LocalizationManager.Instance.GetLocalization().AddTranslation("English", new Dictionary<string, string>
            {
                { "MIRORIA_already_fertilized", "Already fertilized" },
                { "MIRORIA_fert_growth", "Growth" },
                { "MIRORIA_fert_berries", "Berries" }
            });

            CommandManager.Instance.AddConsoleCommand(new DueCommand());
            new Harmony(ModGuid).PatchAll(typeof(Plugin).Assembly);
            gameObject.AddComponent<Scanner>();
            PrefabManager.OnVanillaPrefabsAvailable += AddItemsAndPieces;
        }

        /// <summary>
        /// Runs once. Each tier gets its item, made at the workbench from bone fragments, and its
        /// Fertilize piece on the Cultivator, which costs one of that item.
        /// </summary>
        private void AddItemsAndPieces()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= AddItemsAndPieces;

            Sprite bone = PrefabManager.Instance.GetPrefab("BoneFragments").GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0];
            foreach (Tier tier in Tier.All)
            {
                // A failed tint keeps the bone icon.
                Sprite tinted = Icons.Recolour(bone, tier.Tint);
                Sprite icon = tinted != null ? tinted : bone;

                CustomItem item = new CustomItem("BoneMeal" + tier.Level, "BoneFragments", new ItemConfig
                {
                    Name = tier.DisplayName,
                    Icons = new[] { icon },
                    CraftingStation = "piece_workbench",
                    Requirements = new[] { new RequirementConfig("BoneFragments", 2 * tier.Level) }
                });
                ItemManager.Instance.AddItem(item);
                tier.Drop = item.ItemDrop;

                CustomPiece piece = new CustomPiece("Fertilize" + tier.Level, true, new PieceConfig
                {
                    Name = "Fertilize (" + tier.DisplayName + ")",
                    PieceTable = "Cultivator",
                    Icon = icon,
                    Requirements = new[] { new RequirementConfig("BoneMeal" + tier.Level, 1) }
                });
                piece.PiecePrefab.AddComponent<FertilizerPiece>();
                PieceManager.Instance.AddPiece(piece);
            }
        }
    }
}
