/*
 * Checks which ascent gimmicks each chosen ascent number switches on and what the patched gimmicks
 * do: lethal passing out, wrecked cooking, items dropped on a fall injury, drowsiness from
 * grabbing, hidden respawn chests and summed affliction multipliers, plus the tracking of a held
 * item. Each test starts and ends with World.Reset and drives game objects directly; the gimmick
 * list and config entries are static, so tests that add gimmicks or change config undo that before
 * finishing.
 */
using System.Linq;
using PEAK_AIO.Patches;
using UnityEngine;
using Xunit;
using Zorro.Core;

namespace PEAK_AIO.Tests;

/// <summary>
/// Tests of one xUnit collection run one at a time, as this shared static state needs.
/// </summary>
[Collection("Plugin")]
public class AscentTests
{
    /// <summary>
    /// Active from construction, it answers every affliction with its fixed multiplier.
    /// </summary>
    private sealed class Multiplier : AscentGimmick
    {
        private readonly float value;
        public Multiplier(float value) { this.value = value; active = true; }
        public override string GetTitle() => "Test";
        public override string GetDescription() => "";
        public override float AfflictionMultiplier(CharacterAfflictions afflictions, CharacterAfflictions.STATUSTYPE statusType, float amount) => value;
    }

    private static Item NewItem(string name)
    {
        var item = World.Make<Item>(name);
        item.UIData.itemName = name;
        return item;
    }

    [Fact]
    public void ChoosingAnAscentActivatesTheGimmicksUpToIt()
    {
        World.Reset();
        var titles = SingletonAsset<AscentData>.Instance.ascents.Skip(11).Select(a => a.title);
        Assert.Equal(new[] { "Ascent 9", "Ascent 12", "Ascent 13", "Chaos 1", "Chaos 2" }, titles);

        string Active() => string.Join(",", AscentGimmickHandler.gimmicks.Where(g => g.active).Select(g => g.GetTitle()));
        // Number n activates every gimmick from 9 to n: 8 activates none, 11 the three titled
        // Ascent 9, 12 and 13, and going back to 9 leaves only the first.
        Ascents.currentAscent = 8;
        Assert.Equal("", Active());
        Ascents.currentAscent = 11;
        Assert.Equal("Ascent 9,Ascent 12,Ascent 13", Active());
        Ascents.currentAscent = 9;
        Assert.Equal("Ascent 9", Active());
        Ascents.currentAscent = 13;
        Assert.Equal(5, AscentGimmickHandler.gimmicks.Count(g => g.active));
        World.Reset();
    }

    [Fact]
    public void Chaos1PassingOutKillsOnlyTheLocalCharacter()
    {
        World.Reset();
        var local = World.Character(true);
        var remote = World.Character(false);
        Ascents.currentAscent = 12;
        local.RPCA_PassOut();
        remote.RPCA_PassOut();
        Assert.True(local.data.dead);
        Assert.False(remote.data.dead);
        World.Reset();
    }

    [Fact]
    public void Chaos2CookingWrecks()
    {
        World.Reset();
        var cooking = World.Make<ItemCooking>("Food");
        Ascents.currentAscent = 13;
        cooking.FinishCookingImpl();
        Assert.True(cooking.wrecked);
        World.Reset();
    }

    [Fact]
    public void Ascent9FallInjuryDropsItemsButOtherInjuriesDoNot()
    {
        World.Reset();
        var c = World.Character(true);
        var item = NewItem("Rope");
        c.data.currentItem = item;
        Ascents.currentAscent = 9;

        // A direct injury leaves the held item in place; the fall below, at speed 20, drops it.
        c.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Injury, 0.2f);
        Assert.Same(item, c.data.currentItem);

        c.GetComponent<CharacterMovement>().fallSpeed = 20f;
        c.GetComponent<CharacterMovement>().CheckFallDamage();
        Assert.True(c.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury) > 0.2f);
        Assert.Null(c.data.currentItem);

        // A multiplier of -1 zeroes the injury, so it is not applied and no fall fires.
        var zero = new Multiplier(-1f);
        AscentGimmickHandler.gimmicks.Add(zero);
        // fallSpeed is still 20 from the first fall, so the added multiplier is the only change
        // from that call.
        c.data.currentItem = item;
        c.GetComponent<CharacterMovement>().CheckFallDamage();
        AscentGimmickHandler.gimmicks.Remove(zero);
        Assert.Same(item, c.data.currentItem);
        World.Reset();
    }

    [Fact]
    public void Ascent12GrabMakesDrowsyAtMostOnceASecond()
    {
        World.Reset();
        World.Make<GUIManager>("GUI");
        var c = World.Character(true);
        var grabbing = c.GetComponent<CharacterGrabbing>();
        grabbing.grabTarget = World.Character(false);
        Character.localCharacter = c;
        // Number 10 is the gimmick titled Ascent 12.
        Ascents.currentAscent = 10;
        float Drowsy() => c.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Drowsy);

        // The first 60 frames let the once-a-second limit pass; a second reach right away adds
        // nothing, and after 60 more frames another 0.05 brings drowsiness to 0.1.
        World.Frames(60);
        grabbing.Reach();
        Assert.Equal(0.05f, Drowsy(), 4);
        grabbing.Reach();
        Assert.Equal(0.05f, Drowsy(), 4);
        World.Frames(60);
        grabbing.Reach();
        Assert.Equal(0.1f, Drowsy(), 4);
        World.Reset();
    }

    [Fact]
    public void Ascent13HidesRespawnChestsOfABatchAfter45Seconds()
    {
        World.Reset();
        Ascents.currentAscent = 11;
        var first = World.Make<RespawnChest>("Statue");
        var luggage = World.Make<Luggage>("Luggage");
        // Taking each frame as one second, the first chest is 44 seconds old at the next assert
        // and 46 at the one after; the second, made at 20 seconds, hides at 46 too, so the delay
        // counts from the batch's first chest.
        World.Frames(20, 1f);
        var second = World.Make<RespawnChest>("Statue");
        World.Frames(24, 1f);
        Assert.True(first.gameObject.activeSelf && second.gameObject.activeSelf);
        World.Frames(2, 1f);
        Assert.False(first.gameObject.activeSelf);
        Assert.False(second.gameObject.activeSelf);
        Assert.True(luggage.gameObject.activeSelf);

        // With the disabler on, a new chest outlives 50 seconds and the dead can still be revived.
        Plugin.ascent13Disabler.Value = true;
        var kept = World.Make<RespawnChest>("Statue");
        World.Frames(50, 1f);
        Assert.True(kept.gameObject.activeSelf);
        Assert.True(Ascents.canReviveDead);
        Plugin.ascent13Disabler.Value = false;
        World.Reset();
    }

    [Fact]
    public void AddStatusMultipliersOfActiveGimmicksAddUpFromOne()
    {
        World.Reset();
        var c = World.Character(true);
        var half = new Multiplier(0.5f);
        var quarter = new Multiplier(0.25f);
        var inactive = new Multiplier(3f) { active = false };
        AscentGimmickHandler.gimmicks.AddRange(new AscentGimmick[] { half, quarter, inactive });
        // Active multipliers add to a base of one: 10 × (1 + 0.5 + 0.25) = 17.5; counting the
        // inactive 3 would have given 47.5.
        c.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Hunger, 10f);
        AscentGimmickHandler.gimmicks.RemoveAll(g => g is Multiplier);
        Assert.Equal(17.5f, c.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Hunger), 3);
        World.Reset();
    }

    [Fact]
    public void HeldBingBongIsTracked()
    {
        World.Reset();
        var data = World.Make<CharacterData>("Character");
        var bingBong = NewItem("BING bong");
        // Setting currentItem is all it takes to update the tracked item; another item or null
        // clears it.
        data.currentItem = bingBong;
        Assert.Same(bingBong, BingBongPatches.heldBingBongItem);
        data.currentItem = NewItem("Rope");
        Assert.Null(BingBongPatches.heldBingBongItem);
        data.currentItem = bingBong;
        data.currentItem = null;
        Assert.Null(BingBongPatches.heldBingBongItem);
        World.Reset();
    }
}
