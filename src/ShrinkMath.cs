/*
 * Pure numeric helpers for size factors: clamping and stepping a factor on a grid, easing a shown
 * factor toward a target at a constant rate in log space, choosing a walking agent type that fits
 * a scaled body, sorting rows and grouping them into factor ranges, building circle and rectangle
 * zones and their outlines, and paging. ScaleState ties Approach and Compose together. Each Step
 * call takes the current scale and adopts it as the base if it differs from what the state last
 * wrote. It then moves Shown one frame toward the target and returns base times Shown to write.
 * Groups runs Ordered first, so groups and their rows come out in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ShrinkTotem
{
    internal static class ShrinkMath
    {
        internal static double Clamp(double value, double min, double max)
        {
            // NaN or infinite input returns 1.0 whatever the bounds, even when 1.0 lies outside
            // them.
            if (double.IsNaN(value) || double.IsInfinity(value)) { return 1.0; }
            // Reversed bounds are swapped, so Clamp(5, 3, 1) returns 3.
            if (min > max)
            {
                double swap = min;
                min = max;
                max = swap;
            }
            return Math.Max(min, Math.Min(max, value));
        }

        internal static double Round(double value, double step)
        {
            // A zero or negative step leaves the value unrounded.
            if (step <= 0.0) { return value; }
            return Math.Round(value / step) * step;
        }

        /// <summary>One step up or down; an off-grid value snaps to the grid first when that lies in the step's direction.</summary>
        internal static double Step(double value, int dir, double step, double min, double max)
        {
            // A zero or negative step falls back to 0.1 instead of being passed through.
            if (step <= 0.0) { step = 0.1; }
            double clamped = Clamp(value, min, max);
            double snapped = Round(clamped, step);
            // With step 0.1, value 1.23 and dir -1 snaps down to 1.2, because the grid lies in the
            // step's direction. With dir +1 the signs differ, so it goes to 1.2 + 0.1 = 1.3. An
            // on-grid value always moves a full step, and dir 0 only snaps.
            double next = Math.Abs(snapped - clamped) > 1e-6 && Math.Sign(snapped - clamped) == Math.Sign(dir)
                ? snapped
                : snapped + dir * step;
            // Rounding to four places strips floating noise such as 1.3000000000000003.
            return Math.Round(Clamp(next, min, max), 4);
        }

        internal static double Effective(double stored, bool inside, double min, double max)
        {
            // Outside, the stored factor is ignored and the neutral 1.0 is used.
            if (!inside) { return 1.0; }
            return Math.Round(Clamp(stored, min, max), 4);
        }

        /// <summary>Moves the shown factor toward the target at a constant rate in log space.</summary>
        internal static double Approach(double shown, double target, double dt, double rate = 1.5)
        {
            // Logarithms need positive inputs, so a non-positive shown or target jumps straight to
            // the target.
            if (shown <= 0.0 || target <= 0.0) { return target; }
            double from = Math.Log(shown);
            double to = Math.Log(target);
            // A negative dt counts as zero, so the factor never moves backwards.
            double reach = rate * Math.Max(0.0, dt);
            // Example: shown 1, target 0.5, dt 0.1: from 0, to about -0.693, reach 0.15, so the
            // result is exp(-0.15), about 0.861. Halving and doubling take the same time, about
            // 0.46 units of dt at rate 1.5.
            if (Math.Abs(to - from) <= reach) { return target; }
            return Math.Exp(from + Math.Sign(to - from) * reach);
        }

        internal static double Compose(double otherBase, double factor)
        {
            return otherBase * factor;
        }

        internal static bool MayChange(bool creator, bool underWard, bool wardPermits, bool anyone)
        {
            // anyone or creator grants alone; otherwise both underWard and wardPermits must hold.
            return anyone || creator || (underWard && wardPermits);
        }

        internal static bool Inside(double distance, double radius)
        {
            // A distance exactly equal to the radius counts as inside.
            return distance <= radius;
        }

        internal static string Format(double factor)
        {
            // Rounds to two places and keeps at least one decimal: 2 gives "×2.0", 1.256 gives
            // "×1.26".
            return "×" + Math.Round(factor, 2).ToString("0.0#", CultureInfo.InvariantCulture);
        }

        /// <summary>Parses "name:count, name, ..."; entries that cannot be read go to errors.</summary>
        internal static List<KeyValuePair<string, int>> ParseRecipe(string text, List<string> errors)
        {
            var result = new List<KeyValuePair<string, int>>();
            // Null text acts as empty and yields an empty list. Duplicates are not merged, so
            // "wood, wood:2" gives two entries.
            foreach (string part in (text ?? "").Split(','))
            {
                string entry = part.Trim();
                if (entry.Length == 0) { continue; }
                string[] pieces = entry.Split(':');
                string item = pieces[0].Trim();
                int count = 1;
                // "wood:3" gives (wood, 3) and "stone" gives (stone, 1). ":2", "a:0", "a:x" and
                // "a:1:2" are rejected.
                if (item.Length == 0
                    || (pieces.Length > 1 && (!int.TryParse(pieces[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out count) || count <= 0))
                    || pieces.Length > 2)
                {
                    // With a null errors list, rejected entries are dropped silently.
                    errors?.Add(entry);
                }
                else
                {
                    result.Add(new KeyValuePair<string, int>(item, count));
                }
            }
            return result;
        }

        /// <summary>
        /// The smallest walking agent of the same water kind that still holds the scaled body, never
        /// larger than the own one when shrinking and never smaller when growing.
        /// </summary>
        internal static int PickAgent(Agent own, double factor, IEnumerable<Agent> agents)
        {
            // A non-positive factor, a factor within 1e-6 of 1, a non-walking own agent or a null
            // list all keep the own type.
            if (factor <= 0.0 || Math.Abs(factor - 1.0) < 1e-6 || !own.Walk || agents == null) { return own.Type; }
            // The small margin lets an agent exactly the scaled size pass despite floating error.
            double needRadius = own.Radius * factor - 0.0001;
            double needHeight = own.Height * factor - 0.0001;
            Agent best = own;
            bool found = false;
            foreach (Agent agent in agents)
            {
                // Candidates must walk and match the own agent's Swim and AvoidWater flags.
                if (!agent.Walk || agent.Swim != own.Swim || agent.AvoidWater != own.AvoidWater) { continue; }
                if (agent.Radius < needRadius || agent.Height < needHeight) { continue; }
                // Shrinking never picks a larger agent, and growing never a smaller one.
                if (factor < 1.0 && (agent.Radius > own.Radius + 1e-6 || agent.Height > own.Height + 1e-6)) { continue; }
                if (factor > 1.0 && (agent.Radius < own.Radius - 1e-6 || agent.Height < own.Height - 1e-6)) { continue; }
                // Smaller radius wins, then smaller height; on a full tie the own type wins. The
                // first candidate that passes is always taken, even if larger than own, because
                // found is still false. Example: own (1, 2), factor 0.5 needs (0.5, 1); (0.4, 1)
                // fails, (0.6, 1.2) passes, and (0.5, 1.0) then replaces it.
                bool better = agent.Radius < best.Radius - 1e-6
                    || (Math.Abs(agent.Radius - best.Radius) < 1e-6
                        && (agent.Height < best.Height - 1e-6
                            || (Math.Abs(agent.Height - best.Height) < 1e-6 && agent.Type == own.Type)));
                if (!found || better)
                {
                    best = agent;
                    found = true;
                }
            }
            // When no candidate passes, the own type is returned.
            return found ? best.Type : own.Type;
        }

        internal static List<Row> Ordered(IEnumerable<Row> rows)
        {
            // Null strings sort as empty. Kind and Name ignore case, KindKey is ordinal, then User
            // and Id break ties.
            return rows
                .OrderBy(r => r.Kind ?? "", StringComparer.OrdinalIgnoreCase)
                .ThenBy(r => r.KindKey ?? "", StringComparer.Ordinal)
                .ThenBy(r => r.Name ?? "", StringComparer.OrdinalIgnoreCase)
                .ThenBy(r => r.User)
                .ThenBy(r => r.Id)
                .ToList();
        }

        internal static List<Group> Groups(IEnumerable<Row> rows)
        {
            var groups = new List<Group>();
            var byKey = new Dictionary<string, Group>();
            foreach (Row row in Ordered(rows))
            {
                // The newline separator keeps ("a", "bc") and ("ab", "c") apart. Kind is matched
                // exactly here although it sorts case-insensitively, so "Wolf" and "wolf" form
                // separate groups.
                string key = row.KindKey + "\n" + row.Kind;
                Group group;
                if (!byKey.TryGetValue(key, out group))
                {
                    group = new Group { Kind = row.Kind, KindKey = row.KindKey };
                    byKey[key] = group;
                    groups.Add(group);
                }
                group.Rows.Add(row);
                // Lo and Hi start at the extreme doubles, so the first row sets both.
                group.Lo = Math.Min(group.Lo, row.Factor);
                group.Hi = Math.Max(group.Hi, row.Factor);
            }
            return groups;
        }

        internal static string FormatRange(double lo, double hi)
        {
            // lo > hi is the untouched state of an empty Group, shown as ×1.0.
            if (lo > hi) { return Format(1.0); }
            // Bounds equal at two decimals show once: 0.5 and 0.504 give "×0.5", while 0.5 and
            // 0.75 give "×0.5–0.75".
            if (Math.Abs(Math.Round(lo, 2) - Math.Round(hi, 2)) < 1e-9) { return Format(lo); }
            return Format(lo) + "–" + Math.Round(hi, 2).ToString("0.0#", CultureInfo.InvariantCulture);
        }

        internal static Zone CircleTo(double x, double z, double max)
        {
            // Radius is the horizontal distance to (x, z), clamped to [1, max] and rounded to 0.1:
            // (3, 4) gives 5.0, and (0.2, 0.1) gives 1.0.
            return new Zone
            {
                Shape = Shape.Circle,
                Radius = Math.Round(Clamp(Math.Sqrt(x * x + z * z), 1.0, max), 1)
            };
        }

        /// <summary>A rectangle between two corners, at least one unit on each side.</summary>
        internal static Zone RectBetween(double ax, double az, double bx, double bz, double max)
        {
            // Corners are ordered per axis before clamping, so either corner may be given first.
            double minX = Clamp(Math.Min(ax, bx), -max, max);
            double maxX = Clamp(Math.Max(ax, bx), -max, max);
            double minZ = Clamp(Math.Min(az, bz), -max, max);
            double maxZ = Clamp(Math.Max(az, bz), -max, max);
            // A side under one unit is widened around its midpoint: x 2 and 2.4 become 1.7 to 2.7.
            if (maxX - minX < 1.0)
            {
                double mid = (maxX + minX) / 2.0;
                minX = mid - 0.5;
                maxX = mid + 0.5;
            }
            if (maxZ - minZ < 1.0)
            {
                double mid = (maxZ + minZ) / 2.0;
                minZ = mid - 0.5;
                maxZ = mid + 0.5;
            }
            return new Zone
            {
                Shape = Shape.Rect,
                MinX = Math.Round(minX, 2),
                MaxX = Math.Round(maxX, 2),
                MinZ = Math.Round(minZ, 2),
                MaxZ = Math.Round(maxZ, 2)
            };
        }

        /// <summary>Points along a rectangle's edges, about spacing apart.</summary>
        internal static List<(double, double)> Outline(Zone zone, double spacing)
        {
            var points = new List<(double, double)>();
            (double, double)[] corners =
            {
                (zone.MinX, zone.MinZ),
                (zone.MaxX, zone.MinZ),
                (zone.MaxX, zone.MaxZ),
                (zone.MinX, zone.MaxZ)
            };
            // Corners are walked in order and each edge is split into equal segments, adding only
            // each segment's start point so every corner appears once. A 4 by 2 rectangle with
            // spacing 1 gives 4 + 2 + 4 + 2 = 12 points. Spacing below 0.1 is treated as 0.1.
            for (int i = 0; i < 4; i++)
            {
                (double fromX, double fromZ) = corners[i];
                (double toX, double toZ) = corners[(i + 1) % 4];
                double length = Math.Sqrt((toX - fromX) * (toX - fromX) + (toZ - fromZ) * (toZ - fromZ));
                int segments = Math.Max(1, (int)Math.Ceiling(length / Math.Max(0.1, spacing)));
                for (int n = 0; n < segments; n++)
                {
                    points.Add((fromX + (toX - fromX) * n / segments, fromZ + (toZ - fromZ) * n / segments));
                }
            }
            return points;
        }

        internal static int Pages(int count, int perPage)
        {
            // A non-positive page size means a single page.
            if (perPage <= 0) { return 1; }
            // Ceiling division with a floor of one page: 25 items at 10 gives 3, and 0 items gives
            // 1.
            return Math.Max(1, (count + perPage - 1) / perPage);
        }

        internal static int Page(int page, int count, int perPage)
        {
            // Clamps into [0, pages - 1]: page 5 of 25 items at 10 gives 2, and a negative page
            // gives 0.
            return Math.Max(0, Math.Min(Pages(count, perPage) - 1, page));
        }

        /// <summary>
        /// The drift of one transform's scale: remembers the base scale it multiplies and what it last
        /// wrote, so a scale changed from elsewhere becomes the new base.
        /// </summary>
        internal sealed class ScaleState
        {
            /// <summary>
            /// Wx, Wy, Wz hold the scale last returned for writing; they are compared only while
            /// Written is true.
            /// </summary>
            public double Wx;
            public double Wy;
            public double Wz;
            public bool Written;
            public bool Settled;
            /// <summary>
            /// Bx, By, Bz are the base scale that Shown multiplies.
            /// </summary>
            public double Bx = 1.0;
            public double By = 1.0;
            public double Bz = 1.0;
            public double Shown = 1.0;

            private const double Tolerance = 1e-05;

            private static bool Same(double ax, double ay, double az, double bx, double by, double bz)
            {
                // Compares squared distance with squared tolerance, avoiding a square root.
                return (ax - bx) * (ax - bx) + (ay - by) * (ay - by) + (az - bz) * (az - bz) < Tolerance * Tolerance;
            }

            /// <summary>Returns true when the scale in x, y, z has to be written.</summary>
            public bool Step(double ox, double oy, double oz, double target, double dt, out double x, out double y, out double z)
            {
                x = ox;
                y = oy;
                z = oz;
                // Settled is cleared on every call, so it is true only on the one call that
                // reaches the target.
                Settled = false;
                // Idle: nothing written and both factors neutral, so the outputs echo the input
                // and nothing is written.
                if (!Written && target == 1.0 && Shown == 1.0) { return false; }

                // On the first write, or when the scale no longer matches the last write, the
                // current scale becomes the new base.
                if (!Written || !Same(ox, oy, oz, Wx, Wy, Wz))
                {
                    Bx = ox;
                    By = oy;
                    Bz = oz;
                }

                double next = Approach(Shown, target, dt, 1.5);
                Settled = next == target && Shown != target;
                Shown = next;

                // Back at neutral, the state stops writing and outputs the base. It returns true
                // only if it had written and the current scale differs from that base.
                if (Shown == 1.0 && target == 1.0)
                {
                    bool wasWritten = Written;
                    Written = false;
                    x = Bx;
                    y = By;
                    z = Bz;
                    return wasWritten && !Same(ox, oy, oz, Bx, By, Bz);
                }

                // The float cast gives single-precision values, so the next call's Same check
                // compares numbers of the precision a float store reads back.
                x = (float)Compose(Bx, Shown);
                y = (float)Compose(By, Shown);
                z = (float)Compose(Bz, Shown);
                bool changed = !Written || !Same(ox, oy, oz, x, y, z);
                Wx = x;
                Wy = y;
                Wz = z;
                Written = true;
                return changed;
            }
        }

        /// <summary>
        /// Plain data for PickAgent; the constructor defaults to walking and swimming.
        /// </summary>
        internal struct Agent
        {
            public int Type;
            public double Radius;
            public double Height;
            public bool Walk;
            public bool Swim;
            public bool AvoidWater;

            public Agent(int type, double radius, double height, bool walk = true, bool swim = true, bool avoidWater = false)
            {
                Type = type;
                Radius = radius;
                Height = height;
                Walk = walk;
                Swim = swim;
                AvoidWater = avoidWater;
            }
        }

        /// <summary>
        /// Groups keys on Kind and KindKey and takes ranges from Factor.
        /// </summary>
        internal sealed class Row
        {
            public long User;
            public uint Id;
            public object Tag;
            public string Kind = "";
            public string KindKey = "";
            public string Name = "";
            public double Factor = 1.0;
        }

        /// <summary>
        /// Lo and Hi keep their initial extremes until a row is added; FormatRange treats that
        /// state as ×1.0.
        /// </summary>
        internal sealed class Group
        {
            public string Kind;
            public string KindKey;
            public readonly List<Row> Rows = new List<Row>();
            public double Lo = double.MaxValue;
            public double Hi = double.MinValue;
        }

        internal struct Zone
        {
            public Shape Shape;
            public double Radius;
            public double MinX;
            public double MaxX;
            public double MinZ;
            public double MaxZ;

            /// <summary>
            /// Vertical half-extent for rectangles, and the minimum vertical half-extent for round
            /// zones.
            /// </summary>
            public const double Height = 30.0;

            /// <summary>Whether a point relative to the zone's centre lies inside it.</summary>
            public bool Contains(double x, double y, double z, double defaultRadius)
            {
                // Rectangles test their bounds plus |y| up to Height. Round zones allow |y| up to
                // the larger of the radius and Height.
                if (Shape == Shape.Rect)
                {
                    return x >= MinX && x <= MaxX && z >= MinZ && z <= MaxZ && Math.Abs(y) <= Height;
                }
                // The Default shape uses the caller's radius, so a new Zone() takes the caller's
                // default.
                double radius = Shape == Shape.Circle ? Radius : defaultRadius;
                return x * x + z * z <= radius * radius && Math.Abs(y) <= Math.Max(radius, Height);
            }

            /// <summary>The farthest horizontal distance from the centre the zone reaches.</summary>
            public double Reach(double defaultRadius)
            {
                if (Shape == Shape.Rect)
                {
                    // Distance to the farthest corner: MinX -3, MaxX 1, MinZ -1, MaxZ 4 gives
                    // sqrt(9 + 16) = 5.
                    return Math.Sqrt(Math.Max(MinX * MinX, MaxX * MaxX) + Math.Max(MinZ * MinZ, MaxZ * MaxZ));
                }
                if (Shape != Shape.Circle) { return defaultRadius; }
                return Radius;
            }

            /// <summary>
            /// Width and Length read only the rectangle fields, so they are 0 for a round zone
            /// unless those fields were set.
            /// </summary>
            public double Width => MaxX - MinX;

            public double Length => MaxZ - MinZ;
        }

        internal enum Shape
        {
            Default = 0,
            Circle = 1,
            Rect = 2
        }
    }
}
