// Stand-in for RimWorld's Verse, which can't be had here: only the members this mod calls.
using System;
using UnityEngine;

namespace Verse
{
    public static class Rand
    {
        private static readonly Random random = new Random();

        // A uniform random point in the unit disc, drawn from the square around it.
        public static Vector2 InsideUnitCircle
        {
            get
            {
                Vector2 point;
                do
                {
                    point = new Vector2((float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f);
                }
                while (point.magnitude > 1f);
                return point;
            }
        }
    }

    public class Pawn
    {
        public Pawn_DrawTracker Drawer;
    }

    public class Pawn_DrawTracker
    {
        public PawnLeaner leaner = new PawnLeaner();
    }

    public class PawnLeaner
    {
        public Vector3 LeanOffset;
    }
}
