// Replacement for geometry3Sharp (NuGet does not serve it): the vector and the two curves that the game
// uses, with only the members it calls, written from those calls.
namespace g3
{
    using System;

    public struct Vector2d
    {
        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double Length => Math.Sqrt(x * x + y * y);

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.x + b.x, a.y + b.y);

        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.x - b.x, a.y - b.y);

        public static Vector2d operator *(double s, Vector2d v) => new Vector2d(s * v.x, s * v.y);

        public static explicit operator UnityEngine.Vector2(Vector2d v) => new UnityEngine.Vector2((float)v.x, (float)v.y);
    }

    public struct Segment2d
    {
        public Vector2d P0;
        public Vector2d P1;

        public Segment2d(Vector2d p0, Vector2d p1)
        {
            P0 = p0;
            P1 = p1;
        }

        /// <summary>The point at unitT: P0 at 0, P1 at 1.</summary>
        public Vector2d PointBetween(double unitT) => P0 + unitT * (P1 - P0);
    }

    public class BezierCurve2
    {
        public Vector2d[] ControlPoints;

        public BezierCurve2(Vector2d[] controlPoints)
        {
            ControlPoints = controlPoints;
        }

        public Vector2d GetPosition(double t) => Reduce(t, 1)[0];

        /// <summary>The unit direction of the curve at t.</summary>
        public Vector2d TangentT(double t)
        {
            Vector2d[] p = Reduce(t, 2);
            Vector2d d = p[1] - p[0];
            return (1 / d.Length) * d;
        }

        /// <summary>De Casteljau's steps at t until count points are left.</summary>
        private Vector2d[] Reduce(double t, int count)
        {
            Vector2d[] p = (Vector2d[])ControlPoints.Clone();
            for (int n = p.Length - 1; n >= count; n--)
            {
                for (int i = 0; i < n; i++)
                {
                    p[i] = p[i] + t * (p[i + 1] - p[i]);
                }
            }
            return p;
        }
    }
}
