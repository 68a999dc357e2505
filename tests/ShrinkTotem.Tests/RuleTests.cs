/*
 * Checks, in the test world that InWorld sets up, the rules the totem relies on. A recipe string
 * with no usable entry makes the piece cost ten stone. Changing sizes is allowed for the builder,
 * for anyone when the switch is on, and under an enabled ward. Marks are refused by distance and
 * by permission. Stored or requested sizes are held to Min..Max.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ShrinkTotem.Tests
{
    // The rules the jobs rest on: the recipe's fallback, who may change sizes and zones, and sizes
    // stored outside Min..Max.
    public sealed class RuleTests : InWorld
    {
        [Fact]
        public void NothingUsableInTheRecipeCostsTenStone()
        {
            // Each entry here is unusable, so the piece cost falls back to Stone:10 and the log
            // names every skipped entry.
            Module.Ingredients.Value = "Mystery:1, :3, Wood:0";
            Piece piece = ZNetScene.instance.GetPrefab(Totem.PrefabName).GetComponent<Piece>();
            Assert.Equal("Stone:10", string.Join(",", piece.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount)));
            Assert.Contains("totem recipe: skipped :3, Wood:0, Mystery", Log);
        }

        [Fact]
        public void WhoMayChangeSizes()
        {
            Assert.True(Build(Vector3.zero).MayChange());
            // A totem built by another id is refused until AnyoneCanChange is set; the switch is
            // reset so the ward steps test the ward alone.
            Totem theirs = Build(new Vector3(100f, 0f, 0f), builder: 2002L);
            Assert.False(theirs.MayChange());
            Module.AnyoneCanChange.Value = true;
            Assert.True(theirs.MayChange());
            Module.AnyoneCanChange.Value = false;

            // Under a ward: its owner may, others not; a ward that is off counts for nothing.
            var ward = Place("guard_stone", new Vector3(104f, 0f, 0f)).GetComponent<PrivateArea>();
            // The ward placed 4 m away is not yet enabled, so it grants nothing.
            Assert.False(theirs.MayChange());
            ward.SetEnabled(true);
            Assert.True(theirs.MayChange());
            // Giving the ward another creator takes the permission away again.
            ward.GetComponent<Piece>().SetCreator(3003L);
            Assert.False(theirs.MayChange());
        }

        [Fact]
        public void AMarkIsRefusedWhenTooFarOrNotPermitted()
        {
            Totem totem = Build(Vector3.zero);
            // The mark is 97 m from the totem, past the 64 m limit, so pressing leaves the zone
            // shape at Default.
            Press(Place("welvotra_shrink_mark_radius", new Vector3(97f, 0f, 0f)).transform);
            Press(totem);
            Assert.Equal("The mark is too far from the totem (over 64 m)", Message);
            Assert.Equal(ShrinkMath.Shape.Default, totem.Zone.Shape);

            // This mark is only 10 m from its totem, so only the missing permission refuses it.
            Totem theirs = Build(new Vector3(0f, 0f, 20f), builder: 2002L);
            Press(Place("welvotra_shrink_mark_radius", new Vector3(0f, 0f, 30f)).transform);
            Press(theirs);
            Assert.Equal("You may not change this totem's zone: only who built it or the ward's permitted", Message);
            Assert.Equal(ShrinkMath.Shape.Default, theirs.Zone.Shape);
        }

        [Fact]
        public void AStoredSizeOutsideMinAndMaxIsHeldToThem()
        {
            Build(Vector3.zero);
            Character boar = Spawn("Boar", new Vector3(4f, 0f, 0f), size: 3f);
            // The boar was spawned at size 3, so its stored size reads back as Max, and after two
            // seconds of frames its scale has reached Max.
            Assert.Equal(Module.Max.Value, TotemWindow.Stored(boar));
            Frames.Run(2f);
            Assert.Equal(Module.Max.Value, boar.transform.localScale.x, 4);

            // A request is bounded too, and one that is not a number becomes ×1.
            Shrunk shrunk = boar.GetComponent<Shrunk>();
            // A request of 0.01 is stored as Min, while NaN leaves no scale key, so the -1 default
            // is read back.
            shrunk.Set(0.01f);
            Assert.Equal(Module.Min.Value, Stored(boar));
            shrunk.Set(float.NaN);
            Assert.Equal(-1f, boar.GetComponent<ZNetView>().GetZDO().GetFloat(Shrunk.KScale, -1f));
        }
    }
}
