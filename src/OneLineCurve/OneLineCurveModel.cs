using System.Collections.Generic;
using g3;
using UnityEngine;

/// <summary>
/// The state and rules of the one-stroke puzzle: one instance in inst, changed by
/// OneLineCurveController and watched by the play view through its events.
/// </summary>
public class OneLineCurveModel
{
    public static readonly OneLineCurveModel inst = new OneLineCurveModel();

    // How near a touch must come to a point or a curve, in local units.
    public const double TOUCH_RADIUS = 50;

    // How many steps a curve is sampled in to find its point nearest to a touch.
    private const int CURVE_SAMPLES = 64;

    public OneLineCurveLevelData levelData;
    public List<Vector2d> lstAllPoint;
    public List<OneLineCurveCurveModel> lstCurveModel;
    public List<OneLineCurveCurveDrawModel> lstDrawHistory;
    public int mainColor;
    public int currStartPoint = -1;
    public OneLineCurveDrawingCurveModel currDrawingCurve;
    public int tipStep;
    public int tipDrawCount;

    private readonly Dictionary<OneLineCurveEvent, System.Action<object>> _listeners = new Dictionary<OneLineCurveEvent, System.Action<object>>();

    public bool isGuideLevel
    {
        get { return levelData.isGuideLevel; }
    }

    public void AddListener(OneLineCurveEvent ev, System.Action<object> handler)
    {
        System.Action<object> handlers;
        _listeners.TryGetValue(ev, out handlers);
        _listeners[ev] = handlers + handler;
    }

    public void RemoveListener(OneLineCurveEvent ev, System.Action<object> handler)
    {
        System.Action<object> handlers;
        _listeners.TryGetValue(ev, out handlers);
        _listeners[ev] = handlers - handler;
    }

    public void DispatchEvent(OneLineCurveEvent ev, object arg)
    {
        System.Action<object> handlers;
        if (_listeners.TryGetValue(ev, out handlers) && handlers != null)
        {
            handlers(arg);
        }
    }

    public int GetNearestPoint(Vector2 pos)
    {
        int nearest = -1;
        double nearestDistance = TOUCH_RADIUS;
        for (int i = 0; i < lstAllPoint.Count; i++)
        {
            double distance = (lstAllPoint[i] - new Vector2d(pos.x, pos.y)).Length;
            if (distance < nearestDistance)
            {
                nearest = i;
                nearestDistance = distance;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Among the curves that can still be drawn from currStartPoint, the one nearest to pos within the
    /// touch radius, with t at its point nearest to pos; -1 when there is none or no start point.
    /// </summary>
    public int GetDrawingCurve(Vector2 pos, out double t, out bool isReverse)
    {
        int nearest = -1;
        double nearestDistance = TOUCH_RADIUS;
        t = 0;
        isReverse = false;
        if (currStartPoint == -1)
        {
            return -1;
        }
        foreach (int curveIndex in GetLinkedCanDrawCurveList(currStartPoint))
        {
            for (int i = 0; i <= CURVE_SAMPLES; i++)
            {
                double s = (double)i / CURVE_SAMPLES;
                double distance = (lstCurveModel[curveIndex].GetPosition(s) - new Vector2d(pos.x, pos.y)).Length;
                if (distance < nearestDistance)
                {
                    nearest = curveIndex;
                    nearestDistance = distance;
                    t = s;
                    isReverse = lstAllPoint.IndexOf(levelData.lstCurve[curveIndex].point1) != currStartPoint;
                }
            }
        }
        return nearest;
    }

    public bool CheckCurveDrawComplete(int curveIndex, double t, bool isReverse)
    {
        return isReverse ? t <= 0 : t >= 1;
    }

    public bool CheckComplete()
    {
        for (int i = 0; i < lstCurveModel.Count; i++)
        {
            if (lstCurveModel[i].drawCount < GetMaxDrawCount(i))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>The curves at that point that can still be drawn from it.</summary>
    public List<int> GetLinkedCanDrawCurveList(int point)
    {
        List<int> lst = new List<int>();
        for (int i = 0; i < lstCurveModel.Count; i++)
        {
            OneLineCurveCurveData curveData = levelData.lstCurve[i];
            bool fromPoint1 = lstAllPoint.IndexOf(curveData.point1) == point;
            bool fromPoint2 = !curveData.isOneWay && lstAllPoint.IndexOf(curveData.point2) == point;
            if ((fromPoint1 || fromPoint2) && lstCurveModel[i].drawCount < GetMaxDrawCount(i))
            {
                lst.Add(i);
            }
        }
        return lst;
    }

    private int GetMaxDrawCount(int curveIndex)
    {
        return levelData.lstCurve[curveIndex].isDoubleLink ? 2 : 1;
    }
}
