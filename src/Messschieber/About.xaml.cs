/*
 * Shows program information read from the assembly's attributes and lets the user edit nine
 * boolean options kept in the shared application settings. Each option property reads and writes
 * its setting directly and raises PropertyChanged only when the value really changes. A settings
 * handler then saves every change and asks the main window to update its button visibility. The
 * window is dragged by its layout root under mouse capture, and closing it clears the main
 * window's reference to it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using seltemex.messschieber.Properties;

namespace seltemex.messschieber;

/// <summary>
/// Interaktionslogik für About.xaml
/// </summary>
public sealed partial class About : INotifyPropertyChanged
{
    /// <summary>
    /// Owner window that is told to update visibility on setting changes and whose AboutBox
    /// reference is cleared on closing.
    /// </summary>
    private readonly MainWindow _mainWindow;
    /// <summary>
    /// True only while the constructor copies the settings into the properties, so SettingsChanged
    /// does nothing during that phase.
    /// </summary>
    private readonly bool _ignoreChanges;
    /// <summary>
    /// Mouse position in screen coordinates when a drag began; _startLoc holds the window's Left
    /// and Top at that moment.
    /// </summary>
    private Point _startPos;
    private Point _startLoc;
    /// <summary>
    /// True from a successful mouse capture until the button is released; only then does mouse
    /// movement move the window.
    /// </summary>
    private bool _moving;

    public About(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
        InitializeComponent();
        Properties.Settings.Default.PropertyChanged += SettingsChanged;
        // Set before the copies below, so any settings notification they cause is ignored rather
        // than saved.
        _ignoreChanges = true;
        DuplicateExact = Properties.Settings.Default.DuplicateExact;
        LockColors = Properties.Settings.Default.LockColors;
        HideMoveButtons = Properties.Settings.Default.HideMoveButtons;
        HideSizeButtons = Properties.Settings.Default.HideSizeButtons;
        HideFlipButton = Properties.Settings.Default.HideFlipButton;
        HideLockButton = Properties.Settings.Default.HideLockButton;
        HideMinimizeButton = Properties.Settings.Default.HideMinimizeButton;
        HideHelpButton = Properties.Settings.Default.HideHelpButton;
        HideCloseButton = Properties.Settings.Default.HideCloseButton;
        _ignoreChanges = false;
    }

    /// <summary>
    /// Runs for every property change on the shared settings object, not only for changes made in
    /// this window. Each change is saved at once, and the main window recomputes its visibility.
    /// </summary>
    private void SettingsChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_ignoreChanges)
            return;
        Properties.Settings.Default.Save();
        _mainWindow.UpdateVisibility();
    }

    public string AssemblyTitle
    {
        get
        {
            // Uses the first title attribute if it is present and not empty; otherwise it falls
            // back to the assembly file name without its extension, e.g. a code base ending in
            // Tool.exe gives "Tool".
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            if (attributes.Length > 0)
            {
                var titleAttribute = (AssemblyTitleAttribute)attributes[0];
                if (!string.IsNullOrEmpty(titleAttribute.Title))
                {
                    return titleAttribute.Title;
                }
            }
            return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
        }
    }

    public string AssemblyVersion
    {
        get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
    }

    public string AssemblyDescription
    {
        get
        {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            return attributes.Length == 0 ? "" : ((AssemblyDescriptionAttribute)attributes[0]).Description ?? "";
        }
    }

    public string AssemblyProduct
    {
        get
        {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            return attributes.Length == 0 ? "" : ((AssemblyProductAttribute)attributes[0]).Product ?? "";
        }
    }

    public string AssemblyCopyright
    {
        get
        {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            return attributes.Length == 0 ? "" : ((AssemblyCopyrightAttribute)attributes[0]).Copyright ?? "";
        }
    }

    public string AssemblyCompany
    {
        get
        {
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            return attributes.Length == 0 ? "" : ((AssemblyCompanyAttribute)attributes[0]).Company ?? "";
        }
    }

    public bool DuplicateExact
    {
        get => Properties.Settings.Default.DuplicateExact;
        set
        {
            // The equality check suppresses PropertyChanged for an unchanged value. Assigning the
            // setting raises the settings object's own change notification, which SettingsChanged
            // turns into a save. The other eight options work the same way.
            if (value == Settings.Default.DuplicateExact) return;
            Settings.Default.DuplicateExact = value;
            OnPropertyChanged();
        }
    }

    public bool LockColors
    {
        get => Properties.Settings.Default.LockColors;
        set
        {
            if (value == Settings.Default.LockColors) return;
            Settings.Default.LockColors = value;
            OnPropertyChanged();
        }
    }

    public bool HideMoveButtons
    {
        get => Properties.Settings.Default.HideMoveButtons;
        set
        {
            if (value == Settings.Default.HideMoveButtons) return;
            Settings.Default.HideMoveButtons = value;
            OnPropertyChanged();
        }
    }

    public bool HideSizeButtons
    {
        get => Properties.Settings.Default.HideSizeButtons;
        set
        {
            if (value == Settings.Default.HideSizeButtons) return;
            Settings.Default.HideSizeButtons = value;
            OnPropertyChanged();
        }
    }

    public bool HideFlipButton
    {
        get => Properties.Settings.Default.HideFlipButton;
        set
        {
            if (value == Settings.Default.HideFlipButton) return;
            Settings.Default.HideFlipButton = value;
            OnPropertyChanged();
        }
    }

    public bool HideLockButton
    {
        get => Properties.Settings.Default.HideLockButton;
        set
        {
            if (value == Settings.Default.HideLockButton) return;
            Settings.Default.HideLockButton = value;
            OnPropertyChanged();
        }
    }

    public bool HideMinimizeButton
    {
        get => Properties.Settings.Default.HideMinimizeButton;
        set
        {
            if (value == Settings.Default.HideMinimizeButton) return;
            Settings.Default.HideMinimizeButton = value;
            OnPropertyChanged();
        }
    }

    public bool HideHelpButton
    {
        get => Properties.Settings.Default.HideHelpButton;
        set
        {
            if (value == Settings.Default.HideHelpButton) return;
            Settings.Default.HideHelpButton = value;
            OnPropertyChanged();
        }
    }

    public bool HideCloseButton
    {
        get => Properties.Settings.Default.HideCloseButton;
        set
        {
            if (value == Settings.Default.HideCloseButton) return;
            Settings.Default.HideCloseButton = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Each read creates a new command object that closes this window unconditionally.
    /// </summary>
    public ICommand CloseCommand => new DelegateCommand(Close);

    public ICommand ShowWebPageCommand => new DelegateCommand(() => { Process.Start("https://www.caliper-tool.example/messschieber"); });

    /// <summary>
    /// The main window's AboutBox reference is cleared after the base closing logic has run.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        _mainWindow.AboutBox = null;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name, e.g. "LockColors" when called from
    /// that setter.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// A drag starts only if the layout root captures the mouse. It records the mouse point in
    /// screen coordinates and the window origin, then marks the event handled.
    /// </summary>
    private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (!LayoutRoot.CaptureMouse()) return;
        _startPos = LayoutRoot.PointToScreen(e.GetPosition(LayoutRoot));
        _startLoc = new Point(Left, Top);
        _moving = true;
        e.Handled = true;
    }

    /// <summary>
    /// Capture is released only if a drag was in progress; the flag and the arrow cursor are reset
    /// in every case.
    /// </summary>
    private void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_moving)
        {
            LayoutRoot.ReleaseMouseCapture();
        }
        _moving = false;
        Cursor = Cursors.Arrow;
    }

    private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
    {
        var actPos = LayoutRoot.PointToScreen(e.GetPosition(LayoutRoot));
        // Offsets under 2 units on both axes from the start point are ignored. Example: start
        // (100,100), mouse at (101,101) does nothing, while (130,105) moves the window by (30,5).
        if ((Math.Abs((actPos - _startPos).Y) < 2) && (Math.Abs((actPos - _startPos).X) < 2))
        {
            return;
        }
        if (_moving)
        {
            // The position is the starting window location plus the total mouse offset rather than
            // a per-event step, so each move depends only on the start point and the current
            // point.
            Left = _startLoc.X + (actPos - _startPos).X;
            Top = _startLoc.Y + (actPos - _startPos).Y;
            Cursor = Cursors.SizeAll;
            e.Handled = true;
        }
        else
        {
            Cursor = Cursors.Arrow;
        }
    }
}
