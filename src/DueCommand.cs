/*
 * Lists the regrowable pickables near the player, each with its distance, readiness and any
 * fertilizer tiers recorded on it. Run scans every loaded Pickable and keeps those in range that
 * have a respawn timer. It builds one line each from the pick flag and pick timestamp stored in
 * the pickable's ZDO, then prints the lines sorted by distance to both the console and the log.
 * Spell turns the remaining minutes into a short hours-and-minutes string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace Fertilizer
{
    internal class DueCommand : ConsoleCommand
    {
        public override string Name => "fertilizer_due";

        public override string Help => "Lists the regrowing plants nearby and when each is next ready. " +
                                       "Optionally takes a radius in metres.";

        /// <summary>
        /// Needs both a local player and a live network instance, since the distance origin and the
        /// clock come from them.
        /// </summary>
        public override void Run(string[] args, Terminal context)
        {
            Player player = Player.m_localPlayer;
            if (player == null || ZNet.instance == null)
            {
                context.AddString("Not in a world.");
                return;
            }

            float radius = Scanner.ScanRadius();
            // An argument replaces the default radius only when it parses as a positive number;
            // zero, negative or unparsable input keeps the scanner radius.
            if (args.Length > 0 && float.TryParse(args[0], out float requested) && requested > 0)
            {
                radius = requested;
            }

            Vector3 here = player.transform.position;
            // Comparing squared distances avoids a square root per object; the true distance is
            // computed only for objects that pass.
            float radiusSquared = radius * radius;

            List<(float Distance, string Line)> found = new List<(float Distance, string Line)>();
            foreach (Pickable pickable in UnityEngine.Object.FindObjectsOfType<Pickable>())
            {
                // A respawn time of zero or less marks a pickable that never regrows, so there is
                // no timer to report.
                if (pickable == null || pickable.m_respawnTimeMinutes <= 0f)
                {
                    continue;
                }

                if ((pickable.transform.position - here).sqrMagnitude > radiusSquared)
                {
                    continue;
                }

                ZNetView netView = pickable.GetComponent<ZNetView>();
                if (netView == null || !netView.IsValid())
                {
                    continue;
                }

                ZDO zdo = netView.GetZDO();
                string name = Utils.GetPrefabName(pickable.gameObject);
                float distance = Vector3.Distance(pickable.transform.position, here);

                // On vines the growth tag comes first, with "still spreading" put in front while
                // the vine is unfinished; berry tiers get a "berries" label only on vines.
                Vine vine = pickable.GetComponent<Vine>();
                string tag = "";
                if (vine != null)
                {
                    Tier growth = VineGrowth.TreatedTier(vine);
                    if (growth != null)
                    {
                        tag += "  [growth: " + growth.DisplayName + "]";
                    }

                    if (!vine.IsDoneGrowing)
                    {
                        tag = "  still spreading" + tag;
                    }
                }

                Tier berries = Fertilization.TreatedTier(pickable);
                if (berries != null)
                {
                    tag += vine != null ? "  [berries: " + berries.DisplayName + "]" : "  [" + berries.DisplayName + "]";
                }

                if (!zdo.GetBool(ZDOVars.s_picked, false))
                {
                    found.Add((distance, string.Format("{0:0.0}m  {1}  ready now{2}", distance, name, tag)));
                    continue;
                }

                long pickedTicks = zdo.GetLong(ZDOVars.s_pickedTime, 0L);
                // A stored tick count of 0 or 1 is treated as no usable pick time, the same
                // threshold the fertilizer pass uses.
                if (pickedTicks <= 1L)
                {
                    found.Add((distance, string.Format("{0:0.0}m  {1}  waiting for its timer{2}", distance, name, tag)));
                    continue;
                }

                double pickedMinutes = (ZNet.instance.GetTime() - new DateTime(pickedTicks)).TotalMinutes;
                // Example: a 300 minute respawn picked 120 minutes ago leaves 180, which Spell
                // prints as "3h".
                double remaining = pickable.m_respawnTimeMinutes - pickedMinutes;
                // A timer that has run out while the pickable is still flagged as picked is
                // reported as due rather than as a negative time.
                if (remaining <= 0)
                {
                    found.Add((distance, string.Format("{0:0.0}m  {1}  due, within a minute{2}", distance, name, tag)));
                }
                else
                {
                    found.Add((distance, string.Format("{0:0.0}m  {1}  {2}{3}", distance, name, Spell(remaining), tag)));
                }
            }

            if (found.Count == 0)
            {
                context.AddString(string.Format("No regrowing plants within {0:0.0}m.", radius));
                Logger.LogInfo($"No regrowing plants within {radius:0.0}m.");
                return;
            }

            string header = string.Format("Regrowing plants within {0:0.0}m:", radius);
            context.AddString(header);
            Logger.LogInfo(header);
            // Ties in distance fall back to the line text, so the order is stable between runs.
            foreach (string line in found.OrderBy(f => f.Distance).ThenBy(f => f.Line).Select(f => f.Line))
            {
                context.AddString(line);
                Logger.LogInfo("  " + line);
            }
        }

        /// <summary>
        /// Hours and leftover minutes are truncated, so 135.9 gives "2h 15m" and 120.5 gives "2h";
        /// under an hour the value is rounded to whole minutes.
        /// </summary>
        private static string Spell(double minutes)
        {
            if (minutes < 60)
            {
                return string.Format("{0:0} min", minutes);
            }

            int hours = (int)(minutes / 60);
            int left = (int)(minutes % 60);
            return left == 0 ? string.Format("{0}h", hours) : string.Format("{0}h {1}m", hours, left);
        }
    }
}
