using System;
using Microsoft.Xna.Framework;

namespace MathTools
{
    /// <summary>
    /// Vector helpers for the camera code.
    /// </summary>
    public static class VectorTools
    {
        /// <summary>
        /// The angle in radians of v measured from the X axis toward the Y axis.
        /// </summary>
        public static float GetAngleFromVector(Vector2 v)
        {
            return (float)Math.Atan2(v.Y, v.X);
        }
    }
}
