/*
 * Edits the single shared puzzle state. InitLevel rebuilds the point list, curve models and draw
 * history from a level file. Each later method changes that state and then dispatches the matching
 * OneLineCurveEvent, so listeners can redraw. InitLevel must run before any of the others, because
 * they index the lists it creates. A point is referred to by its index in lstAllPoint and a curve
 * by its index in the level's lstCurve, which lstCurveModel mirrors one to one.
 */
using System.Collections.Generic;
using g3;
using UnityEngine;

/// <summary>
/// Changes OneLineCurveModel.inst and raises the event of each change.
/// </summary>
public class OneLineCurveController
{
    private readonly OneLineCurveModel _model = OneLineCurveModel.inst;

    /// <summary>Reads the level from Resources and sets the state afresh.</summary>
    public void InitLevel(int level)
    {
        // The level number is the resource name: level 3 reads Levels/OneLineCurve/3. If that
        // asset is missing, Resources.Load gives null and reading .text throws.
        _model.levelData = JsonUtility.FromJson<OneLineCurveLevelData>(Resources.Load<TextAsset>("Levels/OneLineCurve/" + level).text);
        _model.lstAllPoint = new List<Vector2d>();
        _model.lstCurveModel = new List<OneLineCurveCurveModel>();
        foreach (OneLineCurveCurveData curveData in _model.levelData.lstCurve)
        {
            // Points are matched by exact Vector2d equality, so curves that share an end share one
            // index. Indices follow first appearance, point1 before point2.
            AddPoint(curveData.point1);
            AddPoint(curveData.point2);
            OneLineCurveCurveModel curveModel = new OneLineCurveCurveModel();
            if (curveData.isBezier)
            {
                // The control list runs point1, the inner points, then point2, so a curve with two
                // inner points becomes a cubic with four control points.
                List<Vector2d> lstControlPoint = new List<Vector2d> { curveData.point1 };
                lstControlPoint.AddRange(curveData.lstControlPoint);
                lstControlPoint.Add(curveData.point2);
                curveModel.curve = new BezierCurve2(lstControlPoint.ToArray());
            }
            else
            {
                curveModel.curve = new Segment2d(curveData.point1, curveData.point2);
            }
            _model.lstCurveModel.Add(curveModel);
        }
        // This must follow the loop, because it resets the drawCount of each curve model just
        // made. No event is dispatched during InitLevel.
        ClearDraws();
        _model.tipStep = 0;
        _model.tipDrawCount = 0;
    }

    private void AddPoint(Vector2d point)
    {
        if (!_model.lstAllPoint.Contains(point))
        {
            _model.lstAllPoint.Add(point);
        }
    }

    private void ClearDraws()
    {
        foreach (OneLineCurveCurveModel curveModel in _model.lstCurveModel)
        {
            curveModel.drawCount = 0;
        }
        _model.lstDrawHistory = new List<OneLineCurveCurveDrawModel>();
        // A value of -1 means no start point; GetDrawingCurve finds no curve while it holds.
        _model.currStartPoint = -1;
        _model.currDrawingCurve = new OneLineCurveDrawingCurveModel();
    }

    public void SetCurrStartPoint(int point)
    {
        _model.currStartPoint = point;
        _model.DispatchEvent(OneLineCurveEvent.CURR_START_POINT_CHANGE, point);
    }

    public void UpdateDrawingCurve(int curveIndex, double t, bool isReverse)
    {
        _model.currDrawingCurve.curveIndex = curveIndex;
        _model.currDrawingCurve.t = t;
        _model.currDrawingCurve.isReverse = isReverse;
        _model.DispatchEvent(OneLineCurveEvent.CURR_DRAWING_CURVE_UPDATE, curveIndex);
    }

    public void AddDrawCurve(int curveIndex, bool isReverse)
    {
        _model.lstCurveModel[curveIndex].drawCount++;
        // The direction is kept so that Undo can find where the draw began and Tip can compare the
        // history with the solution.
        _model.lstDrawHistory.Add(new OneLineCurveCurveDrawModel { curveIndex = curveIndex, isReverse = isReverse });
        _model.DispatchEvent(OneLineCurveEvent.ADD_CURVE, curveIndex);
    }

    /// <summary>Takes the last draw off; the start point goes back to where that draw began.</summary>
    public void Undo()
    {
        if (_model.lstDrawHistory.Count == 0)
        {
            return;
        }
        OneLineCurveCurveDrawModel drawModel = _model.lstDrawHistory[_model.lstDrawHistory.Count - 1];
        _model.lstDrawHistory.RemoveAt(_model.lstDrawHistory.Count - 1);
        _model.lstCurveModel[drawModel.curveIndex].drawCount--;
        OneLineCurveCurveData curveData = _model.levelData.lstCurve[drawModel.curveIndex];
        // A reverse draw began at point2, so undoing a draw of a curve made from point2 sets the
        // start point back to point2's index. This dispatches CURR_START_POINT_CHANGE before UNDO.
        SetCurrStartPoint(_model.lstAllPoint.IndexOf(drawModel.isReverse ? curveData.point2 : curveData.point1));
        _model.DispatchEvent(OneLineCurveEvent.UNDO, drawModel);
    }

    public void Reset()
    {
        ClearDraws();
        _model.DispatchEvent(OneLineCurveEvent.RESET, null);
    }

    /// <summary>
    /// Shows one more step of the solution. Draws that are its first steps stay; any other draws, and
    /// a start point with nothing drawn, are cleared.
    /// </summary>
    public void Tip()
    {
        List<OneLineCurveTipData> lstTip = _model.levelData.lstTip;
        List<OneLineCurveCurveDrawModel> lstDraw = _model.lstDrawHistory;
        // Example: with a three-step solution and two draws that match its first two steps, the
        // draws stay. An empty history, or more draws than steps, counts as no match and is
        // cleared.
        bool isSolutionStart = lstDraw.Count > 0 && lstDraw.Count <= lstTip.Count;
        for (int i = 0; isSolutionStart && i < lstDraw.Count; i++)
        {
            isSolutionStart = lstDraw[i].curveIndex == lstTip[i].curveIndex && lstDraw[i].isReverse == lstTip[i].isReverse;
        }
        if (!isSolutionStart)
        {
            ClearDraws();
        }
        _model.tipDrawCount = _model.lstDrawHistory.Count;
        // tipStep does not fall here and is capped at the step count. With 2 kept draws, tipStep 0
        // and 5 steps, tipStep becomes Max(0, 2) + 1 = 3. Tipping again with no new draws makes it
        // 4.
        _model.tipStep = System.Math.Min(System.Math.Max(_model.tipStep, _model.tipDrawCount) + 1, lstTip.Count);
        _model.DispatchEvent(OneLineCurveEvent.TIP, null);
    }

    public void SetMainColor(int color)
    {
        _model.mainColor = color;
        _model.DispatchEvent(OneLineCurveEvent.MAIN_COLOR_CHANGE, color);
    }
}
