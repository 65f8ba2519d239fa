using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Fertilizer.Tests
{
    /// <summary>
    /// One test for each job that the mod does.
    /// </summary>
    public class JobTests : GameTest
    {
        [Fact]
        public void LoadingAddsEachTiersItemAndPieceTheStringsAndTheCommand()
        {
            ItemDrop rich = PrefabManager.Instance.GetPrefab("BoneMeal2").GetComponent<ItemDrop>();
            // The prefab looked up by name must be the very component the tier keeps, not a copy
            // of it.
            Assert.Same(rich, Tier.ByLevel(2).Drop);
            Assert.Equal("Rich Bone Meal", rich.m_itemData.m_shared.m_name);
            // The vanilla icon is white, so the tinted one takes the tier's tint.
            Assert.Equal(0.85f, rich.m_itemData.m_shared.m_icons[0].texture.GetPixels()[0].g, 3);

            Piece piece = player.m_buildPieces.m_pieces.Single(p => p.name == "Fertilize2").GetComponent<Piece>();
            Assert.Equal("Fertilize (Rich Bone Meal)", piece.m_name);
            // A single resource, the tier's own item, is the whole cost of the piece.
            Assert.Same(rich, piece.m_resources.Single().m_resItem);
            Assert.NotNull(piece.GetComponent<FertilizerPiece>());

            Assert.Equal("Growth", Localization.instance.Localize("$MIRORIA_fert_growth"));
            // With nothing planted the due command still answers, with its empty report.
            Assert.Contains("No regrowing plants", Run("fertilizer_due"));
        }

        [Fact]
        public void PlacingOnAGrowingPlantCutsItsGrowTime()
        {
            Plant plant = Program.Plant(Vector3.zero, Program.Noon);
            Place(2);

            // Half of the untreated 4000, matching the +50% text: 4000 × (1 − 0.5) = 2000.
            Assert.Equal(2000f, plant.m_growTime);
            Assert.Contains(DamageText.instance.m_texts, t => t.EndsWith("+50%"));
            Assert.True(player.GetSkillFactor(Skills.SkillType.Farming) > 0f);
            // The effect is found by the (Clone) suffix that Instantiate adds to the copy's name.
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.gameObject.name == "vfx_Place_replant(Clone)");
            // The piece is gone once the work is done, so nothing is left standing.
            Assert.Empty(Object.FindObjectsOfType<FertilizerPiece>());
            // One Rich Bone Meal is held afterwards, so a treatment keeps what the piece cost.
            Assert.Equal(1, Held(2));
        }

        [Fact]
        public void PlacingOnASpreadingVineCutsItsGrowTime()
        {
            Vine vine = Program.Vine(Vector3.zero);
            Place(2);

            // Half of the vine's untreated 3600.
            Assert.Equal(1800f, vine.m_growTime);
        }

        [Fact]
        public void PlacingOnAPickedBushCutsTheTimeLeftToRegrow()
        {
            Pickable bush = Program.Bush("RaspberryBush", Vector3.zero, 60);
            Place(2);

            // 240 minutes were left, and half of them are gone.
            Assert.Contains("RaspberryBush  2h", Run("fertilizer_due"));
            // 121 minutes is one past the 120 left after the cut, and a frame of length zero lets
            // the bush's update see the new time and regrow, clearing its picked flag.
            ZNet.instance.SetTime(Program.Noon.AddMinutes(121));
            MonoBehaviour.RunFrame(0f);
            Assert.False(bush.GetComponent<ZNetView>().GetZDO().GetBool(ZDOVars.s_picked));
        }

        [Fact]
        public void HoverTextsShowTheTiers()
        {
            Plant plant = Program.Plant(new Vector3(0.5f, 0f, 0f), Program.Noon);
            Pickable bush = Program.Bush("RaspberryBush", Vector3.zero, 60);
            // The vine is picked so that its hover shows both the growth line and the berries
            // line.
            Pickable vine = Program.Vine(new Vector3(-0.5f, 0f, 0f)).GetComponent<Pickable>();
            vine.Pick();
            Place(2);

            Assert.Equal("Carrot sapling (Healthy)\nRich Bone Meal", plant.GetHoverText());
            Assert.Equal("RaspberryBush\nRich Bone Meal", bush.GetHoverText());
            Assert.Equal("Green vine\nGrowth: Rich Bone Meal\nBerries: Rich Bone Meal", vine.GetHoverText());
        }

        [Fact]
        public void ATreatedPlantLoadedAgainKeepsItsShortTimeAndIsNotCutTwice()
        {
            GameObject sapling = new GameObject("sapling_carrot");
            // The tier goes into the ZDO before Plant is added, since AddComponent on a live
            // object wakes the plant at once and it already shows 2000 on the next line.
            sapling.AddComponent<ZNetView>().GetZDO().Set(FertilizerPiece.FertilizedHash, 2);
            Plant plant = sapling.AddComponent<Plant>();
            Assert.Equal(2000f, plant.m_growTime);

            // A later update must leave 2000, not halve it again to 1000.
            plant.SUpdate();
            Assert.Equal(2000f, plant.m_growTime);
        }

        [Fact]
        public void DueCommandListsRegrowingPlantsNearbyWithTheTimeLeft()
        {
            Program.Bush("RaspberryBush", new Vector3(3f, 0f, 4f), 60);
            Program.Bush("BlueberryBush", new Vector3(10f, 0f, 0f), -1);

            string said = Run("fertilizer_due");
            // (3, 0, 4) lies 5 from the origin, as 3² + 4² = 25.
            Assert.Contains("5.0m  RaspberryBush  4h", said);
            // Nearest first, also where the distances have more digits.
            Assert.True(said.IndexOf("5.0m") < said.IndexOf("10.0m  BlueberryBush"), said);
        }

        [Fact]
        public void ScannerNamesPickedPlantsInItsRadiusWhileAFertilizePieceIsSelected()
        {
            Program.Bush("RaspberryBush", new Vector3(10f, 0f, 0f), 60);
            Program.Bush("BlueberryBush", new Vector3(11f, 0f, 0f), -1);
            Program.Bush("CloudberryBush", new Vector3(25f, 0f, 0f), 60);
            Program.Select(player, 1);
            // Two seconds of frame time let the scanner's update run; the bush given -1 and the
            // one at 25 must not be named.
            MonoBehaviour.RunFrame(2f);

            Assert.Equal(new[] { "Normal at (10, 0.4, 0): RaspberryBush" }, DamageText.instance.m_texts);
        }

        [Fact]
        public void WithTheModOffPlacingOnlyRemovesThePiece()
        {
            ModConfig.EnableMod.Value = false;
            Plant plant = Program.Plant(Vector3.zero, Program.Noon);
            Place(2);

            // The grow time stays 4000 and no text appears, yet one Rich Bone Meal is held, as
            // after a real treatment, so nothing is refunded.
            Assert.Equal(4000f, plant.m_growTime);
            Assert.Empty(DamageText.instance.m_texts);
            Assert.Empty(Object.FindObjectsOfType<FertilizerPiece>());
            Assert.Equal(1, Held(2));
        }
    }
}
