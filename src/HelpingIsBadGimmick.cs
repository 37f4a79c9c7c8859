/*
 * Ascent gimmick titled Ascent 12 that adds 0.05 Drowsy status to the character passed to
 * OnGrabbedCharacter.
 */
using UnityEngine;

namespace PEAK_AIO;

public class HelpingIsBadGimmick : AscentGimmick
{
    public override string GetTitle()
    {
        return "Ascent 12";
    }

    public override string GetDescription()
    {
        return "Helping makes you drowsy.";
    }

    public override void OnGrabbedCharacter(Character character)
    {
        character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Drowsy, 0.05f);
    }
}
