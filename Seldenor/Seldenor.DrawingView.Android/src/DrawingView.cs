using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Seldenor.DrawingView.Android.Layers;
using View = Android.Views.View;

namespace Seldenor.DrawingView.Android
{
    /// <summary>
    /// The annotation surface laid over the photo. A drag on an empty spot draws a new layer of the
    /// current Type and Color; a drag that starts on a layer selects it and moves it, or moves the
    /// end that was grabbed. Layers are kept in the view's coordinates and drawn in the order they
    /// were made.
    /// </summary>
    public class DrawingView : View, INotifyPropertyChanged
    {
        private readonly DrawingLayerFactory _layerFactory = new DrawingLayerFactory();
        private readonly List<DrawingLayerBase> _layers = new List<DrawingLayerBase>();

        private RectF _frame = new RectF(0, 0, 0, 0);
        private DrawingLayerBase _selectedLayer;

        /// <summary>
        /// The layer the current gesture is drawing; null when the gesture moves an existing layer.
        /// </summary>
        private DrawingLayerBase _newLayer;

        /// <summary>
        /// Which part of the selected layer the current gesture holds; No while nothing is moved.
        /// </summary>
        private DrawingTouch _touchType = DrawingTouch.No;
        private PointF _lastTouchPoint;
        private bool _hasMoved;

        public event PropertyChangedEventHandler PropertyChanged;

        public DrawingView(Context context) : base(context)
        {
        }

        /// <summary>
        /// The kind of layer the next drawing gesture makes.
        /// </summary>
        public DrawingType Type { get; set; }

        /// <summary>
        /// The colour of the layers drawn from now on; layers already drawn keep theirs.
        /// </summary>
        public Color Color { get; set; } = Color.Black;

        /// <summary>
        /// While true, touches are ignored.
        /// </summary>
        public bool IsBusy { get; set; }

        public bool HasSelectedLayer => _selectedLayer != null;

        public bool HasTextSelectedLayer => _selectedLayer is ITextDrawable;

        /// <summary>
        /// The text of the selected text layer; null when no text layer is selected. Setting it
        /// changes that layer's text as one undo step.
        /// </summary>
        public string DrawingText
        {
            get => (_selectedLayer as ITextDrawable)?.Text;
            set
            {
                if (_selectedLayer is ITextDrawable textDrawable)
                {
                    textDrawable.UpdateText(value);
                    Invalidate();
                }
            }
        }

        public bool IsEmpty => _layers.Count == 0;

        /// <summary>
        /// Undoes the last step of the selected layer. When the layer has no earlier step left it
        /// is removed and nothing is selected any more; true is returned then.
        /// </summary>
        public bool Revoke()
        {
            var layer = _selectedLayer;
            if (layer == null)
            {
                return true;
            }

            if (!layer.UndoUntilHidden())
            {
                Invalidate();
                return false;
            }

            SelectLayer(null);
            RemoveLayer(layer);
            Invalidate();
            return true;
        }

        /// <summary>
        /// Draws every layer, without selection marks, into the bitmap, scaled from the view's size
        /// to the bitmap's size, and returns the same bitmap. Before the view has a size the
        /// layers are drawn unscaled.
        /// </summary>
        public Bitmap RenderIntoImage(Bitmap bitmap)
        {
            var canvas = new Canvas(bitmap);
            canvas.Save();
            if (!_frame.IsEmpty)
            {
                // The canvas is scaled rather than each layer's frame, so the layers and their
                // undo steps stay as they are on screen.
                canvas.Scale(bitmap.Width / _frame.Width(), bitmap.Height / _frame.Height());
            }

            foreach (var layer in _layers.ToArray())
            {
                var isSelected = layer.IsSelected;
                layer.IsSelected = false;
                layer.OnDraw(canvas);
                layer.IsSelected = isSelected;
            }

            canvas.Restore();
            return bitmap;
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            // An empty size would scale every layer down to nothing, so it is not passed on.
            if (w <= 0 || h <= 0)
            {
                return;
            }

            _frame = new RectF(0, 0, w, h);
            foreach (var layer in _layers)
            {
                layer.SetFrame(_frame, true);
            }
            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            foreach (var layer in _layers)
            {
                layer.OnDraw(canvas);
            }
            _newLayer?.OnDraw(canvas);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (IsBusy)
            {
                return false;
            }

            var point = new PointF(e.GetX(), e.GetY());

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    TouchStarted(point);
                    break;
                case MotionEventActions.Move:
                    TouchMoved(point);
                    break;
                case MotionEventActions.Up:
                    TouchMoved(point);
                    TouchEnded();
                    break;
                case MotionEventActions.Cancel:
                    _newLayer = null;
                    TouchEnded();
                    break;
            }

            Invalidate();
            return true;
        }

        /// <summary>
        /// The selected layer is tried first, then the others from the top down; a miss starts a
        /// new layer.
        /// </summary>
        private void TouchStarted(PointF point)
        {
            _lastTouchPoint = point;
            _hasMoved = false;
            _newLayer = null;
            _touchType = DrawingTouch.No;

            var hitLayer = _selectedLayer != null && _selectedLayer.IsInsideShape(point) != DrawingTouch.No ? _selectedLayer : null;
            for (var i = _layers.Count - 1; hitLayer == null && i >= 0; i--)
            {
                if (_layers[i].IsInsideShape(point) != DrawingTouch.No)
                {
                    hitLayer = _layers[i];
                }
            }

            if (hitLayer != null)
            {
                SelectLayer(hitLayer);
                _touchType = hitLayer.IsInsideShape(point);
                return;
            }

            // The factory makes the layer from the first point; the drag then hands it each later
            // point through ChangeEndPoint, as the factory does when it is given all of them.
            SelectLayer(null);
            _layerFactory.Reset();
            _layerFactory.Add(point);
            _newLayer = _layerFactory.Create(_frame, Color, Type);
        }

        /// <summary>
        /// A point equal to the last one is skipped, so a tap without a drag changes nothing.
        /// </summary>
        private void TouchMoved(PointF point)
        {
            if (point.X == _lastTouchPoint.X && point.Y == _lastTouchPoint.Y)
            {
                return;
            }

            if (_newLayer != null)
            {
                _newLayer.ChangeEndPoint(point);
                _hasMoved = true;
            }
            else if (_touchType != DrawingTouch.No && _selectedLayer != null)
            {
                _selectedLayer.MoveDrawing(_touchType, _lastTouchPoint, point);
                _hasMoved = true;
            }

            _lastTouchPoint = point;
        }

        /// <summary>
        /// A drawn layer is kept and selected, so the undo button can take it back; a moved layer
        /// records its new place as one undo step.
        /// </summary>
        private void TouchEnded()
        {
            var newLayer = _newLayer;
            _newLayer = null;

            if (newLayer != null && _hasMoved && newLayer.HasEndPoint)
            {
                newLayer.SaveToHistory();
                AddLayer(newLayer);
                SelectLayer(newLayer);
            }
            else if (_touchType != DrawingTouch.No && _hasMoved)
            {
                _selectedLayer?.SaveToHistory();
            }

            _touchType = DrawingTouch.No;
            _hasMoved = false;
        }

        private void SelectLayer(DrawingLayerBase layer)
        {
            if (_selectedLayer == layer)
            {
                return;
            }

            if (_selectedLayer != null)
            {
                _selectedLayer.IsSelected = false;
            }

            _selectedLayer = layer;

            if (layer != null)
            {
                layer.IsSelected = true;
            }

            OnPropertyChanged(nameof(HasSelectedLayer));
        }

        private void AddLayer(DrawingLayerBase layer)
        {
            _layers.Add(layer);
            if (_layers.Count == 1)
            {
                OnPropertyChanged(nameof(IsEmpty));
            }
        }

        private void RemoveLayer(DrawingLayerBase layer)
        {
            if (_layers.Remove(layer) && _layers.Count == 0)
            {
                OnPropertyChanged(nameof(IsEmpty));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
