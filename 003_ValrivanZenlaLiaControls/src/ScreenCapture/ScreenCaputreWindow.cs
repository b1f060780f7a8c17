using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Valrivan.ZenlaLia.Controls.ScreenCapture
{
    /// <summary>
    /// Full-screen overlay over a picture of the screen, darkened outside the selection. Drag to
    /// select a region, drag inside it to move it, drag one of its eight handles to resize it.
    /// Double-click, Enter or the done button gives the region; the save button gives it to be
    /// saved; Esc, a right click or the cancel button gives up. The owner hears the outcome once
    /// the window has closed.
    /// </summary>
    internal class ScreenCaputreWindow : Window
    {
        private const double ThumbSize = 7;

        private readonly ScreenCaputre _owner;
        private readonly BitmapSource _screen;
        private readonly Canvas _canvas = new Canvas();
        private readonly RectangleGeometry _hole = new RectangleGeometry();
        private readonly Border _frame = new Border { BorderBrush = Brushes.DodgerBlue, BorderThickness = new Thickness(1), Background = Brushes.Transparent, Cursor = Cursors.SizeAll };
        private readonly StackPanel _toolBar = new StackPanel { Orientation = Orientation.Horizontal, Background = Brushes.White };
        private readonly List<Thumb> _thumbs = new List<Thumb>();

        /// <summary>
        /// In window coordinates; Empty while nothing is selected.
        /// </summary>
        private Rect _selection = Rect.Empty;
        private Point _dragStart;
        private Rect _dragStartSelection;
        private bool _selecting;
        private bool _moving;
        private BitmapSource _result;
        private bool _save;

        public ScreenCaputreWindow(ScreenCaputre owner, BitmapSource screen)
        {
            _owner = owner;
            _screen = screen;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            Focusable = true;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
            Cursor = Cursors.Cross;

            _canvas.Children.Add(new Image { Source = screen, Stretch = Stretch.Fill, Width = Width, Height = Height });
            _canvas.Children.Add(new Path
            {
                Fill = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)),
                Data = new GeometryGroup { FillRule = FillRule.EvenOdd, Children = { new RectangleGeometry(new Rect(0, 0, Width, Height)), _hole } },
                IsHitTestVisible = false
            });
            _canvas.Children.Add(_frame);
            foreach (ResizeThumbPlacement placement in Enum.GetValues(typeof(ResizeThumbPlacement)))
            {
                if (placement == ResizeThumbPlacement.None)
                {
                    continue;
                }
                var thumb = new Thumb { Tag = placement, Width = ThumbSize, Height = ThumbSize, Cursor = GetCursor(placement) };
                thumb.DragDelta += Thumb_DragDelta;
                _thumbs.Add(thumb);
                _canvas.Children.Add(thumb);
            }
            _toolBar.Children.Add(CreateButton("保存", () => Finish(true)));
            _toolBar.Children.Add(CreateButton("取消", Close));
            _toolBar.Children.Add(CreateButton("完成", () => Finish(false)));
            _canvas.Children.Add(_toolBar);
            Content = _canvas;
            UpdateSelection();
        }

        #region Input

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var point = e.GetPosition(_canvas);
            if (_selection.Contains(point))
            {
                if (e.ClickCount == 2)
                {
                    Finish(false);
                    return;
                }
                _moving = true;
            }
            else
            {
                _selecting = true;
                _selection = new Rect(point, point);
            }
            _dragStart = point;
            _dragStartSelection = _selection;
            CaptureMouse();
            UpdateSelection();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_selecting && !_moving)
            {
                return;
            }
            var point = e.GetPosition(_canvas);
            point = new Point(Clamp(point.X, 0, Width), Clamp(point.Y, 0, Height));
            if (_selecting)
            {
                _selection = new Rect(_dragStart, point);
            }
            else
            {
                // Moved as a whole and kept on the screen.
                var x = Clamp(_dragStartSelection.X + point.X - _dragStart.X, 0, Width - _dragStartSelection.Width);
                var y = Clamp(_dragStartSelection.Y + point.Y - _dragStart.Y, 0, Height - _dragStartSelection.Height);
                _selection = new Rect(x, y, _dragStartSelection.Width, _dragStartSelection.Height);
            }
            UpdateSelection();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!_selecting && !_moving)
            {
                return;
            }
            _selecting = false;
            _moving = false;
            ReleaseMouseCapture();
            // A click without a drag selects nothing.
            if (_selection.Width < 2 || _selection.Height < 2)
            {
                _selection = Rect.Empty;
            }
            UpdateSelection();
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else if (e.Key == Key.Enter)
            {
                Finish(false);
            }
        }

        /// <summary>
        /// Moves the edges the handle stands on; each edge stays on the screen and at least one
        /// unit away from the opposite one.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var placement = (ResizeThumbPlacement)((Thumb)sender).Tag;
            double left = _selection.Left, top = _selection.Top, right = _selection.Right, bottom = _selection.Bottom;
            int h = Horizontal(placement), v = Vertical(placement);
            if (h < 0)
            {
                left = Clamp(left + e.HorizontalChange, 0, right - 1);
            }
            else if (h > 0)
            {
                right = Clamp(right + e.HorizontalChange, left + 1, Width);
            }
            if (v < 0)
            {
                top = Clamp(top + e.VerticalChange, 0, bottom - 1);
            }
            else if (v > 0)
            {
                bottom = Clamp(bottom + e.VerticalChange, top + 1, Height);
            }
            _selection = new Rect(left, top, right - left, bottom - top);
            UpdateSelection();
        }

        #endregion

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _owner.OnFinished(_result, _save);
        }

        /// <summary>
        /// Cuts the selection out of the screen picture, at the picture's pixels, and closes.
        /// Does nothing while nothing is selected.
        /// </summary>
        private void Finish(bool save)
        {
            if (_selection.IsEmpty || _selection.Width < 1 || _selection.Height < 1)
            {
                return;
            }
            double scaleX = _screen.PixelWidth / Width, scaleY = _screen.PixelHeight / Height;
            int x = (int)Clamp(Math.Round(_selection.X * scaleX), 0, _screen.PixelWidth - 1);
            int y = (int)Clamp(Math.Round(_selection.Y * scaleY), 0, _screen.PixelHeight - 1);
            int width = (int)Clamp(Math.Round(_selection.Width * scaleX), 1, _screen.PixelWidth - x);
            int height = (int)Clamp(Math.Round(_selection.Height * scaleY), 1, _screen.PixelHeight - y);
            var region = new CroppedBitmap(_screen, new Int32Rect(x, y, width, height));
            region.Freeze();
            _result = region;
            _save = save;
            Close();
        }

        /// <summary>
        /// Places the hole in the mask, the frame, the handles and the tool bar; the handles and
        /// the tool bar show only while nothing is being dragged out or moved.
        /// </summary>
        private void UpdateSelection()
        {
            bool hasSelection = !_selection.IsEmpty;
            var idle = hasSelection && !_selecting && !_moving ? Visibility.Visible : Visibility.Collapsed;
            _hole.Rect = hasSelection ? _selection : new Rect();
            _frame.Visibility = hasSelection ? Visibility.Visible : Visibility.Collapsed;
            _toolBar.Visibility = idle;
            foreach (var thumb in _thumbs)
            {
                thumb.Visibility = idle;
            }
            if (!hasSelection)
            {
                return;
            }
            Canvas.SetLeft(_frame, _selection.X);
            Canvas.SetTop(_frame, _selection.Y);
            _frame.Width = _selection.Width;
            _frame.Height = _selection.Height;
            foreach (var thumb in _thumbs)
            {
                var placement = (ResizeThumbPlacement)thumb.Tag;
                Canvas.SetLeft(thumb, _selection.X + (Horizontal(placement) + 1) / 2.0 * _selection.Width - ThumbSize / 2);
                Canvas.SetTop(thumb, _selection.Y + (Vertical(placement) + 1) / 2.0 * _selection.Height - ThumbSize / 2);
            }
            // Under the selection's right end, or inside its bottom when the screen ends there.
            _toolBar.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var bar = _toolBar.DesiredSize;
            Canvas.SetLeft(_toolBar, Math.Max(0, _selection.Right - bar.Width));
            Canvas.SetTop(_toolBar, _selection.Bottom + 4 + bar.Height <= Height ? _selection.Bottom + 4 : Math.Max(0, _selection.Bottom - bar.Height - 4));
        }

        #region Helpers

        private static Button CreateButton(string text, Action action)
        {
            var button = new Button { Content = text, Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2), Cursor = Cursors.Arrow };
            button.Click += (sender, e) => action();
            return button;
        }

        /// <summary>
        /// -1 for a handle on the left edge, 1 on the right edge, 0 in the middle.
        /// </summary>
        private static int Horizontal(ResizeThumbPlacement placement)
        {
            switch (placement)
            {
                case ResizeThumbPlacement.LeftTop:
                case ResizeThumbPlacement.LeftCenter:
                case ResizeThumbPlacement.LeftBottom:
                    return -1;
                case ResizeThumbPlacement.RightTop:
                case ResizeThumbPlacement.RightCenter:
                case ResizeThumbPlacement.RightBottom:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// -1 for a handle on the top edge, 1 on the bottom edge, 0 in the middle.
        /// </summary>
        private static int Vertical(ResizeThumbPlacement placement)
        {
            switch (placement)
            {
                case ResizeThumbPlacement.LeftTop:
                case ResizeThumbPlacement.TopCenter:
                case ResizeThumbPlacement.RightTop:
                    return -1;
                case ResizeThumbPlacement.LeftBottom:
                case ResizeThumbPlacement.BottomCenter:
                case ResizeThumbPlacement.RightBottom:
                    return 1;
                default:
                    return 0;
            }
        }

        private static Cursor GetCursor(ResizeThumbPlacement placement)
        {
            int h = Horizontal(placement), v = Vertical(placement);
            if (h == 0)
            {
                return Cursors.SizeNS;
            }
            if (v == 0)
            {
                return Cursors.SizeWE;
            }
            return h == v ? Cursors.SizeNWSE : Cursors.SizeNESW;
        }

        private static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        #endregion
    }
}
