/*
 * Renders a one-line drawing puzzle from a shared model and turns touch input into controller
 * calls. Awake loads sprites and prefabs, builds objects for every point, curve and one-way arrow
 * in the level data, and subscribes to model events; OnDestroy reverses each of those steps. Touch
 * handlers ask the model which curve is under the finger and, once a curve is fully traced, commit
 * it through the controller; redrawing is driven by the model's events, not by the touch handlers.
 * Each object's look comes from a sprite's normalized atlas rectangle written into vertex or line
 * colors, picked by the model's main color and each curve's draw count. Tip and undo events play
 * tweened coroutines that block input through parent.touchable while they run.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using g3;
using UI.OneLineCurve;
using UnityEngine;
using UnityExtension;

public class OneLineCurvePlayView : MonoBehaviour
{
    /// <summary>
    /// Shared model instance, read for level data and progress state and used as the event source;
    /// it is cleared in OnDestroy after the listeners are removed.
    /// </summary>
    private OneLineCurveModel _modelOneLineCurve;
    /// <summary>
    /// Sprites from the atlas, keyed by sprite name; every UV-rect setter looks names up here and
    /// skips silently if the name is missing.
    /// </summary>
    private Dictionary<string, Sprite> _dicSprites;

    private GameObject _curvePrefab;
    private GameObject _pointPrefab;
    private GameObject _arrowPrefab;
    private GameObject _pointEffectPrefab;
    private GameObject _failPointEffectPrefab;

    /// <summary>
    /// Placed curves, one per entry in levelData.lstCurve and in the same order, so a curve index
    /// from the model indexes this list directly.
    /// </summary>
    private List<GameObject> _lstCurve;
    /// <summary>
    /// Single reusable object that shows the partial curve under the finger, the auto-draw tip
    /// animation and the undo retraction.
    /// </summary>
    private GameObject _drawingCurve;

    private List<GameObject> _lstPoint;
    /// <summary>
    /// Arrows exist only for one-way curves, so an index here is not a curve index.
    /// </summary>
    private List<GameObject> _lstArrow;

    /// <summary>
    /// Created lazily on the first start-point change and then reused; either may still be null
    /// when sorting or destroying.
    /// </summary>
    private GameObject _pointEffect;
    private GameObject _failPointEffect;

    private OneLineCurveController _controllerOneLineCurve;

    public System.Action _cacheRenderers;
    /// <summary>
    /// Assigning a callback runs it once straight away; RefreshAllSorting runs it again every time
    /// the sorting orders change.
    /// </summary>
    public System.Action cacheRenderers
    {
        set
        {
            _cacheRenderers = value;
            if (_cacheRenderers != null)
            {
                _cacheRenderers();
            }
        }
    }

    /// <summary>
    /// Only its touchable flag is used here, to lock input during completion and during the tip and
    /// undo animations.
    /// </summary>
    public UIOneLineCurveFrame parent { private get; set; }

    private Coroutine _coroutineAutoDraw;
    private Coroutine _coroutineUndo;

    private void Awake()
    {
        _modelOneLineCurve = OneLineCurveModel.inst;
        // Sprite names are the keys, so two sprites with the same name in this folder would make
        // Add throw.
        var lstSprite = Resources.LoadAll<Sprite>("Textures/OneLineCurve/OneLineCurve");
        _dicSprites = new Dictionary<string, Sprite>();
        for (int i = 0; i < lstSprite.Length; i++)
        {
            _dicSprites.Add(lstSprite[i].name, lstSprite[i]);
        }
        // InitAllGameObject instantiates from these fields right after these calls, so the
        // callbacks must already have set them by the time it runs.
        AssetManager.LoadPrefab("Prefabs/OneLineCurve/Curve", (prefab, path) => { _curvePrefab = prefab; });
        AssetManager.LoadPrefab("Prefabs/OneLineCurve/Point", (prefab, path) => { _pointPrefab = prefab; });
        AssetManager.LoadPrefab("Prefabs/OneLineCurve/Arrow", (prefab, path) => { _arrowPrefab = prefab; });
        AssetManager.LoadPrefab("Prefabs/OnelineCurve/PointEffect", (prefab, path) => { _pointEffectPrefab = prefab; });
        AssetManager.LoadPrefab("Prefabs/OnelineCurve/FailPointEffect", (prefab, path) => { _failPointEffectPrefab = prefab; });

        // Objects are built before any listener is added, so no event handler can run against
        // empty lists.
        InitAllGameObject();

        // Each listener added here is removed in OnDestroy; the two lists must stay in step, or
        // the shared model keeps calling into a destroyed view.
        _modelOneLineCurve.AddListener(OneLineCurveEvent.MAIN_COLOR_CHANGE, OnMainColorChange);
        _modelOneLineCurve.AddListener(OneLineCurveEvent.CURR_START_POINT_CHANGE, OnCurrStartPointChange);
        _modelOneLineCurve.AddListener(OneLineCurveEvent.CURR_DRAWING_CURVE_UPDATE, OnCurrDrawingCurveUpdate);
        _modelOneLineCurve.AddListener(OneLineCurveEvent.ADD_CURVE, OnAddCurve);
        _modelOneLineCurve.AddListener(OneLineCurveEvent.UNDO, OnUndo);
        _modelOneLineCurve.AddListener(OneLineCurveEvent.RESET, OnReset);
        _modelOneLineCurve.AddListener(OneLineCurveEvent.TIP, OnTip);
    }

    private void OnDestroy()
    {
        // Kills the tweens started in AutoDrawCurve and ShowUndoEffect, which use this object as
        // their target.
        DOTween.Kill(this);
        if (_coroutineAutoDraw != null)
        {
            StopCoroutine(_coroutineAutoDraw);
        }
        if (_coroutineUndo != null)
        {
            StopCoroutine(_coroutineUndo);
        }

        _modelOneLineCurve.RemoveListener(OneLineCurveEvent.MAIN_COLOR_CHANGE, OnMainColorChange);
        _modelOneLineCurve.RemoveListener(OneLineCurveEvent.CURR_START_POINT_CHANGE, OnCurrStartPointChange);
        _modelOneLineCurve.RemoveListener(OneLineCurveEvent.CURR_DRAWING_CURVE_UPDATE, OnCurrDrawingCurveUpdate);
        _modelOneLineCurve.RemoveListener(OneLineCurveEvent.ADD_CURVE, OnAddCurve);
        _modelOneLineCurve.RemoveListener(OneLineCurveEvent.UNDO, OnUndo);
        _modelOneLineCurve.RemoveListener(OneLineCurveEvent.RESET, OnReset);
        _modelOneLineCurve.RemoveListener(OneLineCurveEvent.TIP, OnTip);

        // Also destroys the lazily created effects, which the create path in InitAllGameObject
        // does not build.
        DestroyAllGameObject();

        _dicSprites = null;
        _pointPrefab = null;
        _curvePrefab = null;
        _arrowPrefab = null;
        _pointEffectPrefab = null;
        _failPointEffectPrefab = null;

        Resources.UnloadUnusedAssets();

        _modelOneLineCurve = null;
    }

    private void InitAllGameObject()
    {
        CreateAllPoint();
        CreateAllCurve();
        CreateAllArrow();

        // Points and curves start from the current model state; the drawing curve is skipped while
        // no curve is being traced.
        RefreshAllUVRect();

        // Arrow colors never depend on model state, so they are set only here and not in
        // RefreshAllUVRect.
        for (int i = 0; i < _lstArrow.Count; i++)
        {
            SetArrowUVRect(i);
        }

        RefreshAllSorting();
    }

    private void DestroyAllGameObject()
    {
        DestroyAllPoint();
        DestroyAllCurve();
        DestroyAllArrow();
        DestroyAllEffect();
    }

    public void SetController(OneLineCurveController controller)
    {
        _controllerOneLineCurve = controller;
    }

    private void CreateAllPoint()
    {
        _lstPoint = new List<GameObject>();
        for (int i = 0; i < _modelOneLineCurve.lstAllPoint.Count; i++)
        {
            var go = Instantiate(_pointPrefab, transform);
            // Level coordinates are used directly as local positions under this transform, with z
            // set to 0.
            go.transform.localPosition = (Vector2)_modelOneLineCurve.lstAllPoint[i];
            _lstPoint.Add(go);
        }
    }

    private void DestroyAllPoint()
    {
        for (int i = 0; i < _lstPoint.Count; i++)
        {
            Destroy(_lstPoint[i]);
        }
        _lstPoint = null;
    }

    private void CreateAllCurve()
    {
        _lstCurve = new List<GameObject>();
        // Relies on lstCurveModel having the same length and order as levelData.lstCurve.
        for (int i = 0; i < _modelOneLineCurve.levelData.lstCurve.Count; i++)
        {
            OneLineCurveCurveData curveData = _modelOneLineCurve.levelData.lstCurve[i];
            OneLineCurveCurveModel curveModel = _modelOneLineCurve.lstCurveModel[i];

            GameObject goCurve = Instantiate(_curvePrefab, transform);
            CurveRenderer curveRenderer = goCurve.GetComponent<CurveRenderer>();
            // Same smoothness for placed curves and the drawing curve, so a traced curve lines up
            // with its background.
            curveRenderer.smoothness = 8;
            if (curveData.isBezier)
            {
                curveRenderer.SetBezierCurve2d((BezierCurve2)curveModel.curve);
            }
            else
            {
                curveRenderer.SetSegment2d((Segment2d)curveModel.curve);
            }
            _lstCurve.Add(goCurve);
        }

        // Created hidden and with no shape; a curve is assigned to it only when tracing, tipping
        // or undoing starts.
        _drawingCurve = Instantiate(_curvePrefab, transform);
        CurveRenderer drawingCurveRenderer = _drawingCurve.GetComponent<CurveRenderer>();
        drawingCurveRenderer.smoothness = 8;
        _drawingCurve.SetActive(false);
    }

    private void DestroyAllCurve()
    {
        for (int i = 0; i < _lstCurve.Count; i++)
        {
            Destroy(_lstCurve[i]);
        }
        _lstCurve = null;

        Destroy(_drawingCurve);
        _drawingCurve = null;
    }

    private void CreateAllArrow()
    {
        _lstArrow = new List<GameObject>();
        for (int i = 0; i < _modelOneLineCurve.levelData.lstCurve.Count; i++)
        {
            OneLineCurveCurveData curveData = _modelOneLineCurve.levelData.lstCurve[i];
            // Curves that can be traced both ways get no arrow.
            if (curveData.isOneWay == false)
            {
                continue;
            }
            var goArrow = Instantiate(_arrowPrefab, transform);
            if (curveData.isBezier)
            {
                BezierCurve2 curve = (BezierCurve2)_modelOneLineCurve.lstCurveModel[i].curve;
                // The arrow sits at the curve's parameter midpoint and is rotated to the tangent
                // there; for example a tangent of (0, 1) gives Atan2 = 90 degrees, pointing up.
                goArrow.transform.localPosition = (Vector2)curve.GetPosition(0.5f);
                Vector2d tangent = curve.TangentT(0.5f);
                goArrow.transform.localEulerAngles = new Vector3(0, 0, Mathf.Rad2Deg * Mathf.Atan2((float)tangent.y, (float)tangent.x));
            }
            else
            {
                // For a straight segment, midpoint of the endpoints, rotated along point1 to
                // point2; for example (0,0) to (2,2) places it at (1,1) at 45 degrees.
                goArrow.transform.localPosition = (Vector2)(curveData.point1 + curveData.point2) / 2;
                goArrow.transform.localEulerAngles = new Vector3(0, 0, Mathf.Rad2Deg * Mathf.Atan2((float)(curveData.point2.y - curveData.point1.y), (float)(curveData.point2.x - curveData.point1.x)));
            }
            _lstArrow.Add(goArrow);
        }
    }

    private void DestroyAllArrow()
    {
        for (int i = 0; i < _lstArrow.Count; i++)
        {
            Destroy(_lstArrow[i]);
        }
        _lstArrow = null;
    }

    private void DestroyAllEffect()
    {
        if (_pointEffect != null)
        {
            Destroy(_pointEffect);
        }
        if (_failPointEffect != null)
        {
            Destroy(_failPointEffect);
        }
    }

    private void SetCurrDrawingCurve(Vector2 touchPos)
    {
        // Loops so that one touch sample can commit several curves in a row, since the start point
        // moves to each committed curve's far end and the model is asked again from there; it
        // stops only when the model reports no curve (-1) or a curve that is still partly traced.
        while (true)
        {
            double t;
            bool isReverse;
            // t is the traced parameter along the curve and isReverse says it is traced from
            // point2 towards point1.
            int curveIndex = _modelOneLineCurve.GetDrawingCurve(touchPos, out t, out isReverse);
            if (curveIndex == -1)
            {
                _drawingCurve.SetActive(false);
                break;
            }
            // Partly traced: only the drawing preview is updated and nothing is committed.
            if (_modelOneLineCurve.CheckCurveDrawComplete(curveIndex, t, isReverse) == false)
            {
                _controllerOneLineCurve.UpdateDrawingCurve(curveIndex, t, isReverse);
                break;
            }

            OneLineCurveCurveData curveData = _modelOneLineCurve.levelData.lstCurve[curveIndex];
            _controllerOneLineCurve.AddDrawCurve(curveIndex, isReverse);

            // The new start point is the end reached: point2 when traced forward, point1 when
            // traced in reverse.
            int pointIndex = _modelOneLineCurve.lstAllPoint.IndexOf(isReverse ? curveData.point1 : curveData.point2);
            _controllerOneLineCurve.SetCurrStartPoint(pointIndex);

            // Clears the preview so the next pass of the loop starts a fresh curve from the new
            // start point.
            _controllerOneLineCurve.UpdateDrawingCurve(-1, -1, false);

            // On completion input is locked through parent so no further touches reach the model.
            if (_modelOneLineCurve.CheckComplete())
            {
                CompleteHandle();                
                parent.touchable = false;
            }
        }
    }

    private void CompleteHandle()
    {
        GamePlayMonitor.CompleteGame();
        // Clearing the start point makes the next start-point event return early, so no point
        // effect is moved after completion.
        _controllerOneLineCurve.SetCurrStartPoint(-1);
    }

    private void RefreshDrawingCurveT()
    {
        // Called after the drawing-curve event, so a cleared curve (-1) leaves the last shape in
        // place; the object is hidden elsewhere.
        OneLineCurveDrawingCurveModel drawingCurveModel = _modelOneLineCurve.currDrawingCurve;
        if (drawingCurveModel.curveIndex == -1)
        {
            return;
        }

        OneLineCurveCurveData curveData = _modelOneLineCurve.levelData.lstCurve[drawingCurveModel.curveIndex];
        OneLineCurveCurveModel curveModel = _modelOneLineCurve.lstCurveModel[drawingCurveModel.curveIndex];
        if (curveData.isBezier)
        {
            _drawingCurve.GetComponent<CurveRenderer>().SetBezierCurve2d((BezierCurve2)curveModel.curve, drawingCurveModel.t, drawingCurveModel.isReverse);
        }
        else
        {
            _drawingCurve.GetComponent<CurveRenderer>().SetSegment2d((Segment2d)curveModel.curve, drawingCurveModel.t, drawingCurveModel.isReverse);
        }
    }

    private void RefreshAllUVRect()
    {
        for (int i = 0; i < _lstPoint.Count; i++)
        {
            SetPointUVRect(i);
        }
        for (int i = 0; i < _lstCurve.Count; i++)
        {
            SetCurveUVRect(i);
        }
        SetDrawingCurveUVRect();
    }

    /// <summary>
    /// Picks the curve's sprite from its draw count: 0 shows the background (dashed for double
    /// links), a double link drawn once shows the dashed color, and anything else shows the solid
    /// color.
    /// </summary>
    private void SetCurveUVRect(int curveIndex)
    {
        OneLineCurveCurveData curveData = _modelOneLineCurve.levelData.lstCurve[curveIndex];
        OneLineCurveCurveModel curveModel = _modelOneLineCurve.lstCurveModel[curveIndex];
        string spName;
        if (curveModel.drawCount == 0)
        {
            if (curveData.isDoubleLink)
            {
                spName = "CurveDashBg";
            }
            else
            {
                spName = "CurveBg";
            }
        }
        else
        {
            // A double link needs two passes, so after one pass it stays dashed to show a pass is
            // left.
            if (curveData.isDoubleLink && curveModel.drawCount == 1)
            {
                // Sprite names are 1-based while mainColor is 0-based; mainColor 0 selects
                // "CurveDash1".
                spName = string.Format("CurveDash{0}", _modelOneLineCurve.mainColor + 1);
            }
            else
            {
                spName = string.Format("Curve{0}", _modelOneLineCurve.mainColor + 1);
            }
        }
        Sprite sp;
        if (_dicSprites.TryGetValue(spName, out sp) == false)
        {
            return;
        }
        LineRenderer render = _lstCurve[curveIndex].GetComponent<LineRenderer>();
        // Packs the sprite's normalized atlas rectangle into the RGBA channels; for example a
        // 64x64 sprite at (128, 0) in a 256x256 texture gives (0.5, 0, 0.25, 0.25).
        var color = new Color(sp.rect.x / sp.texture.width, sp.rect.y / sp.texture.height, sp.rect.width / sp.texture.width, sp.rect.height / sp.texture.height);
        render.startColor = color;
        render.endColor = color;
    }

    private void SetDrawingCurveUVRect()
    {
        // Nothing is drawn without both a start point and a curve being traced.
        if (_modelOneLineCurve.currStartPoint == -1 || _modelOneLineCurve.currDrawingCurve.curveIndex == -1)
        {
            return;
        }

        OneLineCurveCurveData curveData = _modelOneLineCurve.levelData.lstCurve[_modelOneLineCurve.currDrawingCurve.curveIndex];
        OneLineCurveCurveModel curveModel = _modelOneLineCurve.lstCurveModel[_modelOneLineCurve.currDrawingCurve.curveIndex];
        string spName;
        // The preview shows what the curve becomes after this pass: dashed for a double link not
        // yet drawn (one pass left), otherwise solid.
        if (curveData.isDoubleLink && curveModel.drawCount == 0)
        {
            spName = string.Format("CurveDash{0}", _modelOneLineCurve.mainColor + 1);
        }
        else
        {
            spName = string.Format("Curve{0}", _modelOneLineCurve.mainColor + 1);
        }
        Sprite sp;
        if (_dicSprites.TryGetValue(spName, out sp) == false)
        {
            return;
        }
        LineRenderer render = _drawingCurve.GetComponent<LineRenderer>();
        var color = new Color(sp.rect.x / sp.texture.width, sp.rect.y / sp.texture.height, sp.rect.width / sp.texture.width, sp.rect.height / sp.texture.height);
        render.startColor = color;
        render.endColor = color;
    }

    private void SetPointUVRect(int pointIndex)
    {
        Sprite sp;
        if (_dicSprites.TryGetValue(string.Format("Point{0}", _modelOneLineCurve.mainColor + 1), out sp) == false)
        {
            return;
        }
        Mesh mesh = _lstPoint[pointIndex].GetComponent<MeshFilter>().mesh;
        // Every vertex gets the same color, so the whole mesh carries one atlas rectangle.
        Color[] colors = new Color[mesh.vertexCount];
        var color = new Color(sp.rect.x / sp.texture.width, sp.rect.y / sp.texture.height, sp.rect.width / sp.texture.width, sp.rect.height / sp.texture.height);
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = color;
        }
        mesh.colors = colors;
    }

    private void SetArrowUVRect(int arrowIndex)
    {
        Sprite sp;
        if (_dicSprites.TryGetValue("Arrow", out sp) == false)
        {
            return;
        }
        Mesh mesh = _lstArrow[arrowIndex].GetComponent<MeshFilter>().mesh;
        Color[] colors = new Color[mesh.vertexCount];
        var color = new Color(sp.rect.x / sp.texture.width, sp.rect.y / sp.texture.height, sp.rect.width / sp.texture.width, sp.rect.height / sp.texture.height);
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = color;
        }
        mesh.colors = colors;
    }

    /// <summary>
    /// Assigns rising sorting orders from back to front: undrawn curves, drawn curves, the drawing
    /// curve, points, arrows, then the effects.
    /// </summary>
    private void RefreshAllSorting()
    {
        // Example: 3 curves with 1 drawn, 4 points and 1 arrow give undrawn curves 0 and 1, the
        // drawn curve 2, the drawing curve 3, points 4 to 7 and the arrow 8, leaving index at 9.
        int index = 0;
        for (int i = 0; i < _lstCurve.Count; i++)
        {
            if (_modelOneLineCurve.lstCurveModel[i].drawCount == 0)
            {
                _lstCurve[i].GetComponent<Renderer>().sortingOrder = index++;
            }
        }

        // Drawn curves are sorted after all undrawn ones, so colored lines cover background lines
        // where they cross.
        for (int i = 0; i < _lstCurve.Count; i++)
        {
            if (_modelOneLineCurve.lstCurveModel[i].drawCount > 0)
            {
                _lstCurve[i].GetComponent<Renderer>().sortingOrder = index++;
            }
        }

        _drawingCurve.GetComponent<Renderer>().sortingOrder = index++;

        for (int i = 0; i < _lstPoint.Count; i++)
        {
            _lstPoint[i].GetComponent<Renderer>().sortingOrder = index++;
        }

        for (int i = 0; i < _lstArrow.Count; i++)
        {
            _lstArrow[i].GetComponent<Renderer>().sortingOrder = index++;
        }
        
        // The index is raised before use, so in the example above the point effect gets 10 and the
        // fail effect 11; all renderers inside one effect share a single order.
        if (_pointEffect != null)
        {
            index++;
            foreach (var r in _pointEffect.GetComponentsInChildren<Renderer>())
            {
                r.sortingOrder = index;
            }
        }
        if (_failPointEffect != null)
        {
            index++;
            foreach (var r in _failPointEffect.GetComponentsInChildren<Renderer>())
            {
                r.sortingOrder = index;
            }
        }

        // Runs the registered callback after the orders change.
        if (_cacheRenderers != null)
        {
            _cacheRenderers();
        }
    }

    /// <summary>
    /// Replays the tip steps from tipDrawCount up to tipStep, animating each curve into place and
    /// committing it through the controller, with input locked throughout.
    /// </summary>
    private IEnumerator AutoDrawCurve()
    {
        parent.touchable = false;
        _drawingCurve.SetActive(true);
        // Only steps not yet drawn by an earlier tip are played; the range comes from the model.
        for (int i = _modelOneLineCurve.tipDrawCount; i < _modelOneLineCurve.tipStep; i++)
        {
            var tipData = _modelOneLineCurve.levelData.lstTip[i];
            var curveData = _modelOneLineCurve.levelData.lstCurve[tipData.curveIndex];
            var curveModel = _modelOneLineCurve.lstCurveModel[tipData.curveIndex];
            // Starts at the curve's starting end: 0 forward, or 1 when reversed, with the tween
            // running towards the other end.
            float t = tipData.isReverse ? 1 : 0;            
            // Each frame redraws the preview to t and reports it to the controller, so the model's
            // drawing-curve state follows the animation; the linear tween lasts 0.5 s and targets
            // this view so OnDestroy can kill it.
            DOTween.To(() =>
            {
                return t;
            }, value =>
            {
                t = value;
                if (curveData.isBezier)
                {
                    _drawingCurve.GetComponent<CurveRenderer>().SetBezierCurve2d((BezierCurve2)curveModel.curve, t, tipData.isReverse);
                }
                else
                {
                    _drawingCurve.GetComponent<CurveRenderer>().SetSegment2d((Segment2d)curveModel.curve, t, tipData.isReverse);
                }
                _controllerOneLineCurve.UpdateDrawingCurve(tipData.curveIndex, t, tipData.isReverse);
            }, tipData.isReverse ? 0 : 1, 0.5f).SetEase(Ease.Linear).SetTarget(this).OnComplete(() =>
            {
                // Commits the curve and moves the start point to the end reached, the same way as
                // in SetCurrDrawingCurve.
                _controllerOneLineCurve.AddDrawCurve(tipData.curveIndex, tipData.isReverse);

                int pointIndex = _modelOneLineCurve.lstAllPoint.IndexOf(tipData.isReverse ? curveData.point1 : curveData.point2);
                _controllerOneLineCurve.SetCurrStartPoint(pointIndex);
            });
            // The wait matches the tween's 0.5 s, so steps play one after another rather than at
            // the same time.
            yield return new WaitForSeconds(0.5F);
        }

        // After the last step, either the puzzle is solved and input stays locked, or input is
        // given back.
        if (_modelOneLineCurve.CheckComplete())
        {
            CompleteHandle();
        }
        else
        {
            parent.touchable = true;
        }
        // Clears the model's drawing curve and hides the preview once the sequence ends.
        _controllerOneLineCurve.UpdateDrawingCurve(-1, -1, false);
        _drawingCurve.SetActive(false);
    }

    /// <summary>
    /// Plays a retraction of the undone curve, the drawing animation run backwards, with input
    /// locked for 0.5 s.
    /// </summary>
    private IEnumerator ShowUndoEffect(OneLineCurveCurveDrawModel drawModel)
    {
        parent.touchable = false;
        _drawingCurve.SetActive(true);

        OneLineCurveCurveData curveData = _modelOneLineCurve.levelData.lstCurve[drawModel.curveIndex];
        OneLineCurveCurveModel curveModel = _modelOneLineCurve.lstCurveModel[drawModel.curveIndex];
        // Starts fully drawn (t = 1 forward, t = 0 reversed) and tweens back to the starting end.
        float t = drawModel.isReverse ? 0 : 1;
        if (curveData.isBezier)
        {
            _drawingCurve.GetComponent<CurveRenderer>().SetBezierCurve2d((BezierCurve2)curveModel.curve, t, drawModel.isReverse);
        }
        else
        {
            _drawingCurve.GetComponent<CurveRenderer>().SetSegment2d((Segment2d)curveModel.curve, t, drawModel.isReverse);
        }
        // The controller gets each value as well, so the model's drawing-curve state follows the
        // retraction.
        DOTween.To(() =>
        {
            return t;
        }, value =>
        {
            t = value;
            if (curveData.isBezier)
            {
                _drawingCurve.GetComponent<CurveRenderer>().SetBezierCurve2d((BezierCurve2)curveModel.curve, t, drawModel.isReverse);
            }
            else
            {
                _drawingCurve.GetComponent<CurveRenderer>().SetSegment2d((Segment2d)curveModel.curve, t, drawModel.isReverse);
            }
            _controllerOneLineCurve.UpdateDrawingCurve(drawModel.curveIndex, t, drawModel.isReverse);
        }, drawModel.isReverse ? 1 : 0, 0.5f).SetEase(Ease.Linear).SetTarget(this);        
        // Restores input after the same 0.5 s as the tween, without checking whether another
        // animation still holds the lock.
        yield return new WaitForSeconds(0.5F);

        parent.touchable = true;
        _drawingCurve.SetActive(false);
    }

    /// <summary>
    /// With no start point yet, the touch first picks the nearest point as the start, then starts
    /// tracing from the touch position.
    /// </summary>
    public void OnPlayViewTouchBegin(Vector2 touchPos)
    {
        if (_modelOneLineCurve.currStartPoint == -1)
        {
            int nearestPoint = _modelOneLineCurve.GetNearestPoint(touchPos);
            // In a guide level only the first tip's starting point is accepted: point2 if that tip
            // is reversed, otherwise point1.
            if (_modelOneLineCurve.isGuideLevel)
            {
                OneLineCurveTipData tipData = _modelOneLineCurve.levelData.lstTip[0];
                OneLineCurveCurveData curveData = _modelOneLineCurve.levelData.lstCurve[tipData.curveIndex];
                int guidePointIndex = _modelOneLineCurve.lstAllPoint.IndexOf(tipData.isReverse ? curveData.point2 : curveData.point1);
                if (nearestPoint != guidePointIndex)
                {
                    return;
                }
            }
            // -1 means no point was found near the touch, and the start point stays unset.
            if (nearestPoint != -1)
            {
                _controllerOneLineCurve.SetCurrStartPoint(nearestPoint);
            }
        }

        // Checked again because the branch above may have left the start point unset.
        if (_modelOneLineCurve.currStartPoint == -1)
        {
            return;
        }

        _drawingCurve.SetActive(true);
        SetCurrDrawingCurve(touchPos);
    }

    public void OnPlayViewTouchMove(Vector2 touchPos)
    {
        if (_modelOneLineCurve.currStartPoint == -1)
        {
            return;
        }

        SetCurrDrawingCurve(touchPos);
    }

    /// <summary>
    /// The start point is kept when the finger lifts, so the next touch resumes from it; only the
    /// preview is hidden.
    /// </summary>
    public void OnPlayViewTouchEnd(Vector2 touchPos)
    {
        if (_modelOneLineCurve.currStartPoint == -1)
        {
            return;
        }

        _drawingCurve.SetActive(false);
    }

    private void OnMainColorChange(object obj)
    {
        RefreshAllUVRect();
    }

    /// <summary>
    /// Moves the start marker to the new start point, swapping in the fail effect when no curve
    /// from that point can be drawn and the puzzle is not solved.
    /// </summary>
    private void OnCurrStartPointChange(object obj)
    {
        if (_modelOneLineCurve.currStartPoint == -1)
        {
            return;
        }

        if (_pointEffect != null)
            _pointEffect.SetActive(false);
        if (_failPointEffect != null)
            _failPointEffect.SetActive(false);

        GameObject go;
        // A dead end, with no drawable curve from this point while curves remain, shows the fail
        // effect.
        if (_modelOneLineCurve.GetLinkedCanDrawCurveList(_modelOneLineCurve.currStartPoint).Count == 0 && _modelOneLineCurve.CheckComplete() == false)
        {
            //不能继续画
            if (_failPointEffect == null)
            {
                _failPointEffect = Instantiate(_failPointEffectPrefab, transform);
            }
            go = _failPointEffect;

            if (_pointEffect != null)
                _pointEffect.SetActive(false);
        }
        else
        {
            if (_pointEffect == null)
            {
                _pointEffect = Instantiate(_pointEffectPrefab, transform);
            }
            go = _pointEffect;

            if (_failPointEffect != null)
                _failPointEffect.SetActive(false);
        }
        go.SetActive(true);
        // The effect is placed on the point object, which was positioned from the model's point
        // coordinates.
        go.transform.localPosition = _lstPoint[_modelOneLineCurve.currStartPoint].transform.localPosition;

        // Re-sorts so a newly created effect gets an order above the points and arrows.
        RefreshAllSorting();
    }

    private void OnCurrDrawingCurveUpdate(object obj)
    {
        SetDrawingCurveUVRect();
        RefreshDrawingCurveT();
    }

    private void OnAddCurve(object obj)
    {
        // The event payload for an added curve is its curve index.
        int curveIndex = (int)obj;
        SetCurveUVRect(curveIndex);
        RefreshAllSorting();
    }

    private void OnUndo(object obj)
    {
        // The undo payload carries the curve and direction that were removed.
        var drawModel = obj as OneLineCurveCurveDrawModel;
        SetCurveUVRect(drawModel.curveIndex);
        RefreshAllSorting();
        // The curve's own color and order are updated at once; the coroutine only animates the
        // preview on top of them.
        _coroutineUndo = StartCoroutine(ShowUndoEffect(drawModel));
    }

    private void OnReset(object obj)
    {
        RefreshAllUVRect();
        RefreshAllSorting();
    }

    private void OnTip(object obj)
    {
        RefreshAllUVRect();
        RefreshAllSorting();
        // A tip given before any start point sets one to the first tip's starting point, so
        // AutoDrawCurve begins from the right point.
        if (_modelOneLineCurve.currStartPoint == -1)
        {
            var tipData = _modelOneLineCurve.levelData.lstTip[0];
            OneLineCurveCurveData curveData = _modelOneLineCurve.levelData.lstCurve[tipData.curveIndex];
            _controllerOneLineCurve.SetCurrStartPoint(_modelOneLineCurve.lstAllPoint.IndexOf(tipData.isReverse ? curveData.point2 : curveData.point1));
        }
        // AutoDrawCurve locks input and commits the remaining tip curves one by one.
        _coroutineAutoDraw = StartCoroutine(AutoDrawCurve());
    }
}
