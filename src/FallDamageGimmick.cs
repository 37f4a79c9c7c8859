/*
 * Ascent gimmick titled Ascent 9 that, when a fall is reported for the local character, calls its
 * item component's non-public DropAllItems with true.
 */
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace PEAK_AIO
{
    public class FallDamageGimmick : AscentGimmick
    {
        public override string GetTitle()
        {
            return "Ascent 9";
        }

        public override string GetDescription()
        {
            return "Butter Fingers.";
        }

        public override void OnCharacterFall(Character character)
        {
            // Remote characters are ignored, so each client acts only for its own character.
            if (!character.IsLocal)
            {
                return;
            }

            // Uses reflection because the method is non-public. If it is not found, GetMethod
            // returns null and Invoke throws.
            Character.localCharacter.refs.items.GetType().GetMethod("DropAllItems", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Character.localCharacter.refs.items, new object[] { true });
        }
    }
}
