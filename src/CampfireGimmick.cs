/*
 * Ascent gimmick titled Chaos 2 that sets wreckWhenCooked on an item whenever OnFinishCooking is
 * called for it.
 */
using UnityEngine;

namespace PEAK_AIO
{
    public class CampfireGimmick : AscentGimmick
    {
        public override string GetDescription()
        {
            return "Campfires are extremely hot.";
        }

        public override string GetTitle()
        {
            return "Chaos 2";
        }

        public override void OnFinishCooking(ItemCooking itemCooking)
        {
            // Applied after cooking has finished, not before.
            itemCooking.wreckWhenCooked = true;
        }
    }
}
