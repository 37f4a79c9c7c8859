/*
 * Ascent gimmick titled Chaos 1 that, when the local character passes out, invokes its non-public
 * DieInstantly method through reflection.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace PEAK_AIO
{
    public class SkeletonGimmick : AscentGimmick
    {
        public override string GetDescription()
        {
            return "Going unconscious is instant death.";
        }

        public override string GetTitle()
        {
            return "Chaos 1";
        }

        public override void CharacterPassedOut(Character character)
        {
            // Only the owning client acts, so a pass-out is not handled twice for a remote
            // character.
            if (!character.IsLocal)
            {
                return;
            }

            character.GetType().GetMethod("DieInstantly", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(character, Array.Empty<object>());
        }
    }
}
