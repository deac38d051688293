/*
 * Tests for the low-arc mortar verb, each aiming it through Aim, which sets speed, shot height and
 * gravity before calling ShiftTarget. A real shot must land within 6 cells of the target, keep
 * both distance fields equal to the shooter-to-aim distance, and follow a trajectory that reaches
 * height 0 there. A mechanical-only shot keeps the exact target and gives the low root. A leaning
 * pawn moves the centre of the scatter, checked by averaging many shots. Cases with no valid arc
 * must match the plain mortar's angle.
 */
using System;
using System.Reflection;
using CombatExtended;
using IxviRix;
using UnityEngine;
using Verse;
using Xunit;

public class LowArcTests
{
    /// <summary>
    /// A null gravity leaves projectilePropsCE null, which the base angle treats as zero gravity. A
    /// missing report becomes an empty one, so there is no target pawn. The verb passed in is
    /// returned for chaining.
    /// </summary>
    private static T Aim<T>(T verb, Vector3 target, bool mechanicalOnly, ShiftVecReport report = null, float speed = 10f, float? gravity = 1f, float height = 0f)
        where T : Verb_LaunchProjectileCE
    {
        verb.ShotSpeed = speed;
        verb.ShotHeight = height;
        verb.projectilePropsCE = gravity == null ? null : new ProjectilePropertiesCE { GravityPerWidth = gravity.Value };
        verb.ShiftTarget(report ?? new ShiftVecReport(), target, out _, mechanicalOnly);
        return verb;
    }

    private static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;

    [Fact]
    public void RealShotFliesTheLowArcToAScatteredPoint()
    {
        var verb = Aim(new Verb_ShootMortarCE_LowArc(), new Vector3(50f, 0f, 0f), false, height: 2f);

        Assert.True(Distance(verb.newTargetLoc, new Vector2(50f, 0f)) <= 6f);
        float d = Distance(verb.newTargetLoc, verb.sourceLoc);
        Assert.Equal(d, verb.distance, 4);
        // estimatedTargDist is private to the base class, so it is read by reflection.
        var estimated = typeof(Verb_LaunchProjectileCE).GetField("estimatedTargDist", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal(d, (float)estimated.GetValue(verb), 4);
        // Fired from height 2 at this angle, the shell comes down to height 0 at the aim point, below 45 degrees.
        double t = Math.Tan(verb.shotAngle);
        // Height at range d is h + d·tanθ − g·d²(1+tan²θ)/(2v²). With h = 2, g = 1 and v = 10, 2v²
        // is 200.
        Assert.Equal(0.0, 2.0 + d * t - d * d * (1 + t * t) / 200.0, 2);
        Assert.True(verb.shotAngle < Math.PI / 4);
    }

    [Fact]
    public void MechanicalOnlyKeepsTheBaseResultsWithTheLowArc()
    {
        var verb = Aim(new Verb_ShootMortarCE_LowArc(), new Vector3(50f, 0f, 0f), true);

        Assert.Equal(50f, verb.newTargetLoc.x);
        Assert.Equal(0f, verb.newTargetLoc.y);
        Assert.Equal(50f, verb.distance);
        // At d = 50, v = 10, g = 1 and h = 0, the root term is 10000 − 2500 = 7500, about 86.6².
        // The low root (100 − 86.6)/50 ≈ 0.268 gives atan ≈ 0.262. The base's plus root would give
        // about 1.309.
        Assert.Equal(0.262, verb.shotAngle, 3);
    }

    [Fact]
    public void LeanMovesTheScatterCentreByHalfAndAPawnWithNoDrawerKeepsIt()
    {
        var leaning = new Pawn { Drawer = new Pawn_DrawTracker() };
        leaning.Drawer.leaner.LeanOffset = new Vector3(20f, 0f, 0f);
        // A lean of 20 along x should move the centre from 50 to 60, which is half the offset. A
        // pawn with no Drawer keeps the centre at 50.
        var cases = new[] { (leaning, new Vector2(60f, 0f)), (new Pawn(), new Vector2(50f, 0f)) };
        foreach (var (pawn, centre) in cases)
        {
            var sum = new Vector2(0f, 0f);
            for (int i = 0; i < 400; i++)
            {
                var verb = Aim(new Verb_ShootMortarCE_LowArc(), new Vector3(50f, 0f, 0f), false, new ShiftVecReport { targetPawn = pawn });
                Assert.True(Distance(verb.newTargetLoc, centre) <= 6f);
                sum += verb.newTargetLoc;
            }
            // The mean of 400 shots must come within one cell of the expected centre.
            Assert.True(Distance(sum * (1f / 400f), centre) < 1f);
        }
    }

    [Theory]
    [InlineData(10f, null, 50f)] // no projectile props
    [InlineData(10f, 0f, 50f)]   // gravity not positive
    [InlineData(0f, 1f, 50f)]    // speed not positive
    [InlineData(10f, 1f, 0f)]    // target on the shooter's cell
    [InlineData(10f, 1f, 150f)]  // target out of reach
    public void FallsBackToTheBaseAngle(float speed, float? gravity, float x)
    {
        var target = new Vector3(x, 0f, 0f);
        var lowArc = Aim(new Verb_ShootMortarCE_LowArc(), target, true, speed: speed, gravity: gravity);
        var plain = Aim(new Verb_ShootMortarCE(), target, true, speed: speed, gravity: gravity);

        // The angles are compared for exact equality, with no tolerance.
        Assert.Equal(plain.shotAngle, lowArc.shotAngle);
    }
}
