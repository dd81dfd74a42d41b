/*
 * Shows a small window holding one integer length, WidthOrHeight, laid out horizontally or, when
 * IsFlipped is set, vertically, and regenerates the window icon with that number and two arrow
 * shapes each time the value changes. Mouse drags on the move and size handles, the wheel and the
 * keyboard all reach the same few helpers, Resize, MoveEastWest, MoveNorthSouth and AdjustOpacity,
 * which change WidthOrHeight, Left, Top or Opacity. A drag works as a small state machine: a
 * mouse-down handler captures the mouse and records the start, GridMouseMove applies the offset,
 * and the button-up handler clears it. Application Settings carry the length, position,
 * orientation, colour indices and XML-serialized presets between runs; the constructor reads them
 * and SaveSettings writes them back when the window closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using seltemex.messschieber.Properties;

namespace seltemex.messschieber
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// True while a size drag is active. The mouse-down handlers set exactly one of these two
        /// flags and the button-up handler clears both.
        /// </summary>
        private bool _sizing;
        /// <summary>
        /// True while a move drag is active; GridMouseMove checks this flag before _sizing.
        /// </summary>
        private bool _moving;
        /// <summary>
        /// Pointer position at drag start, in screen coordinates. Window-relative coordinates would
        /// shift as the window moves under the pointer, which would break the delta.
        /// </summary>
        private Point _startPos;
        /// <summary>
        /// Window Left and Top at the start of a move drag; the new position is this point plus the
        /// total pointer offset.
        /// </summary>
        private Point _startLoc;
        /// <summary>
        /// WidthOrHeight at the start of a size drag. Each mouse move recomputes the value from
        /// this start and the total offset instead of adding up small steps.
        /// </summary>
        private int _startWidthOrHeight;
        /// <summary>
        /// Position in s_Brushes of the move handle colours. It is saved to settings and to
        /// presets, so it only makes sense against that list's order.
        /// </summary>
        private int _moveBrushIndex;
        /// <summary>
        /// Position in s_Brushes of the size handle colours, kept and saved the same way as
        /// _moveBrushIndex.
        /// </summary>
        private int _sizeBrushIndex;

        /// <summary>
        /// Baseline position of the number drawn into the 32x32 icon, in icon pixels.
        /// </summary>
        private readonly Point _iconTextOrigin = new Point(8, 20);
        private readonly Typeface _iconTypeface = new Typeface("Arial Narrow");

        /// <summary>
        /// Presets keyed by slot number 0 to 9. A key exists only for slots stored with Shift+digit
        /// or loaded from settings.
        /// </summary>
        private readonly Dictionary<int, ConfigItem> _presets = new Dictionary<int, ConfigItem>();

        /// <summary>
        /// Colour palette. Each entry holds a fill brush, a matching foreground brush and the value
        /// copied into UseBlack. Right-click cycling walks the entries in list order and wraps, and
        /// saved indices refer to these positions, so inserting or reordering entries changes the
        /// colours saved settings resolve to.
        /// </summary>
        private static readonly List<Tuple<SolidColorBrush, SolidColorBrush, bool>> s_Brushes =
            new List<Tuple<SolidColorBrush, SolidColorBrush, bool>>
            {
                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.Red, Brushes.Black, true),
                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.Tomato, Brushes.Black, true),

                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.Blue, Brushes.White, false),
                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.DeepSkyBlue, Brushes.Black, true),

                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.Green, Brushes.White, false),
                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.GreenYellow, Brushes.Black, true),

                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.BlueViolet, Brushes.White, false),
                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.Violet, Brushes.Black, true),

                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.DarkOrange, Brushes.Black, true),
                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.Yellow, Brushes.Black, true),

                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.Black, Brushes.White, false),
                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.DarkGray, Brushes.White, false),
                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.LightGray, Brushes.Black, true),
                new Tuple<SolidColorBrush, SolidColorBrush, bool>(Brushes.White, Brushes.Black, true)
            };

        /// <summary>
        /// Size arrow for the horizontal layout, drawn in 32x32 icon coordinates.
        /// WidthOrHeightUpdated picks between the horizontal and vertical shapes using IsFlipped.
        /// </summary>
        private readonly PathGeometry _sizerHorzGeom = new PathGeometry(new List<PathFigure>
        {
            new PathFigure(new Point(14, 9), new List<LineSegment>
            {
                new LineSegment(new Point(14, 6), true),
                new LineSegment(new Point(15, 5), true),
                new LineSegment(new Point(15, 8), true),
                new LineSegment(new Point(25, 8), true),
                new LineSegment(new Point(25, 9), true),
                new LineSegment(new Point(17, 9), true),
                new LineSegment(new Point(17, 11), true),
                new LineSegment(new Point(16, 13), true),
                new LineSegment(new Point(16, 9), true),
                new LineSegment(new Point(14, 9), true)
            }, false)
        });

        /// <summary>
        /// Move arrow for the horizontal layout, drawn in the same icon coordinates.
        /// </summary>
        private readonly PathGeometry _moverHorzGeom = new PathGeometry(new List<PathFigure>
        {
            new PathFigure(new Point(6, 8), new List<LineSegment>
            {
                new LineSegment(new Point(6, 11), true),
                new LineSegment(new Point(7, 13), true),
                new LineSegment(new Point(7, 9), true),
                new LineSegment(new Point(17, 9), true),
                new LineSegment(new Point(17, 8), true),
                new LineSegment(new Point(9, 8), true),
                new LineSegment(new Point(9, 6), true),
                new LineSegment(new Point(8, 5), true),
                new LineSegment(new Point(8, 8), true),
                new LineSegment(new Point(6, 8), true)
            }, false)
        });

        /// <summary>
        /// Size arrow used when IsFlipped is true.
        /// </summary>
        private readonly PathGeometry _sizerVertGeom = new PathGeometry(new List<PathFigure>
        {
            new PathFigure(new Point(16, 9), new List<LineSegment>
            {
                new LineSegment(new Point(13, 9), true),
                new LineSegment(new Point(12, 10), true),
                new LineSegment(new Point(15, 10), true),
                new LineSegment(new Point(15, 20), true),
                new LineSegment(new Point(16, 20), true),
                new LineSegment(new Point(16, 12), true),
                new LineSegment(new Point(18, 12), true),
                new LineSegment(new Point(20, 11), true),
                new LineSegment(new Point(16, 11), true),
                new LineSegment(new Point(16, 9), true)
            }, false)
        });

        /// <summary>
        /// Move arrow used when IsFlipped is true.
        /// </summary>
        private readonly PathGeometry _moverVertGeom = new PathGeometry(new List<PathFigure>
        {
            new PathFigure(new Point(16, 10), new List<LineSegment>
            {
                new LineSegment(new Point(16, 2), true),
                new LineSegment(new Point(20, 2), true),
                new LineSegment(new Point(18, 1), true),
                new LineSegment(new Point(15, 1), true),
                new LineSegment(new Point(15, 3), true),
                new LineSegment(new Point(12, 3), true),
                new LineSegment(new Point(11, 4), true),
                new LineSegment(new Point(15, 4), true),
                new LineSegment(new Point(15, 10), true),
                new LineSegment(new Point(16, 10), true)
            }, false)
        });

        /// <summary>
        /// One frozen 1-pixel pen per brush, so icon redraws during a drag reuse pens instead of
        /// building new ones each time.
        /// </summary>
        private readonly Dictionary<Brush, Pen> _penCache = new Dictionary<Brush, Pen>();

        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
            "CloseCommand", typeof(ICommand), typeof(MainWindow), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// The measured length. Its change callback redraws the icon, so every assignment,
        /// including the one in the constructor and each drag step, regenerates the bitmap.
        /// </summary>
        public static readonly DependencyProperty WidthOrHeightProperty = DependencyProperty.Register(
            "WidthOrHeight", typeof(int), typeof(MainWindow), new PropertyMetadata(0, WidthOrHeightUpdated));

        public static readonly DependencyProperty WidenCommandProperty = DependencyProperty.Register(
            "WidenCommand", typeof(ICommand), typeof(MainWindow), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty NarrowCommandProperty = DependencyProperty.Register(
            "NarrowCommand", typeof(ICommand), typeof(MainWindow), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty MoveRightCommandProperty = DependencyProperty.Register(
            "MoveRightCommand", typeof(ICommand), typeof(MainWindow), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty MoveLeftCommandProperty = DependencyProperty.Register(
            "MoveLeftCommand", typeof(ICommand), typeof(MainWindow), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty FlipCommandProperty = DependencyProperty.Register(
            "FlipCommand", typeof(ICommand), typeof(MainWindow), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// Has no change callback. Every place that toggles it calls WidthOrHeightUpdated itself so
        /// the icon's arrows follow the orientation.
        /// </summary>
        public static readonly DependencyProperty IsFlippedProperty = DependencyProperty.Register(
            "IsFlipped", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty MoveBrushProperty = DependencyProperty.Register("MoveBrush",
            typeof(Brush), typeof(MainWindow), new PropertyMetadata(default(Brush)));

        public static readonly DependencyProperty SizeBrushProperty = DependencyProperty.Register("SizeBrush",
            typeof(Brush), typeof(MainWindow), new PropertyMetadata(default(Brush)));

        public static readonly DependencyProperty MoveForegroundBrushProperty = DependencyProperty.Register(
            "MoveForegroundBrush", typeof(Brush), typeof(MainWindow), new PropertyMetadata(default(Brush)));

        public static readonly DependencyProperty SizeForegroundBrushProperty = DependencyProperty.Register(
            "SizeForegroundBrush", typeof(Brush), typeof(MainWindow), new PropertyMetadata(default(Brush)));

        public static readonly DependencyProperty HelpCommandProperty = DependencyProperty.Register(
            "HelpCommand", typeof(ICommand), typeof(MainWindow), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty MinimizeCommandProperty = DependencyProperty.Register(
            "MinimizeCommand", typeof(ICommand), typeof(MainWindow), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register(
            "IsLocked", typeof(bool), typeof(MainWindow), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty LockCommandProperty = DependencyProperty.Register(
            "LockCommand", typeof(ICommand), typeof(MainWindow), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty UnlockCommandProperty = DependencyProperty.Register(
            "UnlockCommand", typeof(ICommand), typeof(MainWindow), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty UseBlackProperty = DependencyProperty.Register(
            "UseBlack", typeof(bool), typeof(MainWindow), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HideLockButtonProperty = DependencyProperty.Register(
            "HideLockButton", typeof(bool), typeof(MainWindow), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HideMoveButtonsProperty = DependencyProperty.Register(
            "HideMoveButtons", typeof(bool), typeof(MainWindow), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HideSizeButtonsProperty = DependencyProperty.Register(
            "HideSizeButtons", typeof(bool), typeof(MainWindow), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HideFlipButtonProperty = DependencyProperty.Register(
            "HideFlipButton", typeof(bool), typeof(MainWindow), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HideMinimizeButtonProperty = DependencyProperty.Register(
            "HideMinimizeButton", typeof(bool), typeof(MainWindow), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HideHelpButtonProperty = DependencyProperty.Register(
            "HideHelpButton", typeof(bool), typeof(MainWindow), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HideCloseButtonProperty = DependencyProperty.Register(
            "HideCloseButton", typeof(bool), typeof(MainWindow), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Restores the saved state, assigns the brushes from the saved palette indices, builds the
        /// window, then wires the commands. The icon is redrawn again once the window has loaded.
        /// </summary>
        public MainWindow()
        {
            // NeedsUpdate drives a one-time Settings.Upgrade, which copies values from an earlier
            // application version's settings; clearing the flag stops it running on later starts
            // once settings are saved.
            if (Settings.Default.NeedsUpdate)
            {
                Settings.Default.Upgrade();
                Settings.Default.NeedsUpdate = false;
            }

            // This assignment already fires the WidthOrHeight callback and draws the icon.
            WidthOrHeight = Settings.Default.Value;
            Top = Settings.Default.Top;
            Left = Settings.Default.Left;
            IsFlipped = Settings.Default.Flipped;
            _moveBrushIndex = Settings.Default.MoveBrushColorIndex;
            _sizeBrushIndex = Settings.Default.SizeBrushColorIndex;

            MoveBrush = s_Brushes[_moveBrushIndex].Item1;
            SizeBrush = s_Brushes[_sizeBrushIndex].Item1;

            MoveForegroundBrush = s_Brushes[_moveBrushIndex].Item2;
            SizeForegroundBrush = s_Brushes[_sizeBrushIndex].Item2;

            // UseBlack follows only the move colour; the size colour never changes it.
            UseBlack = s_Brushes[_moveBrushIndex].Item3;

            InitializeComponent();

            CloseCommand = new DelegateCommand(Close);

            // The buttons step by 1; the keyboard and wheel paths can use 10.
            WidenCommand = new DelegateCommand(() => Resize(1));
            NarrowCommand = new DelegateCommand(() => Resize(-1));
            // When flipped, the left and right buttons move the window vertically, because the
            // measured axis is then vertical.
            MoveLeftCommand = new DelegateCommand(() => { if (IsFlipped) MoveNorthSouth(-1); else MoveEastWest(-1); });
            MoveRightCommand = new DelegateCommand(() => { if (IsFlipped) MoveNorthSouth(1); else MoveEastWest(1); });
            // IsFlipped has no change callback, so the icon is redrawn here to swap its arrow
            // shapes.
            FlipCommand = new DelegateCommand(() => { IsFlipped = !IsFlipped; WidthOrHeightUpdated(); });
            HelpCommand = new DelegateCommand(ShowHelp);
            LockCommand = new DelegateCommand(() => IsLocked = true);
            UnlockCommand = new DelegateCommand(() => IsLocked = false);
            MinimizeCommand = new DelegateCommand(() => WindowState = WindowState.Minimized);

            // Applies the Hide* flags from settings before the window is shown.
            UpdateVisibility();

            LoadPresets();

            // Redraws once the window is loaded, so the icon is drawn again after the window is
            // fully set up.
            Loaded += (sender, args) => WidthOrHeightUpdated();
        }

        public ICommand CloseCommand
        {
            get { return (ICommand) GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }

        public ICommand WidenCommand
        {
            get { return (ICommand) GetValue(WidenCommandProperty); }
            set { SetValue(WidenCommandProperty, value); }
        }

        public ICommand NarrowCommand
        {
            get { return (ICommand) GetValue(NarrowCommandProperty); }
            set { SetValue(NarrowCommandProperty, value); }
        }

        public ICommand MoveRightCommand
        {
            get { return (ICommand) GetValue(MoveRightCommandProperty); }
            set { SetValue(MoveRightCommandProperty, value); }
        }

        public ICommand MoveLeftCommand
        {
            get { return (ICommand) GetValue(MoveLeftCommandProperty); }
            set { SetValue(MoveLeftCommandProperty, value); }
        }

        public ICommand FlipCommand
        {
            get { return (ICommand) GetValue(FlipCommandProperty); }
            set { SetValue(FlipCommandProperty, value); }
        }

        public ICommand MinimizeCommand
        {
            get { return (ICommand) GetValue(MinimizeCommandProperty); }
            set { SetValue(MinimizeCommandProperty, value); }
        }

        public ICommand HelpCommand
        {
            get { return (ICommand) GetValue(HelpCommandProperty); }
            set { SetValue(HelpCommandProperty, value); }
        }

        public int WidthOrHeight
        {
            get { return (int) GetValue(WidthOrHeightProperty); }
            set { SetValue(WidthOrHeightProperty, value); }
        }

        public bool IsFlipped
        {
            get { return (bool) GetValue(IsFlippedProperty); }
            set { SetValue(IsFlippedProperty, value); }
        }

        public Brush MoveBrush
        {
            get { return (Brush) GetValue(MoveBrushProperty); }
            set { SetValue(MoveBrushProperty, value); }
        }

        public Brush SizeBrush
        {
            get { return (Brush) GetValue(SizeBrushProperty); }
            set { SetValue(SizeBrushProperty, value); }
        }

        public Brush MoveForegroundBrush
        {
            get { return (Brush) GetValue(MoveForegroundBrushProperty); }
            set { SetValue(MoveForegroundBrushProperty, value); }
        }

        public Brush SizeForegroundBrush
        {
            get { return (Brush) GetValue(SizeForegroundBrushProperty); }
            set { SetValue(SizeForegroundBrushProperty, value); }
        }

        public About AboutBox { get; set; }

        public bool IsLocked
        {
            get { return (bool) GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }

        public ICommand LockCommand
        {
            get { return (ICommand) GetValue(LockCommandProperty); }
            set { SetValue(LockCommandProperty, value); }
        }

        public ICommand UnlockCommand
        {
            get { return (ICommand) GetValue(UnlockCommandProperty); }
            set { SetValue(UnlockCommandProperty, value); }
        }

        public bool UseBlack
        {
            get { return (bool) GetValue(UseBlackProperty); }
            set { SetValue(UseBlackProperty, value); }
        }

        public bool HideLockButton
        {
            get { return (bool) GetValue(HideLockButtonProperty); }
            set { SetValue(HideLockButtonProperty, value); }
        }

        public bool HideMoveButtons
        {
            get { return (bool) GetValue(HideMoveButtonsProperty); }
            set { SetValue(HideMoveButtonsProperty, value); }
        }

        public bool HideSizeButtons
        {
            get { return (bool) GetValue(HideSizeButtonsProperty); }
            set { SetValue(HideSizeButtonsProperty, value); }
        }

        public bool HideFlipButton
        {
            get { return (bool) GetValue(HideFlipButtonProperty); }
            set { SetValue(HideFlipButtonProperty, value); }
        }

        public bool HideMinimizeButton
        {
            get { return (bool) GetValue(HideMinimizeButtonProperty); }
            set { SetValue(HideMinimizeButtonProperty, value); }
        }

        public bool HideHelpButton
        {
            get { return (bool) GetValue(HideHelpButtonProperty); }
            set { SetValue(HideHelpButtonProperty, value); }
        }

        public bool HideCloseButton
        {
            get { return (bool) GetValue(HideCloseButtonProperty); }
            set { SetValue(HideCloseButtonProperty, value); }
        }

        /// <summary>
        /// Draws a 32x32 icon: a black rounded square, the size arrow and then the move arrow, each
        /// filled and outlined in its current palette colour, and the value in 12-point GreenYellow
        /// text at _iconTextOrigin. It reads the fields and properties directly, so callers must
        /// update _sizeBrushIndex, _moveBrushIndex and IsFlipped before calling it.
        /// </summary>
        private void WidthOrHeightUpdated()
        {
            Icon = CreateBitmap(32, 32, 96, 96, (context) =>
            {
                var rect = new Rect(0, 0, 32, 32);

                context.DrawRoundedRectangle(Brushes.Black, null, rect, 5.0, 5.0);

                context.DrawGeometry(s_Brushes[_sizeBrushIndex].Item1, PenCache(s_Brushes[_sizeBrushIndex].Item1),
                    IsFlipped ? _sizerVertGeom : _sizerHorzGeom);
                context.DrawGeometry(s_Brushes[_moveBrushIndex].Item1, PenCache(s_Brushes[_moveBrushIndex].Item1),
                    IsFlipped ? _moverVertGeom : _moverHorzGeom);

                // The DPI scale from this window makes the text size match the monitor the window
                // is on.
                context.DrawText(
                    new FormattedText(WidthOrHeight.ToString("D"), System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, _iconTypeface, 12.0, Brushes.GreenYellow,
                        VisualTreeHelper.GetDpi(this).PixelsPerDip), _iconTextOrigin);
            });
        }

        /// <summary>
        /// Looks up the pen for a brush and creates one on first use. Freezing makes the pen
        /// read-only, so the same instance can be shared by every icon drawing.
        /// </summary>
        private Pen PenCache(Brush brush)
        {
            if (!_penCache.TryGetValue(brush, out var ret))
            {
                ret = new Pen(brush, 1.0);
                ret.Freeze();
                _penCache.Add(brush, ret);
            }

            return ret;
        }

        /// <summary>
        /// Dependency property change callback. It only passes the change on to the instance method
        /// that redraws the icon.
        /// </summary>
        private static void WidthOrHeightUpdated(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (!(dependencyObject is MainWindow obj))
            {
                return;
            }

            obj.WidthOrHeightUpdated();
        }

        /// <summary>
        /// Starts a move drag. The mouse is captured on LayoutRoot so move and button-up events
        /// keep arriving when the pointer leaves the window. If capture fails, no drag begins.
        /// </summary>
        private void MoveThingMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!LayoutRoot.CaptureMouse())
            {
                return;
            }

            _startPos = LayoutRoot.PointToScreen(e.GetPosition(LayoutRoot));
            _startLoc = new Point(Left, Top);

            _moving = true;
            _sizing = false;

            // Marking the event handled stops it from bubbling to other mouse handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Starts a size drag. When IsLocked is set, the size handle starts a move drag instead, so
        /// the length cannot change by mouse while locked.
        /// </summary>
        private void SizeThingMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsLocked)
            {
                MoveThingMouseLeftButtonDown(sender, e);
                return;
            }

            if (!LayoutRoot.CaptureMouse())
            {
                return;
            }

            _startPos = LayoutRoot.PointToScreen(e.GetPosition(LayoutRoot));
            _startWidthOrHeight = WidthOrHeight;

            _sizing = true;
            _moving = false;

            e.Handled = true;
        }

        /// <summary>
        /// Applies the active drag using the offset between the current and starting screen
        /// positions. An offset under 2 pixels on both axes is ignored. For example, a move drag
        /// that started at (100,100) with the window at (50,50) and reaches (130,100) puts Left at
        /// 80 and keeps Top at 50.
        /// </summary>
        private void GridMouseMove(object sender, MouseEventArgs e)
        {
            var pos = LayoutRoot.PointToScreen(e.GetPosition(LayoutRoot));

            // The early return also skips the cursor reset at the end, so small jitter does not
            // flicker the cursor.
            if (Math.Abs((pos - _startPos).Y) < 2.0 && Math.Abs((pos - _startPos).X) < 2.0)
            {
                return;
            }

            if (_moving)
            {
                Left = _startLoc.X + (pos - _startPos).X;
                Top = _startLoc.Y + (pos - _startPos).Y;
                Cursor = Cursors.SizeAll;
                e.Handled = true;
                return;
            }

            if (_sizing)
            {
                // Only the axis matching the orientation is used. For example, a start value of
                // 200 and a pointer 35 px to the right gives 235. Moving 250 px left gives -50,
                // which clamps to 0.
                WidthOrHeight = IsFlipped
                    ? Math.Max(0, _startWidthOrHeight + Convert.ToInt32((pos - _startPos).Y))
                    : Math.Max(0, _startWidthOrHeight + Convert.ToInt32((pos - _startPos).X));

                Cursor = IsFlipped ? Cursors.SizeNS : Cursors.SizeWE;

                e.Handled = true;
                return;
            }

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Ends any drag. Capture is released only if a drag had taken it, and both flags are
        /// cleared whichever handle was pressed.
        /// </summary>
        private void GridMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_moving || _sizing)
            {
                LayoutRoot.ReleaseMouseCapture();
            }

            _moving = false;
            _sizing = false;

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Alt+wheel changes opacity by 0.05 per event. Otherwise the wheel resizes by 1, or by 10
        /// with Ctrl, and Shift makes the top or left edge move instead of the far edge.
        /// </summary>
        private void GridMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                AdjustOpacity(e.Delta > 0 ? 0.05 : -0.05);
                e.Handled = true;
                return;
            }

            var delta = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ? 10 : 1;
            Resize(e.Delta > 0 ? delta : -delta,
                Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
        }

        /// <summary>
        /// Keyboard map. Home/End and PageUp/PageDown always move the window. The arrow keys move
        /// along the measured axis and resize along the other, with the roles set by IsFlipped.
        /// Digit keys recall presets, and Shift+digit stores them. Ctrl raises every step from 1 to
        /// 10.
        /// </summary>
        private void Me_KeyDown(object sender, KeyEventArgs e)
        {
            var delta = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ? 10 : 1;

            switch (e.Key)
            {
                case Key.PageUp:
                    MoveNorthSouth(-delta);
                    break;
                case Key.PageDown:
                    MoveNorthSouth(delta);
                    break;
                case Key.End:
                    MoveEastWest(delta);
                    break;
                case Key.Home:
                    MoveEastWest(-delta);
                    break;
                // Unflipped, Left moves the window; flipped, it shortens the length.
                case Key.Left:
                    if (IsFlipped)
                    {
                        Resize(-delta);
                    }
                    else
                    {
                        MoveEastWest(-delta);
                    }

                    break;
                // Unflipped, Up lengthens the length; flipped, it moves the window up.
                case Key.Up:
                    if (IsFlipped)
                    {
                        MoveNorthSouth(-delta);
                    }
                    else
                    {
                        Resize(delta);
                    }

                    break;
                case Key.Right:
                    if (IsFlipped)
                    {
                        Resize(delta);
                    }
                    else
                    {
                        MoveEastWest(delta);
                    }

                    break;
                case Key.Down:
                    if (IsFlipped)
                    {
                        MoveNorthSouth(delta);
                    }
                    else
                    {
                        Resize(-delta);
                    }

                    break;
                // The digit row and the number pad both map to the same slot.
                case Key.D0:
                case Key.NumPad0:
                    HandlePreset(0);
                    break;
                case Key.D1:
                case Key.NumPad1:
                case Key.Oem1:
                    HandlePreset(1);
                    break;
                case Key.D2:
                case Key.NumPad2:
                case Key.Oem2:
                    HandlePreset(2);
                    break;
                case Key.D3:
                case Key.NumPad3:
                case Key.Oem3:
                    HandlePreset(3);
                    break;
                case Key.D4:
                case Key.NumPad4:
                case Key.Oem4:
                    HandlePreset(4);
                    break;
                case Key.D5:
                case Key.NumPad5:
                case Key.Oem5:
                    HandlePreset(5);
                    break;
                case Key.D6:
                case Key.NumPad6:
                case Key.Oem6:
                    HandlePreset(6);
                    break;
                case Key.D7:
                case Key.NumPad7:
                case Key.Oem7:
                    HandlePreset(7);
                    break;
                case Key.D8:
                case Key.NumPad8:
                case Key.Oem8:
                    HandlePreset(8);
                    break;
                case Key.D9:
                case Key.NumPad9:
                    HandlePreset(9);
                    break;
                // Copies the plain integer value as text.
                case Key.C:
                    Clipboard.SetText(WidthOrHeight.ToString("D"));
                    break;
                case Key.D:
                    Duplicate();
                    break;
                // Same as FlipCommand: toggles the orientation, then redraws the icon because
                // IsFlipped has no callback.
                case Key.F:
                    IsFlipped = !IsFlipped;
                    WidthOrHeightUpdated();
                    break;
                case Key.H:
                    ShowHelp();
                    break;
                case Key.L:
                    IsLocked = !IsLocked;
                    break;
                case Key.M:
                    // Toggles between minimized and normal; any other state becomes Normal.
                    WindowState = WindowState == WindowState.Normal ? WindowState.Minimized : WindowState.Normal;
                    break;
                case Key.O:
                    // Resets opacity to fully opaque after Alt+wheel or +/- changes.
                    Opacity = 1.0;
                    break;
                case Key.X:
                    Close();
                    break;
                case Key.OemPlus:
                case Key.Add:
                    AdjustOpacity(0.05);
                    break;
                case Key.OemMinus:
                case Key.Subtract:
                    AdjustOpacity(-0.05);
                    break;
            }
        }

        /// <summary>
        /// Starts a second copy of the running executable. With DuplicateExact set, the current
        /// state is saved first, so the new instance's constructor reads this window's length,
        /// position, colours and presets.
        /// </summary>
        private void Duplicate()
        {
            if (Settings.Default.DuplicateExact)
            {
                SaveSettings();
            }

            System.Diagnostics.Process.Start(Assembly.GetEntryAssembly()?.Location ?? "notepad.exe");
        }

        /// <summary>
        /// Changes the length by value and clamps it at 0. With topLeft, the sign flips and the
        /// window shifts by value, so the far edge stays put. For example, length 100 at Left 50
        /// with Resize(10, true) becomes length 90 at Left 60, and the right edge stays at 150.
        /// </summary>
        private void Resize(int value, bool topLeft = false)
        {
            WidthOrHeight = Math.Max(0, WidthOrHeight + (topLeft ? -value : value));

            if (!topLeft)
            {
                return;
            }

            if (IsFlipped)
            {
                MoveNorthSouth(value);
            }
            else
            {
                MoveEastWest(value);
            }
        }

        /// <summary>
        /// Shifts the window horizontally by value in device-independent units.
        /// </summary>
        private void MoveEastWest(int value)
        {
            Left += value;
        }

        /// <summary>
        /// Shifts the window vertically by value in device-independent units.
        /// </summary>
        private void MoveNorthSouth(int value)
        {
            Top += value;
        }

        /// <summary>
        /// Keeps opacity between 0.1 and 1.0, so the window never fades out completely. For
        /// example, 0.12 minus 0.05 gives 0.1, not 0.07.
        /// </summary>
        private void AdjustOpacity(double value)
        {
            Opacity = Math.Max(0.1, Math.Min(1.0, Opacity + value));
        }

        /// <summary>
        /// With Shift held, saves a snapshot of colours, position (rounded to whole units), length,
        /// orientation and opacity into the slot, overwriting anything already there. Without
        /// Shift, restores the slot; an empty slot does nothing.
        /// </summary>
        private void HandlePreset(int index)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                _presets[index] = new ConfigItem
                {
                    Index = index,
                    SizeBrushIndex = _sizeBrushIndex,
                    MoveBrushIndex = _moveBrushIndex,
                    Top = Convert.ToInt32(Top),
                    Left = Convert.ToInt32(Left),
                    WidthOrHeight = WidthOrHeight,
                    IsFlipped = IsFlipped,
                    Opacity = Opacity
                };
                return;
            }

            if (!_presets.TryGetValue(index, out var item))
            {
                return;
            }

            // The indices are restored as well as the brushes, because the icon and later
            // right-click cycling read the indices.
            _sizeBrushIndex = item.SizeBrushIndex;
            _moveBrushIndex = item.MoveBrushIndex;

            SizeBrush = s_Brushes[item.SizeBrushIndex].Item1;
            MoveBrush = s_Brushes[item.MoveBrushIndex].Item1;

            MoveForegroundBrush = s_Brushes[item.MoveBrushIndex].Item2;
            SizeForegroundBrush = s_Brushes[item.SizeBrushIndex].Item2;

            UseBlack = s_Brushes[item.MoveBrushIndex].Item3;

            Top = item.Top;
            Left = item.Left;
            WidthOrHeight = item.WidthOrHeight;
            IsFlipped = item.IsFlipped;
            Opacity = item.Opacity;

            // Needed because IsFlipped and the brush indices have no change callbacks, and
            // WidthOrHeight fires only if its value changed.
            WidthOrHeightUpdated();
        }

        /// <summary>
        /// Toggles the About window: the first call creates and shows it with this window as owner,
        /// and the next call closes it and drops the reference.
        /// </summary>
        private void ShowHelp()
        {
            if (AboutBox == null)
            {
                AboutBox = new About(this) { Owner = this };
                AboutBox.Show();
            }
            else
            {
                AboutBox.Close();
                AboutBox = null;
            }
        }

        /// <summary>
        /// Saves settings before base handling, so the state is written when the window starts
        /// closing.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();

            base.OnClosing(e);
        }

        /// <summary>
        /// Copies the live state into Settings.Default and writes it out. SavePresets runs before
        /// Save so the rebuilt preset list goes into the same write.
        /// </summary>
        private void SaveSettings()
        {
            Settings.Default.Value = WidthOrHeight;
            Settings.Default.Top = Convert.ToInt32(Top);
            Settings.Default.Left = Convert.ToInt32(Left);
            Settings.Default.Flipped = IsFlipped;
            Settings.Default.MoveBrushColorIndex = _moveBrushIndex;
            Settings.Default.SizeBrushColorIndex = _sizeBrushIndex;
            SavePresets();
            Settings.Default.Save();
        }

        /// <summary>
        /// Right-click on the move handle advances to the next palette entry and wraps after the
        /// last one (13 back to 0). It does nothing when LockColors is set. UseBlack is updated
        /// here because it follows the move colour.
        /// </summary>
        private void MoveThingMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Settings.Default.LockColors)
            {
                return;
            }

            if (++_moveBrushIndex >= s_Brushes.Count)
            {
                _moveBrushIndex = 0;
            }

            MoveBrush = s_Brushes[_moveBrushIndex].Item1;
            MoveForegroundBrush = s_Brushes[_moveBrushIndex].Item2;

            UseBlack = s_Brushes[_moveBrushIndex].Item3;

            // The icon's move arrow uses the new index.
            WidthOrHeightUpdated();
        }

        /// <summary>
        /// Cycles the size handle colour the same way. UseBlack is left alone because only the move
        /// colour drives it.
        /// </summary>
        private void SizeThingMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Settings.Default.LockColors)
            {
                return;
            }

            if (++_sizeBrushIndex >= s_Brushes.Count)
            {
                _sizeBrushIndex = 0;
            }

            SizeBrush = s_Brushes[_sizeBrushIndex].Item1;
            SizeForegroundBrush = s_Brushes[_sizeBrushIndex].Item2;
            WidthOrHeightUpdated();
        }

        /// <summary>
        /// Rebuilds the preset dictionary from the saved XML strings. A missing collection means no
        /// presets. If two entries share an Index, the later one wins.
        /// </summary>
        private void LoadPresets()
        {
            if (Settings.Default.UserPresets == null)
            {
                return;
            }

            foreach (var item in Settings.Default.UserPresets)
            {
                var config = Deserialize<ConfigItem>(item);
                _presets[config.Index] = config;
            }
        }

        /// <summary>
        /// Replaces the saved preset strings with one XML string per dictionary entry, creating the
        /// collection first if settings have none.
        /// </summary>
        private void SavePresets()
        {
            if (Settings.Default.UserPresets == null)
            {
                Settings.Default.UserPresets = new System.Collections.Specialized.StringCollection();
            }

            Settings.Default.UserPresets.Clear();

            foreach (var preset in _presets)
            {
                Settings.Default.UserPresets.Add(Serialize(preset.Value));
            }
        }

        /// <summary>
        /// Records drawing commands into a DrawingVisual and rasterizes it. The using block closes
        /// the drawing context, which finishes the recording before Render reads it. At 96 dpi one
        /// drawing unit is one pixel, so a 32x32 size matches the icon geometry.
        /// </summary>
        private static BitmapSource CreateBitmap(int width, int height, double dpiX, double dpiY,
            Action<DrawingContext> render)
        {
            var visual = new DrawingVisual();

            using (var dc = visual.RenderOpen())
            {
                render(dc);
            }

            var bitmap = new RenderTargetBitmap(width, height, dpiX, dpiY, PixelFormats.Default);

            bitmap.Render(visual);

            return bitmap;
        }

        /// <summary>
        /// Turns an object into an XML string for a settings string collection. Null in gives null
        /// out. The XmlWriter is disposed before ToString so all buffered output has reached the
        /// StringWriter.
        /// </summary>
        private static string Serialize<T>(T value) where T : class
        {
            if (value == null)
            {
                return null;
            }

            var serializer = new XmlSerializer(typeof(T));

            var settings = new XmlWriterSettings
            {
                Encoding = new UnicodeEncoding(false, false),
                Indent = false,
                OmitXmlDeclaration = false
            };

            using (var textWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    serializer.Serialize(xmlWriter, value);
                }

                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Reverses Serialize. A null or empty string gives null without calling the serializer.
        /// </summary>
        private static T Deserialize<T>(string xml) where T : class
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default;
            }

            var serializer = new XmlSerializer(typeof(T));

            var settings = new XmlReaderSettings();

            using (var textReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(textReader, settings))
            {
                return (T) serializer.Deserialize(xmlReader);
            }
        }

        /// <summary>
        /// Copies each Hide* flag from settings into its dependency property. It is public, so it
        /// can be called again to apply changed settings to a window that is already open.
        /// </summary>
        public void UpdateVisibility()
        {
            HideMoveButtons = Settings.Default.HideMoveButtons;
            HideSizeButtons = Settings.Default.HideSizeButtons;
            HideFlipButton = Settings.Default.HideFlipButton;
            HideLockButton = Settings.Default.HideLockButton;
            HideMinimizeButton = Settings.Default.HideMinimizeButton;
            HideHelpButton = Settings.Default.HideHelpButton;
            HideCloseButton = Settings.Default.HideCloseButton;
        }
    }
}
