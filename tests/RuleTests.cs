/*
 * Checks the rules under the jobs, each on a scene built fresh by the GameTest setup: how the due
 * command spells a time and reads its radius, how reach follows Farming, the floor on a reduction,
 * how reach carries along vine segments, which plants a placement skips, the refund and its
 * failure, and the scanner switch.
 */
using UnityEngine;
using Xunit;

namespace Fertilizer.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests : GameTest
    {
        [Fact]
        public void DueCommandSpellsTheTimeLeft()
        {
            // The expected texts fit 300 minutes less the number given: 270 leaves 30, 180 leaves
            // 120 shown as 2h, 149 leaves 151 shown as 2h 31m, and 300 leaves none.
            Program.Bush("Minutes", new Vector3(1f, 0f, 0f), 270);
            Program.Bush("Hours", new Vector3(1f, 0f, 0f), 180);
            Program.Bush("Mixed", new Vector3(1f, 0f, 0f), 149);
            Program.Bush("Due", new Vector3(1f, 0f, 0f), 300);
            // The picked flag is set straight on the ZDO, and the report must still list this bush
            // as having no timer yet.
            Program.Bush("Untimed", new Vector3(1f, 0f, 0f), -1).GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_picked, true);

            string said = Run("fertilizer_due");
            Assert.Contains("Minutes  30 min", said);
            // The newline right after 2h shows that a whole number of hours drops the minutes
            // part.
            Assert.Contains("Hours  2h\n", said);
            Assert.Contains("Mixed  2h 31m", said);
            Assert.Contains("Due  due, within a minute", said);
            Assert.Contains("Untimed  waiting for its timer", said);
        }

        [Fact]
        public void DueCommandTakesOnlyAPositiveNumberAsItsRadius()
        {
            Program.Bush("RaspberryBush", new Vector3(30f, 0f, 0f), 60);

            // The bush at 30 lies outside the default 20.0 radius, so it shows only with 40 given;
            // a word or zero falls back to 20.0.
            Assert.Contains("30.0m  RaspberryBush  4h", Run("fertilizer_due 40"));
            Assert.Contains("No regrowing plants within 20.0m.", Run("fertilizer_due far"));
            Assert.Contains("No regrowing plants within 20.0m.", Run("fertilizer_due 0"));
        }

        [Fact]
        public void ReachGrowsWithFarming()
        {
            player.GetSkills().GetSkillList()[0].m_level = 50f;

            // Level 50 is set on the first skill in the list, and the reach must follow it to
            // 2.75.
            Assert.Equal(2.75f, FertilizerPiece.Radius(), 3);
        }

        [Fact]
        public void AFullReductionStillLeavesOnePercentOfTheGrowTime()
        {
            Tier.ByLevel(3).Reduction.Value = 100f;
            Plant plant = Program.Plant(Vector3.zero, Program.Noon);
            Place(3);

            // A 100% cut would leave nothing of the untreated 4000, but the floor of one percent
            // leaves 40.
            Assert.Equal(40f, plant.m_growTime, 3);
        }

        [Fact]
        public void AVineSegmentOutOfReachIsTreatedThroughAConnectedOne()
        {
            // The segment at 1 is in reach and the one at 2.5 lies 1.5 from it, so it is treated
            // through that link; the one at 6 lies 3.5 from its nearest and keeps 3600.
            Program.Vine(new Vector3(1f, 0f, 0f));
            Vine linked = Program.Vine(new Vector3(2.5f, 0f, 0f));
            Vine apart = Program.Vine(new Vector3(6f, 0f, 0f));
            Place(2);

            Assert.Equal(1800f, linked.m_growTime);
            Assert.Equal(3600f, apart.m_growTime);
        }

        [Fact]
        public void PlacementSkipsPlantsAlreadyTreatedUnhealthyOrGrown()
        {
            Plant treated = Program.Plant(new Vector3(0.5f, 0f, 0f), Program.Noon);
            Place(1);
            // Unhealthy, as it has no sun.
            Program.Plant(new Vector3(-0.5f, 0f, 0f), Program.Noon).m_status = Plant.Status.NoSun;
            // Planted a day before noon, which this test counts as grown.
            Program.Plant(new Vector3(0f, 0f, 0.5f), Program.Noon.AddDays(-1));
            Place(2);

            // The tier 1 placement gave 3000, a quarter off 4000, and the tier 2 placement must
            // not cut it again.
            Assert.Equal(3000f, treated.m_growTime);
            Assert.Contains(DamageText.instance.m_texts, t => t.EndsWith("Already fertilized"));
            // Nothing was treated, so the bone meal came back.
            Assert.Equal(2, Held(2));
        }

        [Fact]
        public void NoRefundWhenTheInventoryIsFull()
        {
            // One Rich Bone Meal goes beforehand, so the placement spends the last one and its
            // refund finds no free slot.
            player.GetInventory().RemoveItem("Rich Bone Meal", 1);
            // The other two tiers take the two slots once the last Rich Bone Meal is spent.
            player.GetInventory().m_slots = 2;
            Place(2);

            Assert.Equal(0, Held(2));
            // The failed refund is reported as text in the captured output.
            Assert.Contains("inventory full", output.ToString());
        }

        [Fact]
        public void ScannerIsQuietWhenTurnedOff()
        {
            // Only the scanner is switched off; with it on, the same bush at 10 is named, as in
            // the scanner job test.
            ModConfig.EnableScanner.Value = false;
            Program.Bush("RaspberryBush", new Vector3(10f, 0f, 0f), 60);
            Program.Select(player, 1);
            MonoBehaviour.RunFrame(2f);

            Assert.Empty(DamageText.instance.m_texts);
        }
    }
}
