using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The game's objects are shared by every test, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fertilizer.Tests
{
    /// <summary>
    /// The game and the plug-in are started once, as the example starts them. Each test then gets
    /// an empty world, the default config, the clock at noon, a new player and the console's output.
    /// </summary>
    public abstract class GameTest
    {
        private static readonly Transform[] Game;

        protected readonly StringWriter output = new StringWriter();

        protected readonly Player player;

        static GameTest()
        {
            Program.Start();
            Game = Object.FindObjectsOfType<Transform>();
        }

        protected GameTest()
        {
            foreach (Transform left in Object.FindObjectsOfType<Transform>().Except(Game))
            {
                Object.Destroy(left.gameObject);
            }

            ModConfig.Bind(new ConfigFile());
            ZNet.instance.SetTime(Program.Noon);
            DamageText.instance.m_texts.Clear();
            Console.SetOut(output);
            player = Program.AddPlayer();
        }

        protected void Place(int tier)
        {
            Program.Select(player, tier);
            Assert.True(player.PlacePiece(player.GetSelectedPiece(), Vector3.zero));
        }

        protected int Held(int tier)
        {
            return player.GetInventory().CountItems(Tier.ByLevel(tier).DisplayName);
        }

        protected string Run(string command)
        {
            output.GetStringBuilder().Clear();
            Assert.True(new Terminal().TryRunCommand(command));
            return output.ToString();
        }
    }
}
