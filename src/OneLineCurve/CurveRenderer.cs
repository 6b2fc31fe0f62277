namespace UnityExtension
{
    using g3;
    using UnityEngine;

    /// <summary>
    /// Puts a curve into the LineRenderer beside it: smoothness + 1 positions from the stroke's starting
    /// end (point2 when isReverse) to t.
    /// </summary>
    public class CurveRenderer : MonoBehaviour
    {
        public int smoothness = 8;

        public void SetBezierCurve2d(BezierCurve2 curve, double t = 1, bool isReverse = false)
        {
            SetPositions(curve.GetPosition, t, isReverse);
        }

        public void SetSegment2d(Segment2d curve, double t = 1, bool isReverse = false)
        {
            SetPositions(curve.PointBetween, t, isReverse);
        }

        private void SetPositions(System.Func<double, Vector2d> getPosition, double t, bool isReverse)
        {
            LineRenderer line = GetComponent<LineRenderer>();
            double start = isReverse ? 1 : 0;
            line.positionCount = smoothness + 1;
            for (int i = 0; i <= smoothness; i++)
            {
                line.SetPosition(i, (Vector2)getPosition(start + (t - start) * i / smoothness));
            }
        }
    }
}
