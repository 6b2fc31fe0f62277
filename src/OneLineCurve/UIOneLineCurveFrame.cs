/*
 * Opens a puzzle level: it builds a controller, which loads the level into the shared model, then
 * creates a PlayView child that gets the controller and a back reference to this frame. Touches go
 * to the play view. The undo, reset, tip and colour buttons go straight to the controller, whose
 * model events reach the view. All input is dropped while touchable is false.
 */
namespace UI.OneLineCurve
{
    using UnityEngine;

    /// <summary>
    /// The puzzle screen: opens a level on a play view and hands touches and buttons on, while touchable.
    /// </summary>
    public class UIOneLineCurveFrame : MonoBehaviour
    {
        /// <summary>
        /// Every input handler below checks this flag; Open sets it to true.
        /// </summary>
        public bool touchable;

        private OneLineCurveController _controller;
        private OneLineCurvePlayView _playView;

        public void Open(int level)
        {
            // Each Open makes a new controller and replaces the shared model's level state. The
            // earlier play view is not removed here, so a second Open without Close leaves two
            // PlayView children, and only the newer one gets touches.
            _controller = new OneLineCurveController();
            _controller.InitLevel(level);
            GameObject go = new GameObject("PlayView");
            go.transform.SetParent(transform);
            _playView = go.AddComponent<OneLineCurvePlayView>();
            _playView.SetController(_controller);
            _playView.parent = this;
            touchable = true;
        }

        public void Close()
        {
            Destroy(_playView.gameObject);
            _playView = null;
        }

        public void OnTouchBegin(Vector2 touchPos)
        {
            if (touchable)
            {
                _playView.OnPlayViewTouchBegin(touchPos);
            }
        }

        public void OnTouchMove(Vector2 touchPos)
        {
            if (touchable)
            {
                _playView.OnPlayViewTouchMove(touchPos);
            }
        }

        public void OnTouchEnd(Vector2 touchPos)
        {
            if (touchable)
            {
                _playView.OnPlayViewTouchEnd(touchPos);
            }
        }

        public void OnUndoClick()
        {
            if (touchable)
            {
                _controller.Undo();
            }
        }

        public void OnResetClick()
        {
            if (touchable)
            {
                _controller.Reset();
            }
        }

        public void OnTipClick()
        {
            if (touchable)
            {
                _controller.Tip();
            }
        }

        public void OnColorClick(int color)
        {
            if (touchable)
            {
                _controller.SetMainColor(color);
            }
        }
    }
}
