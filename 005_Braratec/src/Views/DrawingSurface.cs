/*
 * A WinUI Canvas that turns pointer input into freehand polyline strokes, cuts strokes with a
 * rectangular eraser, and keeps an undo/redo history. Each pointer press starts a stroke keyed by
 * pointer id, moves append points, and a release pushes an AddStrokeOp. In eraser mode, one
 * pointer drives a session whose net removals and additions become a single ReplaceStrokesOp on
 * release. RemoveStroke and AddStroke are shared by live erasing and history replay, so they keep
 * _strokes, Children and the session sets in step. Pen and eraser settings are read from the
 * CameraIni service and written back to it.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Braratec.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Windows.Foundation;
using Windows.UI;
using Colors = Microsoft.UI.Colors;
using Rectangle = Microsoft.UI.Xaml.Shapes.Rectangle;

namespace Braratec.Views
{
    /// <summary>
    /// Pen strokes exist twice: as a Stroke in _strokes and as its Polyline in Children.
    /// RemoveStroke, AddStroke, StartStroke and Clear change both together, and history replay
    /// relies on that.
    /// </summary>
    public class DrawingSurface : Canvas
    {
        /// <summary>
        /// The most recently applied op is on top. Undo moves one op from _undo to _redo, and Redo
        /// moves it back.
        /// </summary>
        private readonly Stack<ICanvasOp> _undo = new();
        private readonly Stack<ICanvasOp> _redo = new();

        public bool CanUndo => _undo.Count > 0;
        public bool CanRedo => _redo.Count > 0;

        /// <summary>
        /// Raised only when the flag actually flips, e.g. on the first push into an empty history,
        /// not on every push.
        /// </summary>
        public event EventHandler CanUndoChanged;
        public event EventHandler CanRedoChanged;

        /// <summary>
        /// Callers capture the flag before changing the stacks and pass it in; comparing it with
        /// the current value decides whether to raise.
        /// </summary>
        private void RaiseCanUndoChanged(bool oldCanUndo)
        {
            if (oldCanUndo != CanUndo)
                CanUndoChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseCanRedoChanged(bool oldCanRedo)
        {
            if (oldCanRedo != CanRedo)
                CanRedoChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseCanUndoRedoChanged(bool oldCanUndo, bool oldCanRedo)
        {
            RaiseCanUndoChanged(oldCanUndo);
            RaiseCanRedoChanged(oldCanRedo);
        }

        /// <summary>
        /// Pops the latest op, reverts it through RemoveStroke/AddStroke, and parks it on the redo
        /// stack. An empty history does nothing and raises no events.
        /// </summary>
        public void Undo()
        {
            if (_undo.Count == 0)
                return;

            var oldCanUndo = CanUndo;
            var oldCanRedo = CanRedo;

            var op = _undo.Pop();
            op.Undo(this);
            _redo.Push(op);

            RaiseCanUndoRedoChanged(oldCanUndo, oldCanRedo);
        }

        /// <summary>
        /// Replays the op most recently undone and returns it to the undo stack. Unlike PushOp it
        /// keeps the rest of the redo stack, so several redos can follow each other.
        /// </summary>
        public void Redo()
        {
            if (_redo.Count == 0)
                return;

            var oldCanUndo = CanUndo;
            var oldCanRedo = CanRedo;

            var op = _redo.Pop();
            op.Redo(this);
            _undo.Push(op);

            RaiseCanUndoRedoChanged(oldCanUndo, oldCanRedo);
        }

        /// <summary>
        /// Records a newly performed change. Clearing _redo means that after an undo, any new
        /// stroke or erase discards the undone branch: undo twice, then draw, and CanRedo is false.
        /// </summary>
        private void PushOp(ICanvasOp op)
        {
            var oldCanUndo = CanUndo;
            var oldCanRedo = CanRedo;

            _undo.Push(op);
            _redo.Clear();

            RaiseCanUndoRedoChanged(oldCanUndo, oldCanRedo);
        }

        /// <summary>
        /// Shared removal path for undo/redo and live erasing. During an erase session, a stroke
        /// created earlier in the same session just cancels out of _eraseSessionAdded; otherwise it
        /// is recorded as removed. The session sets therefore hold only the net change against the
        /// state at press time.
        /// </summary>
        private void RemoveStroke(Stroke stroke)
        {
            _strokes.Remove(stroke);
            Children.Remove(stroke.Polyline);

            if (_isErasingSession)
            {
                if (!_eraseSessionAdded.Remove(stroke))
                    _eraseSessionRemoved.Add(stroke);
            }

            // Drops any pointer mapping that still refers to this stroke, so later moves from that
            // pointer stop extending a stroke that is off the canvas. When nothing matches,
            // FirstOrDefault yields the default pair, which the check below rejects.
            var active = _activeStrokes.FirstOrDefault(kv => kv.Value == stroke);
            if (!active.Equals(default(KeyValuePair<uint, Stroke>)))
                _activeStrokes.Remove(active.Key);
        }

        /// <summary>
        /// Re-adding a stroke that is already present is ignored, which keeps Children free of
        /// duplicates. The stroke keeps its stored Z, so restored or split strokes reappear at
        /// their original depth without using _nextZ. In an erase session, re-adding a stroke
        /// removed earlier in the same session cancels that removal.
        /// </summary>
        private void AddStroke(Stroke stroke)
        {
            if (_strokes.Contains(stroke)) return;

            _strokes.Add(stroke);
            Children.Add(stroke.Polyline);
            SetZIndex(stroke.Polyline, stroke.Z);

            if (_isErasingSession)
            {
                if (!_eraseSessionRemoved.Remove(stroke))
                    _eraseSessionAdded.Add(stroke);
            }
        }

        /// <summary>
        /// One drawn line. Points holds the coordinates used for erasing, Polyline is the rendered
        /// copy, and color and thickness are read back from the Polyline. Bounds is meaningful only
        /// after UpdateStrokeBounds has run; Z is the Canvas z-index.
        /// </summary>
        private sealed class Stroke
        {
            /// <summary>
            /// Falls back to black when the brush is missing or is not a solid color.
            /// </summary>
            public Color Color => (Polyline.Stroke as SolidColorBrush)?.Color ?? Colors.Black;
            public double Thickness => Polyline.StrokeThickness;

            public List<Point> Points { get; } = new();
            public Polyline Polyline { get; } = new Polyline();

            public Rect Bounds { get; set; }

            public int Z { get; set; }
        }

        private interface ICanvasOp
        {
            void Undo(DrawingSurface s);
            void Redo(DrawingSurface s);
        }

        /// <summary>
        /// History entry for one finished pen stroke; the same Stroke instance is removed and
        /// re-added, so its Polyline is reused, not rebuilt.
        /// </summary>
        private sealed class AddStrokeOp : ICanvasOp
        {
            private readonly Stroke _stroke;
            public AddStrokeOp(Stroke stroke) => _stroke = stroke;

            public void Undo(DrawingSurface s) => s.RemoveStroke(_stroke);
            public void Redo(DrawingSurface s) => s.AddStroke(_stroke);
        }

        /// <summary>
        /// History entry for an erase session or a Clear: the strokes that disappeared and the
        /// split pieces that appeared. The constructor copies both sequences, so callers can clear
        /// their own collections afterwards.
        /// </summary>
        private sealed class ReplaceStrokesOp : ICanvasOp
        {
            private readonly List<Stroke> _removed;
            private readonly List<Stroke> _added;

            public ReplaceStrokesOp(IEnumerable<Stroke> removed, IEnumerable<Stroke> added)
            {
                _removed = removed.ToList();
                _added = added.ToList();
            }

            /// <summary>
            /// Added pieces go first, then the originals come back, restoring the pre-erase
            /// picture; Redo runs the reverse order.
            /// </summary>
            public void Undo(DrawingSurface s)
            {
                foreach (var st in _added) s.RemoveStroke(st);
                foreach (var st in _removed) s.AddStroke(st);
            }

            public void Redo(DrawingSurface s)
            {
                foreach (var st in _removed) s.RemoveStroke(st);
                foreach (var st in _added) s.AddStroke(st);
            }
        }

        /// <summary>
        /// Strokes still being drawn, keyed by pointer id so that several touches can draw at once.
        /// </summary>
        private readonly Dictionary<uint, Stroke> _activeStrokes = new();
        /// <summary>
        /// All strokes on the canvas, including those still in progress.
        /// </summary>
        private readonly List<Stroke> _strokes = new();
        /// <summary>
        /// Increasing z-index source, so each new pen stroke lands above earlier ones; only
        /// Clear(true) resets it.
        /// </summary>
        private int _nextZ;

        /// <summary>
        /// Net changes of the current eraser drag, kept by RemoveStroke/AddStroke and turned into
        /// one ReplaceStrokesOp on release.
        /// </summary>
        private readonly HashSet<Stroke> _eraseSessionRemoved = new();
        private readonly HashSet<Stroke> _eraseSessionAdded = new();

        /// <summary>
        /// Only one pointer erases at a time; this holds its id during a drag, and _lastEraserPos
        /// holds its previous position for interpolation.
        /// </summary>
        private uint? _activeEraserPointerId;
        private Point? _lastEraserPos;
        private bool _isErasingSession;
        /// <summary>
        /// Chooses where the eraser indicator reads its rotation: CameraIni (with scaling) when
        /// true, the Angle property otherwise.
        /// </summary>
        public bool IsMainBoard { get; set; } = true;


        /// <summary>
        /// The transparent background makes empty areas of the canvas hit-testable, so presses
        /// there reach the handlers below; a null background would let them pass through.
        /// </summary>
        public DrawingSurface()
        {
            UseLayoutRounding = false;
            Background = new SolidColorBrush(Colors.Transparent);
            PointerPressed += OnPointerPressed;
            PointerMoved += OnPointerMoved;
            PointerReleased += OnPointerReleased;
            PointerCanceled += OnPointerCanceled;
            PointerCaptureLost += OnPointerCaptureLost;
            // Applies the mode for the initial WriteType value before any binding sets it.
            SwitchMode();
            Loaded += DrawingSurface_Loaded;
        }

        /// <summary>
        /// Detaches itself first, so loading the control again later does not reapply the saved pen
        /// settings.
        /// </summary>
        private void DrawingSurface_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= DrawingSurface_Loaded;
            InitWriteBoard();
        }

        /// <summary>
        /// Pushes the saved values through the property setters, which also write them back and
        /// save the config. The eraser height is derived, not loaded: an EraseWidth of 40 with
        /// eraserScale 1.59 gives 63.6.
        /// </summary>
        private void InitWriteBoard()
        {
            var config = Ioc.Default.GetService<CameraIni>();
            CurrentThickness = config.WriteThickness;
            CurrentColor = config.WriteColor;
            EraserWidth = config.EraseWidth;
            EraserHeight = config.EraseWidth * eraserScale;
        }

        Rectangle _eraserIndicator;

        /// <summary>
        /// Height-to-width ratio applied to the eraser when its size is loaded from the config.
        /// </summary>
        public double eraserScale = 1.59;

        /// <summary>
        /// Each assignment changes the brush for new strokes and saves it to CameraIni at once;
        /// existing strokes keep the brush they were created with.
        /// </summary>
        public Color CurrentColor
        {
            get => currentColor;
            set
            {
                currentColor = value;
                Ioc.Default.GetService<CameraIni>().WriteColor = value;
                Ioc.Default.GetService<CameraIni>().Save();
            }
        }
        public double CurrentThickness
        {
            get => currentThickness;
            set
            {
                currentThickness = value;
                Ioc.Default.GetService<CameraIni>().WriteThickness = value;
                Ioc.Default.GetService<CameraIni>().Save();
            }
        }
        /// <summary>
        /// Set by SwitchMode from WriteType and read by the pointer handlers on each event.
        /// </summary>
        public bool IsEraserMode { get; set; }
        /// <summary>
        /// Setting a size also resets the real size used for hit testing; UpdateEraserIndicator
        /// later swaps the real width and height for quarter-turn rotations.
        /// </summary>
        public double EraserWidth
        {
            get => eraserWidth;
            set { eraserWidth = value; realEraserWidth = value; Ioc.Default.GetService<CameraIni>().EraseWidth = value; Ioc.Default.GetService<CameraIni>().Save(); }
        }
        public double EraserHeight
        {
            get => eraserHeight;
            set { eraserHeight = value; realEraserHeight = value; Ioc.Default.GetService<CameraIni>().EraseHeight = value; Ioc.Default.GetService<CameraIni>().Save(); }
        }

        private Color currentColor;
        private double currentThickness;
        private double eraserWidth;
        private double eraserHeight;
        private double realEraserWidth;
        private double realEraserHeight;

        /// <summary>
        /// When true, any eraser touch clears the whole board instead of cutting a rectangle.
        /// </summary>
        public bool EraseFullVisibleArea { get; set; } = false;

        /// <summary>
        /// Creates the eraser image lazily on press; HideEraserIndicator discards it on release, so
        /// each drag builds a new one. It uses the rotate and scale transforms kept as fields, sits
        /// above strokes at z-index 9999, and ignores hit testing so it never takes input from the
        /// pointer it follows.
        /// </summary>
        private void EnsureEraserIndicator()
        {
            if (_eraserIndicator != null) return;

            _eraserIndicator = new Rectangle
            {
                IsHitTestVisible = false,
                StrokeThickness = 0,
                Stroke = new SolidColorBrush(Colors.DodgerBlue),
            };

            _eraserIndicator.Fill = new ImageBrush
            {
                ImageSource = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri("ms-appx:///Resources/Images/eraser.png")),
                Stretch = Stretch.Fill
            };
            // Rotation and scale happen around the rectangle's center, so the image stays centered
            // on the pointer at any angle.
            _eraserIndicator.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);

            var grp = new TransformGroup();
            grp.Children.Add(rotateTransform);
            grp.Children.Add(scaleTransform);

            _eraserIndicator.RenderTransform = grp;
            Children.Add(_eraserIndicator);

            SetZIndex(_eraserIndicator, 9999);
        }

        /// <summary>
        /// Sizes and places the indicator at the pointer and also sets realEraserWidth/Height,
        /// which EraseAt uses for the hit rectangle. For a quarter-turn the two are swapped: with
        /// width 40, height 63.6 and angle 90, the hit area is 63.6 wide and 40 tall.
        /// </summary>
        private void UpdateEraserIndicator(Point center)
        {
            if (_eraserIndicator == null) return;
            _eraserIndicator.Width = EraserWidth;
            _eraserIndicator.Height = EraserHeight;

            if (IsMainBoard)
            {
                var ini = Ioc.Default.GetService<CameraIni>();
                // The angle is truncated to int; -90 and 270 both count as quarter-turns through %
                // 180, while 0 and 180 keep the axes.
                int modAngle = (int)ini.Angle.GetValueOrDefault();
                double scaleX = 1;
                double scaleY = 1;
                // Horizontal and Vertical from the config become the X/Y scale directly at 0 or
                // 180 degrees and are swapped otherwise; missing values default to 1.
                if (modAngle % 180 == 0)
                {
                    scaleX = ini.Horizontal!.GetValueOrDefault(1);
                    scaleY = ini.Vertical!.GetValueOrDefault(1);
                }
                else
                {
                    scaleX = ini.Vertical!.GetValueOrDefault(1);
                    scaleY = ini.Horizontal!.GetValueOrDefault(1);
                }

                rotateTransform.Angle = modAngle * -1;
                scaleTransform.ScaleX = scaleX;
                scaleTransform.ScaleY = scaleY;

                if ((modAngle) % 180 != 0)
                {
                    realEraserWidth = EraserHeight;
                    realEraserHeight = EraserWidth;
                }
                else
                {
                    realEraserWidth = EraserWidth;
                    realEraserHeight = EraserHeight;
                }
            }
            else
            {
                // Secondary boards rotate by their own Angle and are never scaled.
                rotateTransform.Angle = Angle * -1;
                if ((Angle) % 180 != 0)
                {
                    realEraserWidth = EraserHeight;
                    realEraserHeight = EraserWidth;
                }
                else
                {
                    realEraserWidth = EraserWidth;
                    realEraserHeight = EraserHeight;
                }
            }

            // Offsets use the unrotated size because the render transform turns the rectangle
            // about its center, which stays on the pointer.
            SetLeft(_eraserIndicator, center.X - (EraserWidth / 2));
            SetTop(_eraserIndicator, center.Y - (EraserHeight / 2));
        }

        ScaleTransform scaleTransform = new ScaleTransform();
        RotateTransform rotateTransform = new RotateTransform();
        public int Angle { get; set; }

        private void HideEraserIndicator()
        {
            if (_eraserIndicator == null) return;

            Children.Remove(_eraserIndicator);
            _eraserIndicator = null;
        }
        /// <summary>
        /// Changing the value reapplies the mode through SwitchMode.
        /// </summary>
        public static readonly DependencyProperty WriteTypeProperty =
            DependencyProperty.Register(
                nameof(WriteType),
                typeof(WriteType),
                typeof(DrawingSurface),
                new PropertyMetadata(default(WriteType), OnWriteTypeChanged));

        private static void OnWriteTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DrawingSurface c)
            {
                c.SwitchMode();
            }
        }

        public WriteType WriteType
        {
            get => (WriteType)GetValue(WriteTypeProperty);
            set => SetValue(WriteTypeProperty, value);
        }


        /// <summary>
        /// Select turns off hit testing, so pointer input reaches whatever lies beneath the canvas;
        /// Write and Erase turn it on and pick pen or eraser. Other values leave the current state
        /// unchanged.
        /// </summary>
        private void SwitchMode()
        {
            switch (WriteType)
            {
                case WriteType.Select:
                    IsHitTestVisible = false;
                    break;
                case WriteType.Write:
                    IsHitTestVisible = true;
                    IsEraserMode = false;
                    break;
                case WriteType.Erase:
                    IsHitTestVisible = true;
                    IsEraserMode = true;
                    break;
            }
        }

        /// <summary>
        /// The first point goes into both Points and the Polyline. The stroke is added to _strokes
        /// and Children directly, not through AddStroke, and gets no history entry until EndStroke.
        /// </summary>
        private void StartStroke(uint pointerId, Point position)
        {
            position = ClampToCanvas(position);

            var stroke = new Stroke
            {
                Z = _nextZ++
            };
            stroke.Points.Add(position);

            stroke.Polyline.Points.Add(position);
            stroke.Polyline.Stroke = new SolidColorBrush(CurrentColor);
            stroke.Polyline.StrokeThickness = CurrentThickness;
            stroke.Polyline.StrokeLineJoin = PenLineJoin.Round;
            stroke.Polyline.StrokeStartLineCap = PenLineCap.Round;
            stroke.Polyline.StrokeEndLineCap = PenLineCap.Round;

            Children.Add(stroke.Polyline);
            SetZIndex(stroke.Polyline, stroke.Z);

            _activeStrokes[pointerId] = stroke;
            _strokes.Add(stroke);
        }

        private void ContinueStroke(uint pointerId, Point position)
        {
            if (!_activeStrokes.TryGetValue(pointerId, out var stroke))
                return;

            position = ClampToCanvas(position);

            // Squared-distance test: a move of (0.2, 0.2) gives 0.08 and is dropped, while (0.3,
            // 0.3) gives 0.18 and is kept.
            var lastPoint = stroke.Points[^1];
            var dx = position.X - lastPoint.X;
            var dy = position.Y - lastPoint.Y;

            // 小于 0.3 像素的移动直接忽略，减少碎片段
            if (dx * dx + dy * dy < 0.1)
                return;

            stroke.Points.Add(position);
            stroke.Polyline.Points.Add(position);
        }

        /// <summary>
        /// Finishes a pen stroke. Bounds are computed now because EraseAt relies on them, then the
        /// stroke becomes one undoable AddStrokeOp. An unknown pointer id, such as a second end for
        /// the same pointer, does nothing.
        /// </summary>
        private void EndStroke(uint pointerId)
        {
            if (_activeStrokes.TryGetValue(pointerId, out var stroke))
            {
                UpdateStrokeBounds(stroke);
                _activeStrokes.Remove(pointerId);
                PushOp(new AddStrokeOp(stroke));
            }
        }

        /// <summary>
        /// Axis-aligned box of the points, grown on each side by half the pen width plus 1 px.
        /// Points (10,20) and (30,50) with thickness 4 give a rect at (7,17) sized 26 x 36.
        /// </summary>
        private void UpdateStrokeBounds(Stroke stroke)
        {
            if (stroke.Points.Count == 0) return;

            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;

            foreach (var p in stroke.Points)
            {
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }

            var half = stroke.Thickness / 2.0;
            var pad = 1.0;

            stroke.Bounds = new Windows.Foundation.Rect(
                minX - half - pad,
                minY - half - pad,
                (maxX - minX) + (half + pad) * 2,
                (maxY - minY) + (half + pad) * 2
            );

        }

        /// <summary>
        /// Cuts one eraser-sized rectangle out of each finished stroke it touches. Changes go
        /// through RemoveStroke/AddStroke, so during a drag they are only collected in the session
        /// sets; nothing is pushed to history here.
        /// </summary>
        private void EraseAt(Point position)
        {
            position = ClampToCanvas(position);

            // Clear(false) also ends the eraser drag and pushes its own ReplaceStrokesOp for the
            // whole board.
            if (EraseFullVisibleArea)
            {
                Clear(false);
                return;
            }

            // Strokes still being drawn by other pointers are left untouched.
            var activeSet = new HashSet<Stroke>(_activeStrokes.Values);

            var removed = new List<Stroke>();
            var added = new List<Stroke>();


            double eraserWidth = realEraserWidth;  // 横向宽度
            double eraserHeight = realEraserHeight; // 纵向高度


            // 创建矩形橡皮擦区域
            var eraserRect = new Windows.Foundation.Rect(
                position.X - eraserWidth / 2,
                position.Y - eraserHeight / 2,
                eraserWidth,
                eraserHeight
            );

            // The part of the eraser hanging off the canvas is trimmed; if nothing remains, there
            // is nothing to erase. Before layout the rectangle is used as is.
            if (TryGetCanvasRect(out var canvasRect))
            {
                eraserRect.Intersect(canvasRect);
                if (eraserRect.IsEmpty) return;
            }


            foreach (var stroke in _strokes.ToList())
            {
                if (activeSet.Contains(stroke)) continue;

                // 先用 Bounds 快速排除没碰到的
                var b = stroke.Bounds;
                // Because the bounds include half the pen width plus padding, a stroke whose line
                // passes just outside the eraser still reaches CarveOutRect. It then comes back as
                // one piece equal to the original and is swapped for that copy.
                if (b.Right < eraserRect.Left || b.Left > eraserRect.Right ||
                    b.Bottom < eraserRect.Top || b.Top > eraserRect.Bottom)
                    continue;


                // 核心：切掉矩形内的段
                var parts = CarveOutRect(stroke.Points, eraserRect);

                // No pieces means the stroke has fewer than two points or its segments lie within
                // the eraser. The containment check decides removal, so a single-point stroke
                // inside the rectangle is removed and one outside it is kept.
                if (parts.Count == 0)
                {
                    // 点集为空或者完全被包含，可以选择直接删除该 Stroke
                    // 只有当原 Stroke 非空且被包含在擦除区域中时，才算删除
                    if (stroke.Points.Count > 0 && stroke.Points.All(pt => eraserRect.Contains(pt)))
                        removed.Add(stroke);

                    continue;
                }

                // 有被切到的部分
                removed.Add(stroke);

                // Each surviving piece becomes a new stroke with the original's Z, color and
                // width; pieces with fewer than two points are dropped.
                foreach (var part in parts)
                {
                    if (part.Count < 2) continue;

                    var newS = new Stroke { Z = stroke.Z };
                    newS.Points.AddRange(part);

                    // 复制笔宽/颜色等属性
                    newS.Polyline.Stroke = new SolidColorBrush(stroke.Color);
                    newS.Polyline.StrokeThickness = stroke.Thickness;
                    newS.Polyline.StrokeLineJoin = PenLineJoin.Round;
                    newS.Polyline.StrokeStartLineCap = PenLineCap.Round;
                    newS.Polyline.StrokeEndLineCap = PenLineCap.Round;

                    // 复制点
                    foreach (var pt in part) newS.Polyline.Points.Add(pt);

                    UpdateStrokeBounds(newS);
                    added.Add(newS);
                }
            }

            // Removal runs before addition, so each original is recorded as removed before its
            // pieces are recorded as added.
            if (removed.Count == 0 && added.Count == 0)
                return;

            foreach (var s in removed)
                RemoveStroke(s);

            foreach (var s in added)
                AddStroke(s);

        }

        /// <summary>
        /// Turns the net session changes into one undo step, so a whole drag is undone at once. A
        /// drag that changed nothing adds no history entry and leaves the redo stack intact.
        /// </summary>
        private void CommitEraseSessionIfNeeded()
        {
            if (!_isErasingSession)
                return;

            _isErasingSession = false;

            if (_eraseSessionRemoved.Count == 0 && _eraseSessionAdded.Count == 0)
            {
                _eraseSessionRemoved.Clear();
                _eraseSessionAdded.Clear();
                return;
            }

            PushOp(new ReplaceStrokesOp(_eraseSessionRemoved, _eraseSessionAdded));

            _eraseSessionRemoved.Clear();
            _eraseSessionAdded.Clear();
        }

        /// <summary>
        /// The border is drawn by a separate Rectangle child; a change to either property rebuilds
        /// or removes it.
        /// </summary>
        public static readonly Microsoft.UI.Xaml.DependencyProperty BorderBrushProperty =
            Microsoft.UI.Xaml.DependencyProperty.Register(
                nameof(BorderBrush),
                typeof(Microsoft.UI.Xaml.Media.Brush),
                typeof(DrawingSurface),
                new Microsoft.UI.Xaml.PropertyMetadata(null, OnBorderVisualChanged));

        public Microsoft.UI.Xaml.Media.Brush BorderBrush
        {
            get => (Microsoft.UI.Xaml.Media.Brush)GetValue(BorderBrushProperty);
            set => SetValue(BorderBrushProperty, value);
        }

        public static readonly Microsoft.UI.Xaml.DependencyProperty BorderThicknessProperty =
            Microsoft.UI.Xaml.DependencyProperty.Register(
                nameof(BorderThickness),
                typeof(double),
                typeof(DrawingSurface),
                new Microsoft.UI.Xaml.PropertyMetadata(0.0, OnBorderVisualChanged));

        public double BorderThickness
        {
            get => (double)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        private Microsoft.UI.Xaml.Shapes.Rectangle? _borderVisual;

        private static void OnBorderVisualChanged(Microsoft.UI.Xaml.DependencyObject d,
                                                  Microsoft.UI.Xaml.DependencyPropertyChangedEventArgs e)
        {
            if (d is DrawingSurface c)
                c.UpdateBorderVisual();
        }

        /// <summary>
        /// Created on demand and kept at z-index -9999, under all strokes.
        /// </summary>
        private void EnsureBorderVisual()
        {
            if (_borderVisual != null) return;

            _borderVisual = new Microsoft.UI.Xaml.Shapes.Rectangle
            {
                IsHitTestVisible = false, // 关键：只是视觉装饰，不参与命中测试
                Fill = null
            };

            // 放最底下
            this.Children.Add(_borderVisual);
            Microsoft.UI.Xaml.Controls.Canvas.SetZIndex(_borderVisual, -9999);
        }

        /// <summary>
        /// With no brush or a non-positive thickness, the rectangle is removed. Otherwise it is
        /// inset by half the thickness: a 200 x 100 canvas with thickness 4 gets a 196 x 96
        /// rectangle at (2,2). Before layout the brush and thickness are set, but sizing waits for
        /// ArrangeOverride.
        /// </summary>
        private void UpdateBorderVisual()
        {
            var t = BorderThickness;
            var brush = BorderBrush;

            if (t <= 0 || brush is null)
            {
                // 没有边框：移除视觉元素（可选）
                if (_borderVisual != null)
                {
                    this.Children.Remove(_borderVisual);
                    _borderVisual = null;
                }
                return;
            }

            EnsureBorderVisual();

            // 支持那种描边把视觉盖住一半的情况，让描边“内缩”一点
            _borderVisual!.Stroke = brush;
            _borderVisual.StrokeThickness = t;

            var w = this.ActualWidth;
            var h = this.ActualHeight;
            if (double.IsNaN(w) || double.IsNaN(h) || w <= 0 || h <= 0)
                return;

            _borderVisual.Width = Math.Max(0, w - t);
            _borderVisual.Height = Math.Max(0, h - t);
            Microsoft.UI.Xaml.Controls.Canvas.SetLeft(_borderVisual, t / 2);
            Microsoft.UI.Xaml.Controls.Canvas.SetTop(_borderVisual, t / 2);
        }

        protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size arrangeSize)
        {
            var result = base.ArrangeOverride(arrangeSize);
            UpdateBorderVisual(); // 尺寸改变时同步更新
            return result;
        }

        /// <summary>
        /// In eraser mode only the first pressed pointer starts a session; extra touches are marked
        /// handled and ignored. Capturing the pointer keeps its moves and release coming here even
        /// after it leaves the canvas. In pen mode each pointer gets its own stroke.
        /// </summary>
        private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
        {
            var point = e.GetCurrentPoint(this);

            if (IsEraserMode)
            {
                if (!_activeEraserPointerId.HasValue)
                {
                    // The session sets are emptied before the first EraseAt, so this press's
                    // changes start from zero.
                    _activeEraserPointerId = point.PointerId;
                    _lastEraserPos = point.Position;

                    _isErasingSession = true;
                    _eraseSessionRemoved.Clear();
                    _eraseSessionAdded.Clear();

                    EnsureEraserIndicator();
                    UpdateEraserIndicator(point.Position);
                    EraseAt(point.Position);

                    CapturePointer(e.Pointer);
                }
                e.Handled = true;
                return;
            }


            StartStroke(point.PointerId, point.Position);
            CapturePointer(e.Pointer);
            e.Handled = true;
        }

        /// <summary>
        /// Moves without contact (hover) are ignored, as are moves from pointers that are neither
        /// the eraser pointer nor drawing a stroke.
        /// </summary>
        private void OnPointerMoved(object sender, PointerRoutedEventArgs e)
        {
            var point = e.GetCurrentPoint(this);
            if (!point.IsInContact) return;

            if (IsEraserMode)
            {
                if (_activeEraserPointerId.HasValue && point.PointerId == _activeEraserPointerId.Value)
                {
                    var cur = point.Position;

                    //显示橡皮擦
                    UpdateEraserIndicator(cur);

                    // 插值补全：让快速拖动不中断
                    if (_lastEraserPos.HasValue)
                    {
                        // Fills gaps between move events by erasing at evenly spaced points along
                        // the straight line. For a real size of 40 x 63.6, the halves are 20 and
                        // 31.8, effectiveStep is about 37.6 and step about 15.0. A 50 px jump
                        // gives n = 3, so it erases at 15 and 30 px along, then at cur below.
                        double dist = Math.Sqrt(Dist2(cur, _lastEraserPos.Value));

                        // 根据橡皮擦大小动态调整插值步长
                        double effectiveWidth = Math.Max(1, realEraserWidth * 0.5);
                        double effectiveHeight = Math.Max(1, realEraserHeight * 0.5);
                        double effectiveStep = Math.Sqrt(effectiveWidth * effectiveWidth + effectiveHeight * effectiveHeight);

                        double step = Math.Max(2, effectiveStep * 0.4); // 可调步长比例

                        if (dist > step)
                        {
                            int n = (int)(dist / step);
                            double dx = (cur.X - _lastEraserPos.Value.X) / dist;
                            double dy = (cur.Y - _lastEraserPos.Value.Y) / dist;
                            // Starts at 1 because the previous position was already erased on the
                            // last event, and stops before n because cur is erased right after the
                            // loop.
                            for (int i = 1; i < n; i++)
                            {
                                var p = new Point(
                                    _lastEraserPos.Value.X + dx * i * step,
                                    _lastEraserPos.Value.Y + dy * i * step
                                );
                                EraseAt(p);
                            }
                        }
                    }

                    EraseAt(cur);
                    _lastEraserPos = cur;
                }
                e.Handled = true;
                return;
            }

            if (_activeStrokes.ContainsKey(point.PointerId))
            {
                ContinueStroke(point.PointerId, point.Position);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends the eraser session only for the pointer that started it, releasing capture and
        /// committing the drag as one op; in pen mode it closes that pointer's stroke.
        /// </summary>
        private void OnPointerReleased(object sender, PointerRoutedEventArgs e)
        {
            var point = e.GetCurrentPoint(this);

            if (IsEraserMode)
            {
                if (_activeEraserPointerId.HasValue && point.PointerId == _activeEraserPointerId.Value)
                {
                    _activeEraserPointerId = null;
                    _lastEraserPos = null;

                    HideEraserIndicator();

                    ReleasePointerCapture(e.Pointer);
                    CommitEraseSessionIfNeeded();
                }
                e.Handled = true;
                return;
            }

            EndStroke(point.PointerId);
            ReleasePointerCapture(e.Pointer);
            e.Handled = true;
        }

        /// <summary>
        /// A canceled contact is treated like a release, so the partial stroke or erase is kept and
        /// recorded.
        /// </summary>
        private void OnPointerCanceled(object sender, PointerRoutedEventArgs e)
        {
            OnPointerReleased(sender, e);
        }

        /// <summary>
        /// Capture can be lost without a release. This handler ends the stroke or session the same
        /// way but skips releasing capture. If a release already ended them, EndStroke finds no
        /// entry and the session flag is already off, so nothing is recorded twice.
        /// </summary>
        private void OnPointerCaptureLost(object sender, PointerRoutedEventArgs e)
        {
            var point = e.GetCurrentPoint(this);

            if (IsEraserMode)
            {
                if (_activeEraserPointerId.HasValue && point.PointerId == _activeEraserPointerId.Value)
                {
                    _activeEraserPointerId = null;
                    _lastEraserPos = null;

                    HideEraserIndicator();

                    CommitEraseSessionIfNeeded();
                }
                return;
            }

            EndStroke(point.PointerId);
        }

        /// <summary>
        /// Splits a polyline into the pieces lying outside rect. When a segment's clipped part is
        /// inside the rect, an outside start point ends the current piece at the entry point, and
        /// an outside end point starts a new piece at the exit point. A segment that misses the
        /// rect just extends the piece. With the square 0..10 and points (-5,5),(15,5), the result
        /// is [(-5,5),(0,5)] and [(10,5),(15,5)].
        /// </summary>
        private static List<List<Point>> CarveOutRect(IReadOnlyList<Point> pts, Rect rect)
        {
            bool Outside(Point s, Rect r) => !r.Contains(s);

            if (pts.Count < 2) return new();

            var res = new List<List<Point>>();
            List<Point> cur = null;

            for (int i = 0; i < pts.Count - 1; i++)
            {
                var a = pts[i]; var b = pts[i + 1];

                bool aOut = Outside(a, rect);
                bool bOut = Outside(b, rect);

                if (!TryClipSegmentToRect(a, b, rect, out var P, out var Q))
                {
                    if (aOut)
                    {
                        // NearlyEqual avoids repeating a point that is already the piece's last
                        // vertex.
                        cur ??= new() { a };
                        if (!NearlyEqual(cur[^1], b)) cur.Add(b);
                    }
                    continue;
                }

                if (aOut)
                {
                    cur ??= new() { a };
                    if (!NearlyEqual(cur[^1], P)) cur.Add(P);
                    res.Add(cur);
                    cur = null;
                }

                if (bOut)
                {
                    cur = new() { Q, b };
                }
            }

            if (cur != null && cur.Count >= 2) res.Add(cur);

            return res;
        }

        /// <summary>
        /// One edge test of Liang–Barsky clipping on the parameter t of a + t(b - a). A p near zero
        /// means the segment is parallel to the edge and is rejected only if it lies outside (q
        /// &lt; 0). A p &lt; 0 marks an entering edge that may raise t0, and p &gt; 0 a leaving
        /// edge that may lower t1. Returns false once the window [t0, t1] is empty.
        /// </summary>
        internal static bool ClipTest(double p, double q, ref double t0, ref double t1)
        {
            if (Math.Abs(p) < 1e-12) { if (q < 0) return false; return true; }
            var r = q / p;
            if (p < 0) { if (r > t1) return false; if (r > t0) t0 = r; }
            else { if (r < t0) return false; if (r < t1) t1 = r; }
            return true;
        }

        /// <summary>
        /// Applies the test to the left, right, top and bottom edges in turn, with t limited to
        /// [0,1]. For a=(-5,5), b=(15,5) and the square 0..10, the left edge gives t0 = 0.25 and
        /// the right edge t1 = 0.75. The vertical tests pass because dy = 0, so entry is (0,5) and
        /// exit is (10,5).
        /// </summary>
        private static bool TryClipSegmentToRect(Point a, Point b, Rect r, out Point entry, out Point exit)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double t0 = 0, t1 = 1;

            if (!ClipTest(-dx, a.X - r.Left, ref t0, ref t1)) { exit = entry = default; return false; }
            if (!ClipTest(dx, r.Right - a.X, ref t0, ref t1)) { exit = entry = default; return false; }
            if (!ClipTest(-dy, a.Y - r.Top, ref t0, ref t1)) { exit = entry = default; return false; }
            if (!ClipTest(dy, r.Bottom - a.Y, ref t0, ref t1)) { exit = entry = default; return false; }

            if (t1 < t0) { exit = entry = default; return false; }
            entry = new Point(a.X + t0 * dx, a.Y + t0 * dy);
            exit = new Point(a.X + t1 * dx, a.Y + t1 * dy);
            return true;
        }

        static double Dist2(Point p, Point q)
            => (p.X - q.X) * (p.X - q.X) + (p.Y - q.Y) * (p.Y - q.Y);

        static bool NearlyEqual(Point p, Point q, double eps = 1e-6)
            => Math.Abs(p.X - q.X) <= eps && Math.Abs(p.Y - q.Y) <= eps;

        static bool NearlyEqual(double a, double b, double eps = 1e-9)
            => Math.Abs(a - b) <= eps;

        /// <summary>
        /// Also counts strokes still being drawn, since StartStroke adds them to _strokes
        /// immediately.
        /// </summary>
        public bool HasStrokes() => _strokes.Count > 0;

        /// <summary>
        /// Removes every child and resets pointer and erase-session state. With isinit the history
        /// is wiped and z-order restarts at 0. Otherwise the removed strokes become one
        /// ReplaceStrokesOp so the clear can be undone, and clearing an already empty board only
        /// discards redo entries.
        /// </summary>
        public void Clear(bool isinit = false)
        {
            var oldCanUndo = CanUndo;
            var oldCanRedo = CanRedo;

            var old = _strokes.ToList();

            _activeStrokes.Clear();
            _strokes.Clear();
            // Children.Clear also drops the eraser image and the border rectangle; the border
            // field is reset here and rebuilt by the UpdateBorderVisual call at the end.
            Children.Clear();
            _borderVisual = null;

            _activeEraserPointerId = null;
            _lastEraserPos = null;
            HideEraserIndicator();

            _isErasingSession = false;
            _eraseSessionRemoved.Clear();
            _eraseSessionAdded.Clear();

            if (isinit)
            {
                _undo.Clear();
                _redo.Clear();
                _nextZ = 0;
                RaiseCanUndoRedoChanged(oldCanUndo, oldCanRedo);
            }
            else
            {
                if (old.Count > 0)
                    PushOp(new ReplaceStrokesOp(old, Array.Empty<Stroke>()));
                else
                {
                    _redo.Clear();
                    RaiseCanUndoRedoChanged(oldCanUndo, oldCanRedo);
                }
            }
            UpdateBorderVisual();
        }

        /// <summary>
        /// Fails before layout or at zero size, so callers fall back to unclamped coordinates
        /// instead of squashing everything to 0.
        /// </summary>
        private bool TryGetCanvasRect(out Rect rect)
        {
            var w = ActualWidth;
            var h = ActualHeight;

            // 未测量或无尺寸时先避免误判
            if (double.IsNaN(w) || double.IsNaN(h) || w <= 0 || h <= 0)
            {
                rect = default;
                return false;
            }

            rect = new Rect(0, 0, w, h);
            return true;
        }

        // 把点夹到画布范围里
        private Point ClampToCanvas(Point p)
        {
            // On an 800 x 600 canvas, (-10, 650) becomes (0, 600); before layout, points pass
            // through unchanged.
            if (!TryGetCanvasRect(out var r)) return p;

            return new Point(
                Math.Clamp(p.X, r.Left, r.Right),
                Math.Clamp(p.Y, r.Top, r.Bottom)
            );
        }
    }
}
