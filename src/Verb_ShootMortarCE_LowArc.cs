/*
 * Makes each real mortar shot land on a randomly scattered point and fly along the lower of the
 * two ballistic solutions. ShiftTarget first lets the base class fill in the report. Unless only a
 * mechanical estimate is wanted, it then moves the aim point by half a targeted pawn's lean offset
 * and adds a random offset of up to six cells. It rewrites newTargetLoc, shotAngle, shotRotation,
 * distance and the base's private estimatedTargDist, so later firing code uses the scattered
 * point. ShotAngle falls back to the base angle whenever speed, gravity, distance or the
 * square-root term allow no real solution.
 */
using System;
using System.Reflection;
using CombatExtended;
using Verse;
using UnityEngine;

namespace IxviRix
{
    /// <summary>
    /// Only these two overrides differ from the base mortar verb.
    /// </summary>
    public class Verb_ShootMortarCE_LowArc : Verb_ShootMortarCE
    {
        // Cache reflection info for estimatedTargDist once (for speed).
        private static readonly FieldInfo EstimatedTargDistField =
            typeof(Verb_LaunchProjectileCE).GetField(
                "estimatedTargDist",
                BindingFlags.NonPublic | BindingFlags.Instance
            );

        // This override makes ShiftTarget() correct for mortars, so that ShotAngle()
        // uses the *actual, randomized* target position, not the original position.
        public override void ShiftTarget(ShiftVecReport report, Vector3 v, out float targetHeight, bool calculateMechanicalOnly = false, bool isInstant = false)
        {
            // EXACTLY call the original base method first (don't change any logic there).
            // This will set shiftVecReport with TotalTargetDist, speed, shooter, target, muzzle, angle, etc.
            base.ShiftTarget(report, v, out targetHeight, calculateMechanicalOnly, isInstant);

            // If Combat Extended is doing a "mechanical only" calculation,
            // it is NOT going to fire right now, and we don't want to overwrite
            // any targeting info — just return early and leave base results untouched.
            if (calculateMechanicalOnly)
            {
                return;
            }

            // CE already ran the original ShiftTarget() with the correct report.
            // So,we can now safely modify the final target position here, knowing that
            // shotAngle, shotRotation, etc. will all use the *post-shift* coordinates.

            // First, start with the nominal target point (before any random jitter).
            Vector3 nominal = v;

            // If there's an actual pawn at the target, account for its lean offset.
            if (report?.targetPawn != null)
            {
                // Pawn lean offset is expressed in world units; 0.5f moves the center
                // partway toward where the pawn is leaning.
                try
                {
                    // A pawn leaning 1 unit along x moves the aim point 0.5 along x; any exception
                    // here is swallowed and the unleaned point is kept.
                    nominal += report.targetPawn.Drawer.leaner.LeanOffset * 0.5f;
                }
                catch
                {
                    // In case Drawer.leaner is unavailable (rare corner cases), silently skip.
                }
            }

            // Now apply the X-Z jitter (6 cells scatter)
            Vector2 jitter = Rand.InsideUnitCircle * 6f;
            // Scaling the unit-circle sample gives an offset of up to 6 cells, so nominal (10, 20)
            // plus jitter (3, -4) gives (13, 16). This replaces the target location the base call
            // stored.
            this.newTargetLoc = new Vector2(nominal.x, nominal.z) + jitter;

            // Convert to Vector3 so that ShotAngle() and ShotRotation() use the correct target position.
            var shiftedTargetPos = new Vector3(this.newTargetLoc.x, 0f, this.newTargetLoc.y);
            // The target sits at height 0 and the shooter at ShotHeight, so ShotAngle sees the
            // target ShotHeight below the shooter.
            var shooterPos = new Vector3(this.sourceLoc.x, this.ShotHeight, this.sourceLoc.y);

            // Recompute shotAngle and shotRotation using the randomized endpoint.
            this.shotAngle = this.ShotAngle(shooterPos, shiftedTargetPos);
            this.shotRotation = this.ShotRotation(shooterPos, shiftedTargetPos);

            // Recompute and store the 2D distance (used later for dispersion and error calculations).
            this.distance = (this.newTargetLoc - this.sourceLoc).magnitude;

            // If CE uses `estimatedTargDist` elsewhere (e.g., for dispersion or prediction),
            // update that field as well via reflection. This ensures consistency.
            if (EstimatedTargDistField != null)
            {
                // GetField returns null if the field does not exist, and the update is then
                // skipped; for example, from (0, 0) to (13, 16) the stored distance is about 20.6.
                EstimatedTargDistField.SetValue(this, this.distance);
            }

            // Now, CE's subsequent code (in TryCastShot, etc.) will see the correct, randomized target.
            // We did NOT modify any code in the base ShiftTarget logic, only added a post-step.
        }

        // In CE, ShotAngle() in in base class: Verb_LaunchProjectileCE
        // We only want to change that for Verb_ShootMortarCE, not every CE verb.
        protected override float ShotAngle(Vector3 source, Vector3 targetPos)
        {
            // Get mortars' projectile data (including speed and gravity).
            ProjectilePropertiesCE projectileData = this.projectilePropsCE;
            if (projectileData == null)
            {
                // Fallback: mortars usually always have 3D props, but don't rely on it blindly.
                return base.ShotAngle(source, targetPos);
            }

            float v0 = this.ShotSpeed; // mortar muzzle speed
            float g = projectileData.GravityPerWidth; // gravity per cell

            // Don't compute invalid geometry if speed or gravity is not positive (unlikely for mortar).
            if (v0 <= 0f || g <= 0f)
            {
                // Fallback: use the default arc.
                return base.ShotAngle(source, targetPos);
            }

            // Convert to "flat" (X,Z) distance plus height difference. (CE uses X,Z plane for ballistics.)
            Vector2 flatSource = new Vector2(source.x, source.z);
            // The angle divides by g * d, so a flat distance of 0.001 cells or less goes to the
            // base arc.
            Vector2 flatTarget = new Vector2(targetPos.x, targetPos.z);

            // Get flat distance (in cells), plus height difference (in vanilla height units)
            float d = (flatTarget - flatSource).magnitude;
            // Don't use this if mortar and target are on top of each other
            if (d <= 0.001f)
            {
                // Fallback: use the default arc.
                return base.ShotAngle(source, targetPos);
            }

            // Get the height of the targeted cell over the shooter
            float deltaY = targetPos.y - source.y;

            // Math stuff: apply the arctan approach.
            // θ_low = atan( ( v0^2 - sqrt(v0^4 - g*(g*d^2 + 2*Δy*v0^2)) ) / (g*d) )
            float v2 = Mathf.Pow(v0, 2f);
            float v4 = Mathf.Pow(v0, 4f);
            // With v0 = 10, g = 1, d = 50 and no height difference, this is 10000 - 2500 = 7500;
            // at d = 150 it is negative, which means out of reach.
            float inside = v4 - g * ((g * d * d) + (2f * deltaY * v2));

            // If the projectile can’t even reach d with this g & v0, also fallback.
            if (inside < 0f || float.IsNaN(inside))
            {
                // Fallback: use the default arc.
                return base.ShotAngle(source, targetPos);
            }

            float sqrt = Mathf.Sqrt(inside);
            // Taking the minus root picks the flatter solution: (100 - 86.6) / 50 gives
            // atan(0.268), about 0.262 radians (15 degrees), while the plus root would give about
            // 75 degrees.
            return Mathf.Atan((v2 - sqrt) / (g * d));
        }

    }
}
