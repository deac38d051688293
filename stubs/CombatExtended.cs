// Stand-in for Combat Extended, which can't be had here: only the members this mod calls, with
// the base verb's plain aiming work.
using System;
using UnityEngine;
using Verse;

namespace CombatExtended
{
    public class ShiftVecReport
    {
        public Pawn targetPawn;
    }

    public class ProjectilePropertiesCE
    {
        public float GravityPerWidth;
    }

    public class Verb_LaunchProjectileCE
    {
        public Vector2 sourceLoc;
        public Vector2 newTargetLoc;
        public float shotAngle;
        public float shotRotation;
        public float distance;
        private float estimatedTargDist;

        public float ShotSpeed { get; set; }
        public float ShotHeight { get; set; }
        public ProjectilePropertiesCE projectilePropsCE { get; set; }

        public virtual void ShiftTarget(ShiftVecReport report, Vector3 v, out float targetHeight, bool calculateMechanicalOnly = false, bool isInstant = false)
        {
            newTargetLoc = new Vector2(v.x, v.z);
            targetHeight = v.y;
            var shooter = new Vector3(sourceLoc.x, ShotHeight, sourceLoc.y);
            var target = new Vector3(newTargetLoc.x, targetHeight, newTargetLoc.y);
            shotAngle = ShotAngle(shooter, target);
            shotRotation = ShotRotation(shooter, target);
            distance = estimatedTargDist = (newTargetLoc - sourceLoc).magnitude;
        }

        // The high arc (the plus root) where speed, gravity and reach allow one, else 45 degrees.
        protected virtual float ShotAngle(Vector3 source, Vector3 targetPos)
        {
            float v2 = ShotSpeed * ShotSpeed;
            float g = projectilePropsCE?.GravityPerWidth ?? 0f;
            float d = new Vector2(targetPos.x - source.x, targetPos.z - source.z).magnitude;
            float inside = v2 * v2 - g * (g * d * d + 2f * (targetPos.y - source.y) * v2);
            if (ShotSpeed <= 0f || g <= 0f || inside < 0f)
            {
                return (float)Math.PI / 4f;
            }
            return Mathf.Atan((v2 + Mathf.Sqrt(inside)) / (g * d));
        }

        // The flat bearing from source to target, in degrees.
        protected float ShotRotation(Vector3 source, Vector3 targetPos)
        {
            return (float)(Math.Atan2(targetPos.z - source.z, targetPos.x - source.x) * 180.0 / Math.PI);
        }
    }

    public class Verb_ShootMortarCE : Verb_LaunchProjectileCE
    {
    }
}
