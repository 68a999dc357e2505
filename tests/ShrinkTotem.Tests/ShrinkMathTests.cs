using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static ShrinkTotem.ShrinkMath;

namespace ShrinkTotem.Tests
{
    public class ShrinkMathTests
    {
        [Fact]
        public void Step_SnapsInItsDirectionAndClamps()
        {
            double St(double v, int dir) => Step(v, dir, 0.1, 0.1, 2.0);
            // Off grid, snap only toward the step; within noise of the grid, a full step.
            Assert.Equal(new[] { 0.7, 0.8, 0.7, 0.6 }, new[] { St(0.73, -1), St(0.73, 1), St(0.77, -1), St(0.7000001, -1) });
            // 0.2 up is exactly 0.3; clamped at Max, Min and from outside; step <= 0 means 0.1.
            Assert.Equal(new[] { 0.3, 2.0, 0.1, 1.9, 1.1 },
                new[] { St(0.2, 1), St(2.0, 1), St(0.1, -1), St(5.0, -1), Step(1.0, 1, 0.0, 0.1, 2.0) });
        }

        [Fact]
        public void Approach_MovesAtConstantLogRate()
        {
            // Within reach: exactly the target.
            Assert.Equal(1.0, Approach(0.9, 1.0, 0.1));
            // Rate 1.5 in log space, the same both ways.
            double down = Approach(1.0, 0.5, 0.1);
            Assert.Equal(Math.Exp(-0.15), down, 12);
            Assert.Equal(1.0, down * Approach(1.0, 2.0, 0.1), 12);
            // Zero or less jumps to the target.
            Assert.Equal(2.0, Approach(0.0, 2.0, 0.01));
            Assert.Equal(0.0, Approach(1.0, 0.0, 0.01));
        }

        [Fact]
        public void ParseRecipe_ReportsBadEntries()
        {
            var errors = new List<string>();
            var result = ParseRecipe(" wood : 3, stone,, ,:2, iron:0, gold:-1, tin:x, clay:, a:1:2", errors);
            Assert.Equal(new[] { "wood=3", "stone=1" }, result.Select(p => p.Key + "=" + p.Value));
            Assert.Equal(new[] { ":2", "iron:0", "gold:-1", "tin:x", "clay:", "a:1:2" }, errors);
            // Null text gives nothing; null errors is allowed.
            Assert.Empty(ParseRecipe(null, errors));
            Assert.Single(ParseRecipe("x:2, :1", null));
        }

        [Fact]
        public void PickAgent_SmallestFitOfSameWaterKind()
        {
            Agent A(int t, double r, double h) => new Agent(t, r, h);
            var own = A(0, 1.0, 2.0);
            // Skips other water kinds, non-walkers, too small ones.
            var list = new[]
            {
                new Agent(1, 0.5, 1.0, swim: false),
                new Agent(2, 0.5, 1.0, avoidWater: true),
                new Agent(3, 0.5, 1.0, walk: false),
                A(4, 0.4, 2.0),
                A(5, 0.5, 0.9),
                A(6, 0.6, 1.2),
                A(7, 0.5, 1.0),
                own
            };
            Assert.Equal(7, PickAgent(own, 0.5, list));
            Assert.Equal(0, PickAgent(own, 0.5, new[] { A(4, 0.4, 2.0) }));
            // Never larger when shrinking, never smaller when growing.
            Assert.Equal(0, PickAgent(own, 0.5, new[] { A(8, 0.8, 3.0), own }));
            Assert.Equal(0, PickAgent(own, 1.00001, new[] { A(9, 0.99995, 2.0), own }));
            Assert.Equal(11, PickAgent(own, 2.0, new[] { A(10, 3.0, 5.0), A(11, 2.0, 4.0), own }));
            // Ties go to the own type.
            Assert.Equal(0, PickAgent(own, 0.9, new[] { A(12, 1.0, 2.0), own }));
            // Factor 1 or a non-walking own keeps the own type.
            Assert.Equal(0, PickAgent(own, 1.0, new[] { A(10, 3.0, 5.0) }));
            Assert.Equal(0, PickAgent(new Agent(0, 1, 2, false), 0.5, list));
        }

        [Fact]
        public void Groups_FollowOrderedAndTrackRange()
        {
            Row R(string kind, string key, string name, double f, long user = 0, uint id = 0)
                => new Row { Kind = kind, KindKey = key, Name = name, Factor = f, User = user, Id = id };
            Row a = R("Wolf", "w", "b", 0.5), c = R("Wolf", "w", "a", 0.8, 2, 1);
            Row g = R("Wolf", "w", "a", 0.75, 1, 9), h = R("Wolf", "w", "a", 0.6, 1, 3);
            var groups = Groups(new[] { a, R("boar", "b", "x", 2), c, R("Wolf", "w2", "a", 1), g, R("bc", "a", "", 1), h, R("c", "ab", "", 1) });
            // Kind (any case), then KindKey; "a"+"bc" and "ab"+"c" differ.
            Assert.Equal(new[] { "a/bc", "b/boar", "ab/c", "w/Wolf", "w2/Wolf" }, groups.Select(x => x.KindKey + "/" + x.Kind));
            // Rows by name, user, id.
            Assert.Equal(new[] { h, g, c, a }, groups[3].Rows);
            Assert.Equal(0.5, groups[3].Lo);
            Assert.Equal(0.8, groups[3].Hi);
        }

        [Fact]
        public void FormatRange_ShowsLoToHi()
        {
            Assert.Equal("×0.5–0.75", FormatRange(0.5, 0.75));
            Assert.Equal("×0.5", FormatRange(0.5, 0.504));
            var empty = new Group();
            Assert.Equal("×1.0", FormatRange(empty.Lo, empty.Hi));
        }

        [Fact]
        public void RectBetween_OrdersClampsAndWidens()
        {
            var r = RectBetween(5, 300, -200, -1, 100);
            Assert.Equal((-100.0, 5.0, -1.0, 100.0), (r.MinX, r.MaxX, r.MinZ, r.MaxZ));
            // Narrow sides become one unit around the middle.
            r = RectBetween(2.4, 7, 2, 7, 100);
            Assert.Equal((1.7, 2.7, 6.5, 7.5), (r.MinX, r.MaxX, r.MinZ, r.MaxZ));
        }

        [Fact]
        public void Outline_CornersOnceAndCountBySpacing()
        {
            var zone = new Zone { Shape = Shape.Rect, MinX = 0, MaxX = 4, MinZ = 0, MaxZ = 2 };
            var pts = Outline(zone, 1.5);
            // Edges 4, 2, 4, 2 at spacing 1.5: 3 + 2 + 3 + 2 points.
            Assert.Equal(10, pts.Count);
            foreach (var corner in new[] { (0.0, 0.0), (4.0, 0.0), (4.0, 2.0), (0.0, 2.0) })
            {
                Assert.Single(pts, p => p == corner);
            }
            // At least one segment per edge; spacing floored at 0.1.
            Assert.Equal(4, Outline(zone, 50).Count);
            Assert.Equal(120, Outline(zone, 0).Count);
        }

        [Fact]
        public void Zone_ContainsAndReachByShape()
        {
            var rect = new Zone { Shape = Shape.Rect, MinX = -2, MaxX = 5, MinZ = -3, MaxZ = 1 };
            var small = new Zone { Shape = Shape.Circle, Radius = 10 };
            var big = new Zone { Shape = Shape.Circle, Radius = 50 };
            var def = new Zone { Radius = 100 };
            // Rect edges count, |y| <= 30; circle |y| <= max(radius, 30); default takes the caller's radius.
            Assert.All(new[] { rect.Contains(5, -30, -3, 0), rect.Contains(-2, 30, 1, 0), small.Contains(6, 30, 8, 0),
                big.Contains(0, -50, 0, 0), def.Contains(0, 40, 39, 40) }, Assert.True);
            Assert.All(new[] { rect.Contains(5.01, 0, 0, 0), rect.Contains(-2.01, 0, 0, 0), rect.Contains(0, 0, -3.01, 0),
                rect.Contains(0, 0, 1.01, 0), rect.Contains(0, -30.1, 0, 0), small.Contains(6, -30.1, 8, 0),
                small.Contains(6.1, 0, 8, 0), big.Contains(0, 50.1, 0, 0), def.Contains(0, 0, 41, 40) }, Assert.False);
            // A rect reaches its far corner.
            Assert.Equal(Math.Sqrt(34), rect.Reach(40));
            Assert.Equal(50, big.Reach(40));
            Assert.Equal(40, def.Reach(40));
        }

        [Fact]
        public void PagesAndPage_RoundUpAndClamp()
        {
            Assert.Equal(new[] { 3, 2, 1, 1 }, new[] { Pages(25, 10), Pages(20, 10), Pages(0, 10), Pages(5, 0) });
            Assert.Equal(new[] { 2, 1, 0, 0 }, new[] { Page(7, 25, 10), Page(1, 25, 10), Page(-1, 25, 10), Page(3, 0, 10) });
        }

        [Fact]
        public void Clamp_NonFiniteGivesOneAndBoundsSwap()
        {
            Assert.Equal(new[] { 1.0, 1.0, 1.0, 0.1, 1.5 }, new[] { Clamp(double.NaN, 0.1, 2), Clamp(double.PositiveInfinity, 0.1, 2),
                Clamp(double.NegativeInfinity, 0.1, 2), Clamp(-1, 2, 0.1), Clamp(1.5, 2, 0.1) });
        }

        [Fact]
        public void ScaleState_TracksAndRestoresBase()
        {
            var s = new ScaleState();
            double x = 0, y = 0, z = 0;
            bool S(double a, double b, double c, double t, double dt) => s.Step(a, b, c, t, dt, out x, out y, out z);
            Assert.False(S(1, 1, 1, 1.0, 0.3));
            // First write takes the base; Settled only in the frame of arrival.
            Assert.True(S(1, 2, 4, 0.5, 0.3));
            Assert.False(s.Settled);
            Assert.True(S(x, y, z, 0.5, 0.3));
            Assert.True(s.Settled);
            Assert.Equal((0.5, 1.0, 2.0), (x, y, z));
            Assert.False(S(x, y, z, 0.5, 0.3));
            Assert.False(s.Settled);
            // A scale changed elsewhere becomes the new base.
            Assert.True(S(0.3, 0.6, 0.9, 0.5, 0.3));
            Assert.Equal((float)0.15, x);
            // Back at 1 the base returns exactly and Written clears.
            Assert.True(S(x, y, z, 1.0, 1.0));
            Assert.True(s.Settled);
            Assert.False(s.Written);
            Assert.Equal((0.3, 0.6, 0.9), (x, y, z));
            Assert.False(S(x, y, z, 1.0, 1.0));
            // Unwritten: base taken even if the scale equals the old write.
            Assert.True(S(s.Wx, s.Wy, s.Wz, 0.5, 1.0));
            Assert.Equal((float)0.075, x);
            // Back at 1 with the scale already at the (new) base: no write.
            Assert.False(S(7, 7, 7, 1.0, 1.0));
        }
    }
}
