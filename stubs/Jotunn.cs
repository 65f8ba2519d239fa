// Stand-in for the Jotunn library, which can't be had here: its logger, entities, configs and the
// managers that the mod calls, registering into the stand-in game (stubs/Game.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Logger
    {
        /// <summary>
        /// Writes each message straight to standard output with a level prefix, where Jotunn's
        /// logger passes it to BepInEx logging, so anything that redirects Console captures these
        /// lines here.
        /// </summary>
        public static void LogInfo(object data)
        {
            Console.WriteLine("[Info] " + data);
        }

        public static void LogWarning(object data)
        {
            Console.WriteLine("[Warning] " + data);
        }
    }

    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool? IsAdminOnly;
    }

    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount)
        {
            Item = item;
            Amount = amount;
        }

        public string Item { get; }

        public int Amount { get; }
    }

    /// <summary>
    /// The stand-in game has no crafting, so the recipe (station and requirements) is kept only.
    /// </summary>
    public class ItemConfig
    {
        public string Name { get; set; }

        public Sprite[] Icons { get; set; }

        public string CraftingStation { get; set; }

        public RequirementConfig[] Requirements { get; set; }
    }

    public class PieceConfig
    {
        public string Name { get; set; }

        public string PieceTable { get; set; }

        public Sprite Icon { get; set; }

        public RequirementConfig[] Requirements { get; set; }
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }

        public abstract string Help { get; }

        public abstract void Run(string[] args, Terminal context);
    }

    public class CustomLocalization
    {
        /// <summary>
        /// The stand-in game speaks English only, so other languages are not kept.
        /// </summary>
        public void AddTranslation(string language, Dictionary<string, string> tokens)
        {
            if (language != "English")
            {
                return;
            }

            foreach (KeyValuePair<string, string> token in tokens)
            {
                Localization.instance.AddWord(token.Key, token.Value);
            }
        }
    }

    /// <summary>
    /// An item prefab cloned from a vanilla one, with the config's name and icons.
    /// </summary>
    public class CustomItem
    {
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = Managers.PrefabManager.Instance.GetPrefab(basePrefabName).Copy(name, false);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            ItemDrop.m_itemData.m_shared.m_icons = itemConfig.Icons;
        }

        public GameObject ItemPrefab { get; }

        public ItemDrop ItemDrop { get; }
    }

    /// <summary>
    /// A new, empty piece prefab. Its costs and table are taken when it is added.
    /// </summary>
    public class CustomPiece
    {
        internal readonly PieceConfig m_config;

        public CustomPiece(string name, bool addZNetView, PieceConfig pieceConfig)
        {
            m_config = pieceConfig;
            PiecePrefab = new GameObject(name, false);
            if (addZNetView)
            {
                PiecePrefab.AddComponent<ZNetView>();
            }

            Piece = PiecePrefab.AddComponent<Piece>();
            Piece.m_name = pieceConfig.Name;
            Piece.m_icon = pieceConfig.Icon;
        }

        public GameObject PiecePrefab { get; }

        public Piece Piece { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        public GameObject GetPrefab(string name) => ZNetScene.instance?.GetPrefab(name);

        internal void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        /// <summary>
        /// Adds the prefab to ZNetScene at once and always returns true, with no duplicate check,
        /// whereas Jotunn's AddItem rejects an item that was already added and returns false.
        /// </summary>
        public bool AddItem(CustomItem customItem)
        {
            ZNetScene.instance.m_prefabs.Add(customItem.ItemPrefab);
            return true;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        /// <summary>
        /// Finds the cost items by prefab name and puts the piece into the named tool's table.
        /// </summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            PieceConfig config = customPiece.m_config;
            customPiece.Piece.m_resources = config.Requirements.Select(r => new Piece.Requirement
            {
                m_resItem = PrefabManager.Instance.GetPrefab(r.Item).GetComponent<ItemDrop>(),
                m_amount = r.Amount
            }).ToArray();
            PrefabManager.Instance.GetPrefab("_" + config.PieceTable + "PieceTable").GetComponent<PieceTable>().m_pieces.Add(customPiece.PiecePrefab);
            ZNetScene.instance.m_prefabs.Add(customPiece.PiecePrefab);
            return true;
        }
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        internal readonly List<ConsoleCommand> m_commands = new List<ConsoleCommand>();

        /// <summary>
        /// Only records the command, with no duplicate check, whereas Jotunn's CommandManager warns
        /// about a command name that is already registered.
        /// </summary>
        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            m_commands.Add(cmd);
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly CustomLocalization m_localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => m_localization;
    }
}
