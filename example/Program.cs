// The loader's and the game's part, done by hand, so that the mod runs from its start: the game's
// objects, the plug-in added as BepInEx adds it, a small garden around the local player, and one
// Fertilize piece placed there. Then each line of standard input goes to the game console.
using System;
using BepInEx.Configuration;
using Fertilizer;
using Jotunn.Managers;
using UnityEngine;

public static class Program
{
    public static readonly DateTime Noon = new DateTime(2026, 8, 1, 12, 0, 0);

    public static void Main(string[] args)
    {
        ConfigFile config = Start();
        config.Bind("Debug", "DebugLogging", false).Value = true;
        Player player = AddPlayer();
        Component[] garden =
        {
            Plant(new Vector3(0.5f, 0f, 0f), Noon),
            Plant(new Vector3(-0.5f, 0f, 0f), Noon.AddDays(-1)),
            Bush("RaspberryBush", new Vector3(0f, 0f, 0.5f), 60),
            Bush("BlueberryBush", new Vector3(0f, 0f, -0.5f), -1),
            Vine(new Vector3(1f, 0f, 1f)),
            Vine(new Vector3(1f, 0f, 2.5f)),
            Bush("RaspberryBush", new Vector3(30f, 0f, 0f), 60)
        };

        Select(player, args.Length > 0 ? int.Parse(args[0]) : 1);
        MonoBehaviour.RunFrame(2f);
        PrintHoverTexts("Before", garden);
        Console.WriteLine("Placing " + player.GetSelectedPiece().m_name + ":");
        player.PlacePiece(player.GetSelectedPiece(), Vector3.zero);
        MonoBehaviour.RunFrame(2f);
        PrintHoverTexts("After", garden);

        Terminal terminal = new Terminal();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            terminal.TryRunCommand(line);
        }
    }

    /// <summary>
    /// Starts the game's objects and loads the plug-in before the game's prefabs are ready, as
    /// the game and BepInEx do. Returns the plug-in's config.
    /// </summary>
    public static ConfigFile Start()
    {
        new GameObject("ZNet").AddComponent<ZNet>().SetTime(Noon);
        new GameObject("DamageText").AddComponent<DamageText>();
        Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        new GameObject("ZNetScene").AddComponent<ZNetScene>();
        return plugin.Config;
    }

    /// <summary>
    /// The local player at the origin, Farming 0, with the Cultivator out and two of each bone meal.
    /// </summary>
    public static Player AddPlayer()
    {
        Player player = new GameObject("Player").AddComponent<Player>();
        player.m_buildPieces = PrefabManager.Instance.GetPrefab("_CultivatorPieceTable").GetComponent<PieceTable>();
        for (int level = 1; level <= 3; level++)
        {
            player.GetInventory().AddItem(PrefabManager.Instance.GetPrefab("BoneMeal" + level), 2);
        }

        return player;
    }

    public static void Select(Player player, int tier)
    {
        player.SetSelectedPiece(player.m_buildPieces.m_pieces.Find(p => p.name == "Fertilize" + tier).GetComponent<Piece>());
    }

    public static Plant Plant(Vector3 at, DateTime planted)
    {
        GameObject sapling = Thing("sapling_carrot", at);
        sapling.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_plantTime, planted.Ticks);
        Plant plant = sapling.AddComponent<Plant>();
        plant.m_name = "Carrot sapling";
        return plant;
    }

    /// <summary>
    /// A bush that regrows in 300 minutes, picked the given minutes ago; never picked if negative.
    /// </summary>
    public static Pickable Bush(string name, Vector3 at, double pickedMinutesAgo)
    {
        Pickable bush = Thing(name, at).AddComponent<Pickable>();
        bush.m_name = name;
        bush.m_respawnTimeMinutes = 300f;
        if (pickedMinutesAgo >= 0)
        {
            DateTime now = ZNet.instance.GetTime();
            ZNet.instance.SetTime(now.AddMinutes(-pickedMinutesAgo));
            bush.Pick();
            ZNet.instance.SetTime(now);
        }

        return bush;
    }

    /// <summary>
    /// A berry vine segment that is still spreading.
    /// </summary>
    public static Vine Vine(Vector3 at)
    {
        Pickable berries = Bush("VineGreen", at, -1);
        berries.m_name = "Green vine";
        return berries.gameObject.AddComponent<Vine>();
    }

    private static GameObject Thing(string name, Vector3 at)
    {
        GameObject thing = new GameObject(name);
        thing.transform.position = at;
        thing.AddComponent<ZNetView>();
        thing.AddComponent<Collider>();
        return thing;
    }

    private static void PrintHoverTexts(string when, Component[] garden)
    {
        Console.WriteLine(when + " the placement:");
        foreach (Component thing in garden)
        {
            string text = thing is Plant plant ? plant.GetHoverText() : thing.GetComponent<Pickable>().GetHoverText();
            Console.WriteLine(string.Format("  {0} at ({1}, {2}): {3}", thing.gameObject.name, thing.transform.position.x,
                thing.transform.position.z, text.Replace("\n", " | ")));
        }
    }
}
