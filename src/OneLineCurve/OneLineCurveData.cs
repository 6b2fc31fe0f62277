using System.Collections.Generic;
using g3;

/// <summary>The model events that the play view listens to.</summary>
public enum OneLineCurveEvent
{
    MAIN_COLOR_CHANGE,
    CURR_START_POINT_CHANGE,
    CURR_DRAWING_CURVE_UPDATE,
    ADD_CURVE,
    UNDO,
    RESET,
    TIP,
}

/// <summary>A level file: its curves, and its solution step by step as lstTip.</summary>
public class OneLineCurveLevelData
{
    public bool isGuideLevel;
    public List<OneLineCurveCurveData> lstCurve;
    public List<OneLineCurveTipData> lstTip;
}

/// <summary>
/// A curve from point1 to point2; a bezier curve lists its inner control points. A one-way curve is
/// drawn only from point1, a double-link curve twice.
/// </summary>
public class OneLineCurveCurveData
{
    public Vector2d point1;
    public Vector2d point2;
    public bool isBezier;
    public List<Vector2d> lstControlPoint;
    public bool isOneWay;
    public bool isDoubleLink;
}

public class OneLineCurveTipData
{
    public int curveIndex;
    public bool isReverse;
}

/// <summary>A curve of the level: its g3 Segment2d or BezierCurve2, and how often it is drawn.</summary>
public class OneLineCurveCurveModel
{
    public object curve;
    public int drawCount;

    /// <summary>The point at t: point1 at 0, point2 at 1.</summary>
    public Vector2d GetPosition(double t)
    {
        BezierCurve2 bezier = curve as BezierCurve2;
        return bezier != null ? bezier.GetPosition(t) : ((Segment2d)curve).PointBetween(t);
    }
}

/// <summary>The curve being traced (curveIndex -1: none), how far, and whether from point2.</summary>
public class OneLineCurveDrawingCurveModel
{
    public int curveIndex = -1;
    public double t;
    public bool isReverse;
}

/// <summary>One entry of the draw history.</summary>
public class OneLineCurveCurveDrawModel
{
    public int curveIndex;
    public bool isReverse;
}
