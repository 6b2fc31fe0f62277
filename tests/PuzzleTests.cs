/*
 * Tests that play the one-line puzzle through a UIOneLineCurveFrame: they touch it with begin,
 * move and end calls and press its undo, reset, tip, colour and close buttons. The results are
 * read from the shared OneLineCurveModel.inst and from the renderers of the view's children. Those
 * children sit under the frame's first child in a fixed order: points, then curves, then the
 * stroke, then arrows, with effects added after them. The sprite chosen for a piece is read back
 * as a colour that holds its sheet rect. Timed playback is advanced with Time.RunFrame at 60
 * frames a second.
 */
using System;
using UI.OneLineCurve;
using UnityEngine;
using Xunit;

/// <summary>
/// The puzzle through UIOneLineCurveFrame. Level 1 (a guide level): points A (-200, -150), B (200, -150),
/// C (0, 150); curves A-B (one way), B-C (bezier), C-A. Level 2: P (-200, 0), Q (0, 0), R (30, 0),
/// S (0, 200); curves P-Q (double link), Q-R, R-S (one-way bezier), S-Q (one way).
/// </summary>
public class PuzzleTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own frame, and Dispose destroys
    /// it.
    /// </summary>
    private readonly UIOneLineCurveFrame _frame = new GameObject("Frame").AddComponent<UIOneLineCurveFrame>();
    /// <summary>
    /// The model is a single shared instance, so its state has to be reset or overwritten by each
    /// test.
    /// </summary>
    private readonly OneLineCurveModel _model = OneLineCurveModel.inst;
    private int _completed;

    public PuzzleTests()
    {
        // This is reset because the colour test leaves mainColor at 1 or 5, and that would change
        // every sprite rect expected elsewhere.
        _model.mainColor = 0;
        GamePlayMonitor.onCompleteGame = () => _completed++;
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(_frame.gameObject);
    }

    private GameObject Child(int index)
    {
        // Index into the play view, the frame's first child; on level 1 the points are 0-2, the
        // curves 3-5 and the stroke 6.
        return _frame.transform.GetChild(0).GetChild(index).gameObject;
    }

    /// <summary>Runs that many seconds of frames, and one more for the rounding of float time.</summary>
    private static void Wait(float seconds)
    {
        // The loop bound is inclusive: Wait(0.25f) runs 16 frames and Wait(0.5f) runs 31.
        for (int i = 0; i <= Math.Round(seconds * 60); i++)
        {
            Time.RunFrame();
        }
    }

    private void Trace(params float[] xy)
    {
        // The first pair starts the touch and each following pair is one move, so Trace(a, b, c,
        // d) begins at (a, b) and moves to (c, d).
        _frame.OnTouchBegin(new Vector2(xy[0], xy[1]));
        for (int i = 2; i < xy.Length; i += 2)
        {
            _frame.OnTouchMove(new Vector2(xy[i], xy[i + 1]));
        }
    }

    /// <summary>The sprite rect that the view writes as a colour: the sheet is 256 square, each sprite 32.</summary>
    private static Color SpriteRect(float x, float y)
    {
        // SpriteRect(32, 0), for example, gives (0.125, 0, 0.125, 0.125): the offset and the
        // 32-pixel size, each as a fraction of the 256 sheet.
        return new Color(x / 256, y / 256, 0.125f, 0.125f);
    }

    private Color CurveRect(int child)
    {
        // Curves carry their sprite rect in startColor, while points and arrows carry it in the
        // first vertex colour of their mesh.
        return Child(child).GetComponent<LineRenderer>().startColor;
    }

    private Color MeshRect(int child)
    {
        return Child(child).GetComponent<MeshFilter>().mesh.colors[0];
    }

    private Vector3 LastPosition(int child)
    {
        LineRenderer line = Child(child).GetComponent<LineRenderer>();
        return line.GetPosition(line.positionCount - 1);
    }

    [Fact]
    public void OpenPlacesAndSortsPointsCurvesAndArrows()
    {
        _frame.Open(2);
        // Points 0-3, curves 4-7, the stroke 8, arrows 9-10.
        Assert.Equal(11, _frame.transform.GetChild(0).childCount);
        // Child 2 is point R of level 2, placed at its coordinates.
        Assert.Equal(new Vector3(30, 0, 0), Child(2).transform.localPosition);
        // The bezier R-S is laid out as 9 positions ending at S, and S-Q ends at Q.
        Assert.Equal(9, Child(6).GetComponent<LineRenderer>().positionCount);
        Assert.Equal(new Vector3(0, 200, 0), LastPosition(6));
        Assert.Equal(new Vector3(0, 0, 0), LastPosition(7));
        Assert.False(Child(8).activeSelf);
        // The arrow on the bezier sits at (107.5, 125), turned 98.53 degrees; the arrow on S-Q
        // sits at its midpoint (0, 100), and atan2(-200, 0) turns it to -90 degrees.
        Assert.Equal(new Vector3(107.5f, 125, 0), Child(9).transform.localPosition);
        Assert.Equal(98.53, Child(9).transform.localEulerAngles.z, 2);
        Assert.Equal(new Vector3(0, 100, 0), Child(10).transform.localPosition);
        Assert.Equal(-90, Child(10).transform.localEulerAngles.z);
        Assert.Equal(SpriteRect(32, 0), CurveRect(4));
        Assert.Equal(SpriteRect(0, 0), CurveRect(5));
        Assert.Equal(SpriteRect(0, 32), MeshRect(0));
        Assert.Equal(SpriteRect(64, 32), MeshRect(9));
        // Undrawn curves take orders 0-3, the stroke 4, points 5-8 and arrows 9-10.
        int[] sortingOrder = { 5, 6, 7, 8, 0, 1, 2, 3, 4, 9, 10 };
        for (int i = 0; i < 11; i++)
        {
            Assert.Equal(sortingOrder[i], Child(i).GetComponent<Renderer>().sortingOrder);
        }
    }

    [Fact]
    public void TraceStartsAtTheGuidePointDrawsPartlyAndCommitsEachCurve()
    {
        _frame.Open(1);
        Trace(200, -150);
        // Touching B first is refused, because this guide level only starts at A.
        Assert.Equal(-1, _model.currStartPoint);

        // This starts at A and stops halfway to B: the stroke shows up to the touch, but the curve
        // is not counted yet.
        Trace(-200, -150, 0, -150);
        Assert.True(Child(6).activeSelf);
        Assert.Equal(new Vector3(0, -150, 0), LastPosition(6));
        Assert.Equal(0, _model.lstCurveModel[0].drawCount);

        // Reaching B commits A-B, moves the start point to B and switches the curve to the drawn
        // sprite.
        _frame.OnTouchMove(new Vector2(200, -150));
        Assert.Equal(1, _model.lstCurveModel[0].drawCount);
        Assert.Equal(1, _model.currStartPoint);
        Assert.Equal(SpriteRect(64, 0), CurveRect(3));
        // Drawn curves sort above the undrawn ones.
        Assert.Equal(2, Child(3).GetComponent<Renderer>().sortingOrder);

        _frame.OnTouchEnd(new Vector2(200, -150));
        Assert.False(Child(6).activeSelf);
        // Lifting the touch hides the stroke but keeps B as the start.
        Assert.Equal(1, _model.currStartPoint);
    }

    [Fact]
    public void TraceGoesOverSeveralCurvesInOneMoveButNotBackwardsOnAOneWayCurve()
    {
        _frame.Open(2);
        // (100, 100) is not on any point, so no start is taken.
        Trace(100, 100);
        Assert.Equal(-1, _model.currStartPoint);

        // This starts at Q and moves toward S along S-Q, against its direction, so no stroke
        // appears and nothing is drawn.
        Trace(0, 0, 0, 100);
        Assert.False(Child(8).activeSelf);
        Assert.Equal(0, _model.lstCurveModel[3].drawCount);

        // Q to P commits the double link once; the move to (40, 0) then passes Q and R in one go,
        // drawing P-Q a second time and Q-R once, and leaves R-S as the curve in progress.
        _frame.OnTouchMove(new Vector2(-200, 0));
        _frame.OnTouchMove(new Vector2(40, 0));
        Assert.Equal(2, _model.lstCurveModel[0].drawCount);
        Assert.Equal(1, _model.lstCurveModel[1].drawCount);
        Assert.Equal(2, _model.currStartPoint);
        Assert.Equal(2, _model.currDrawingCurve.curveIndex);
    }

    [Fact]
    public void TheLastCurveCompletesTheLevel()
    {
        _frame.Open(1);
        // A to B to C to A draws all three curves, which completes the level once, clears the
        // start and turns touch off.
        Trace(-200, -150, 200, -150, 0, 150, -200, -150);
        Assert.Equal(1, _completed);
        Assert.Equal(-1, _model.currStartPoint);
        Assert.False(_frame.touchable);
    }

    [Fact]
    public void PointEffectFollowsTheStartPointAndFailsAtADeadEnd()
    {
        _frame.Open(2);
        Trace(-200, 0, 0, 0);
        // The effect made after the eleven fixed children follows the start point Q and sorts
        // above all of them.
        GameObject effect = Child(11);
        Assert.Equal(new Vector3(0, 0, 0), effect.transform.localPosition);
        Assert.Equal(12, effect.GetComponent<Renderer>().sortingOrder);

        // Going back to P uses up the second draw of the double link, and P has no other curve, so
        // the fail effect replaces the point effect at P.
        _frame.OnTouchMove(new Vector2(-200, 0));
        GameObject failEffect = Child(12);
        Assert.False(effect.activeSelf);
        Assert.True(failEffect.activeSelf);
        Assert.Equal(new Vector3(-200, 0, 0), failEffect.transform.localPosition);
    }

    [Fact]
    public void UndoTakesTheLastCurveOffAndPlaysItBack()
    {
        _frame.Open(1);
        Trace(-200, -150, 200, -150);
        // Undo removes A-B, sets the start back to A, restores the undrawn sprite and turns touch
        // off during the playback.
        _frame.OnUndoClick();
        Assert.Equal(0, _model.lstCurveModel[0].drawCount);
        Assert.Equal(0, _model.currStartPoint);
        Assert.Equal(SpriteRect(0, 0), CurveRect(3));
        Assert.False(_frame.touchable);

        Wait(0.25f);
        // After about a quarter second the playback's stroke is near the middle of A-B; by half a
        // second it has ended and touch is back.
        Assert.InRange(LastPosition(6).x, -50, 50);
        Wait(0.25f);
        Assert.True(_frame.touchable);
        Assert.False(Child(6).activeSelf);

        // Nothing drawn: nothing to undo, and no playback.
        _frame.OnUndoClick();
        Assert.True(_frame.touchable);
    }

    [Fact]
    public void ResetClearsEveryCurveAndTheStartPoint()
    {
        _frame.Open(2);
        Trace(-200, 0, 40, 0);
        // Reset clears the start point, restores the undrawn sprites of the double link and Q-R,
        // and sets every draw count back to 0.
        _frame.OnResetClick();
        Assert.Equal(-1, _model.currStartPoint);
        Assert.Equal(SpriteRect(32, 0), CurveRect(4));
        Assert.Equal(SpriteRect(0, 0), CurveRect(5));
        Assert.All(_model.lstCurveModel, curve => Assert.Equal(0, curve.drawCount));
    }

    [Fact]
    public void TipPlaysTheNextStepsAndEndsTheLevelWhenTheyFinishIt()
    {
        _frame.Open(1);
        // On a fresh level the tip sets the start at A and plays one curve over about half a
        // second, with touch off.
        _frame.OnTipClick();
        Assert.Equal(0, _model.currStartPoint);
        Assert.False(_frame.touchable);
        Wait(0.5f);
        Assert.Equal(1, _model.lstCurveModel[0].drawCount);
        Assert.True(_frame.touchable);

        // Two more tips play the remaining two curves, which completes the level.
        _frame.OnTipClick();
        Wait(0.5f);
        _frame.OnTipClick();
        Wait(0.5f);
        Assert.Equal(1, _completed);
        Assert.False(_frame.touchable);
    }

    [Fact]
    public void TipClearsDrawsThatLeaveTheSolutionAndKeepsThoseThatFollowIt()
    {
        _frame.Open(2);
        // Q to P is not on the solution path, so the tip clears it and sets the start back to P.
        Trace(0, 0, -200, 0);
        _frame.OnTipClick();
        Assert.Equal(0, _model.lstCurveModel[0].drawCount);
        Assert.Equal(0, _model.currStartPoint);
        Wait(0.5f);

        // Undo after two tips: the kept step stays and the next tip plays two steps.
        _frame.OnTipClick();
        Wait(0.5f);
        _frame.OnUndoClick();
        Wait(0.5f);
        _frame.OnTipClick();
        // The tip's draw count and step are pinned here at 1 and 3.
        Assert.Equal(1, _model.tipDrawCount);
        Assert.Equal(3, _model.tipStep);
        Wait(0.5f);
        Wait(0.5f);
        // Three curves end up drawn once each, and S-Q is still untouched.
        Assert.Equal(new[] { 1, 1, 1, 0 }, _model.lstCurveModel.ConvertAll(curve => curve.drawCount));
    }

    [Fact]
    public void ColourChangesEverySpriteAndAColourWithoutSpritesKeepsTheLook()
    {
        _frame.Open(1);
        Trace(-200, -150, 200, -150);
        _frame.OnColorClick(1);
        // Colour 1 moves the drawn curve to (96, 0) and the point to (32, 32); the undrawn curve
        // stays at (0, 0).
        Assert.Equal(SpriteRect(96, 0), CurveRect(3));
        Assert.Equal(SpriteRect(0, 0), CurveRect(4));
        Assert.Equal(SpriteRect(32, 32), MeshRect(0));

        // Colour 5 has no sprites, so the colour 1 rects stay in place.
        _frame.OnColorClick(5);
        Assert.Equal(SpriteRect(96, 0), CurveRect(3));
        Assert.Equal(SpriteRect(32, 32), MeshRect(0));
    }

    [Fact]
    public void CacheRenderersRunsAtOnceAndAfterEachSorting()
    {
        _frame.Open(1);
        int calls = 0;
        _frame.transform.GetChild(0).GetComponent<OneLineCurvePlayView>().cacheRenderers = () => calls++;
        // Setting the callback calls it right away, before any touch.
        Assert.Equal(1, calls);
        // Starting at A re-sorts the renderers, which calls the callback again.
        Trace(-200, -150);
        Assert.Equal(2, calls);
    }

    [Fact]
    public void CloseStopsThePlaybackAndDestroysTheView()
    {
        _frame.Open(1);
        _frame.OnTipClick();
        Wait(0.1f);
        // The view is closed in the middle of a tip playback; a full second later nothing has been
        // drawn, the frame has no children and no point effect is left.
        _frame.Close();
        Wait(1);
        Assert.Equal(0, _model.lstCurveModel[0].drawCount);
        Assert.Equal(0, _frame.transform.childCount);
        Assert.Null(GameObject.Find("PointEffect(Clone)"));
        // No listener is left to reach the destroyed objects.
        new OneLineCurveController().SetMainColor(1);
    }
}
