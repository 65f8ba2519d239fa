using UnityEngine;

namespace Fertilizer
{
    /// <summary>
    /// While the Cultivator is out with a Fertilize piece selected, shows the name of each picked,
    /// regrowing plant nearby, which would otherwise be hard to see.
    /// </summary>
    internal class Scanner : MonoBehaviour
    {
        private const float Interval = 1.5f;

        private float nextScan;

        /// <summary>
        /// The largest radius that the Area settings allow.
        /// </summary>
        internal static float ScanRadius()
        {
            return 20f;
        }

        private void Update()
        {
            if (Time.time < nextScan)
            {
                return;
            }

            nextScan = Time.time + Interval;
            if (!ModConfig.EnableMod.Value || !ModConfig.EnableScanner.Value)
            {
                return;
            }

            Player player = Player.m_localPlayer;
            if (player == null || !player.InPlaceMode() || Plugin.CurrentTier <= 0 || DamageText.instance == null)
            {
                return;
            }

            Vector3 here = player.transform.position;
            float radiusSquared = ScanRadius() * ScanRadius();
            foreach (Pickable pickable in FindObjectsOfType<Pickable>())
            {
                if (pickable.m_respawnTimeMinutes <= 0f || (pickable.transform.position - here).sqrMagnitude > radiusSquared)
                {
                    continue;
                }

                ZNetView netView = pickable.GetComponent<ZNetView>();
                if (netView == null || !netView.IsValid() || !netView.GetZDO().GetBool(ZDOVars.s_picked, false))
                {
                    continue;
                }

                // The same height as the placement's floating figures.
                DamageText.instance.ShowText(DamageText.TextType.Normal, pickable.transform.position + Vector3.up * 0.4f,
                    Localization.instance.Localize(pickable.GetHoverName()), true);
            }
        }
    }
}
