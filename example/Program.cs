// Does the game's part: creates the verb, aims it at each target given and prints what it set.
using System;
using System.Globalization;
using System.Linq;
using CombatExtended;
using IxviRix;
using UnityEngine;
using Verse;

public static class Program
{
    public static int Main(string[] args)
    {
        // Each argument is split on commas and each part parsed with the invariant culture, so
        // "50,0" gives [50, 0] and "50,x" gives [50, null].
        var targets = args.Select(arg => arg.Split(',').Select(part => float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : (float?)null).ToArray()).ToArray();
        // Input is rejected unless there is at least one target, each has two or four numbers, and
        // none of its parts failed to parse.
        if (targets.Length == 0 || targets.Any(t => (t.Length != 2 && t.Length != 4) || t.Contains(null)))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- x,z[,leanX,leanZ] ...");
            return 1;
        }

        // One verb serves every target, and each ShiftTarget call overwrites the fields printed
        // below.
        var verb = new Verb_ShootMortarCE_LowArc
        {
            sourceLoc = new Vector2(0f, 0f),
            ShotSpeed = 10f,
            ShotHeight = 2f,
            projectilePropsCE = new ProjectilePropertiesCE { GravityPerWidth = 1f },
        };
        Console.WriteLine(FormattableString.Invariant($"shooter (0, 0), speed 10, gravity 1, shot height {verb.ShotHeight}"));
        foreach (var t in targets)
        {
            var report = new ShiftVecReport();
            // Four numbers add a target pawn leaning by (t[2], 0, t[3]). Two numbers leave
            // targetPawn null.
            if (t.Length == 4)
            {
                report.targetPawn = new Pawn { Drawer = new Pawn_DrawTracker() };
                report.targetPawn.Drawer.leaner.LeanOffset = new Vector3(t[2].Value, 0f, t[3].Value);
            }
            // The same report and target are aimed twice, first mechanically and then as a real
            // shot, so the output comes in pairs.
            foreach (bool mechanicalOnly in new[] { true, false })
            {
                // The target sits at height 0, and the height handed back is discarded.
                verb.ShiftTarget(report, new Vector3(t[0].Value, 0f, t[1].Value), out _, mechanicalOnly);
                // newTargetLoc holds (x, z) of the map, so its y is the z coordinate. shotAngle is
                // in radians and is turned into degrees here.
                Console.WriteLine(FormattableString.Invariant(
                    $"{(mechanicalOnly ? "mechanical" : "real shot ")}: aim ({verb.newTargetLoc.x:F2}, {verb.newTargetLoc.y:F2}), angle {verb.shotAngle * 180f / Math.PI:F2} deg, rotation {verb.shotRotation:F2}, distance {verb.distance:F2}"));
            }
        }
        return 0;
    }
}
