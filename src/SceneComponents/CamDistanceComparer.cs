/*
 * Orders animated instances by squared distance from the static CamPos, so an ascending sort puts
 * the nearest first; CamPos is shared by all comparers and must be set before sorting.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SceneComponents
{
    public class CamDistanceComparer : IComparer<AnimComponentInstance>
    {
        public static Vector3 CamPos;

        public int Compare(AnimComponentInstance x, AnimComponentInstance y)
        {
            float distA = (x.GetPosition() - CamPos).LengthSquared();
            float distB = (y.GetPosition() - CamPos).LengthSquared();

            if (distA > distB)
            {
                return 1;
            }
            else if (distA == distB)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }
    }
}
