using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// <summary>
/// The palette and the shared stylesheet. The app has no XAML, so <see cref="Install"/> puts both into the
/// application resources in code. Every <see cref="PaletteColor"/> has a light and a dark brush; the system's
/// app light/dark setting picks the set, and a change of that setting swaps the brushes in place, so every
/// resource reference to them follows.
/// </summary>
public static class ThemePalette
{
    /// <summary>Each colour as ARGB, light then dark.</summary>
    private static readonly Dictionary<PaletteColor, (uint Light, uint Dark)> colors = new()
    {
        [PaletteColor.Blue] = (0xFF007AFF, 0xFF0A84FF),
        [PaletteColor.Purple] = (0xFFAF52DE, 0xFFBF5AF2),
        [PaletteColor.Teal] = (0xFF30B0C7, 0xFF40C8E0),
        [PaletteColor.Brown] = (0xFFA2845E, 0xFFAC8E68),
        [PaletteColor.Yellow] = (0xFFFFCC00, 0xFFFFD60A),
        [PaletteColor.Red] = (0xFFFF3B30, 0xFFFF453A),
        [PaletteColor.Pink] = (0xFFFF2D55, 0xFFFF375F),
        [PaletteColor.Indigo] = (0xFF5856D6, 0xFF5E5CE6),
        [PaletteColor.Orange] = (0xFFFF9500, 0xFFFF9F0A),
        [PaletteColor.Cyan] = (0xFF32ADE6, 0xFF64D2FF),
        [PaletteColor.Mint] = (0xFF00C7BE, 0xFF63E6E2),
        [PaletteColor.Green] = (0xFF34C759, 0xFF30D158),
        [PaletteColor.SystemGray] = (0xFF8E8E93, 0xFF8E8E93),
        [PaletteColor.RedOrange] = (0xFFFF5F1F, 0xFFFF6A33),
        [PaletteColor.Label] = (0xD9000000, 0xD9FFFFFF),
        [PaletteColor.SecondaryLabel] = (0x80000000, 0x8CFFFFFF),
        [PaletteColor.TertiaryLabel] = (0x40000000, 0x40FFFFFF),
        [PaletteColor.QuaternaryLabel] = (0x1A000000, 0x1AFFFFFF),
        [PaletteColor.TertiaryFill] = (0x1F767680, 0x3D767680),
        [PaletteColor.QuaternaryFill] = (0x14747480, 0x2E767680),
        [PaletteColor.UnemphasizedSelection] = (0xFFDCDCDC, 0xFF464646),
        [PaletteColor.Separator] = (0x1A000000, 0x1FFFFFFF),
        [PaletteColor.Accent] = (0xFF007AFF, 0xFF0A84FF),
        [PaletteColor.SidebarBackground] = (0xFFF3F3F3, 0xFF2B2B2B),
        [PaletteColor.ContentBackground] = (0xFFFFFFFF, 0xFF202020),
        [PaletteColor.ToastBackground] = (0xFFFFFFFF, 0xFF323232),
        [PaletteColor.SegmentSelection] = (0xFFFFFFFF, 0xFF636366),
    };

    private static bool isInstalled;

    private static Dictionary<PaletteColor, Brush> current = Brushes(IsDark = SystemIsDark());

    /// <summary>Whether the dark set is in use.</summary>
    public static bool IsDark { get; private set; }

    /// <summary>Raised on the UI thread after the light/dark set changed and the brushes were swapped.</summary>
    public static event EventHandler? Changed;

    /// <summary>
    /// Puts the palette brushes and the shared styles into the application resources, and starts following
    /// the system's light/dark setting. Later calls do nothing.
    /// </summary>
    public static void Install()
    {
        if (isInstalled || Application.Current is not { } app) return;
        isInstalled = true;
        var resources = app.Resources;
        foreach (var (color, brush) in current) resources[color] = brush;
        InstallStyles(resources);
        // A theme switch arrives as a general preference change; the check is done on the UI thread.
        SystemEvents.UserPreferenceChanged += (_, arguments) =>
        {
            if (arguments.Category == UserPreferenceCategory.General) app.Dispatcher.BeginInvoke(() => Follow(app));
        };
    }

    /// <summary>
    /// Sets the property to the colour's brush by resource reference, so it follows a theme swap. A later local
    /// value replaces the reference.
    /// </summary>
    public static void SetPaletteBrush(this FrameworkElement element, DependencyProperty property, PaletteColor color) =>
        element.SetResourceReference(property, color);

    /// <summary>The colour's brush in the current set, for drawing code that can't hold a reference.</summary>
    public static Brush Brush(PaletteColor color) => current[color];

    /// <summary>Runs the action on every theme change while the element is loaded.</summary>
    public static void Track(FrameworkElement element, Action onThemeChanged)
    {
        EventHandler handler = (_, _) => onThemeChanged();
        element.Loaded += (_, _) => { Changed -= handler; Changed += handler; };
        // Unsubscribing on unload keeps the static event from holding the element alive.
        element.Unloaded += (_, _) => Changed -= handler;
    }

    /// <summary>The system's app light/dark setting; light when the value is missing.</summary>
    private static bool SystemIsDark() => Registry.GetValue(
        @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme", 1) is 0;

    private static Dictionary<PaletteColor, Brush> Brushes(bool isDark) => colors.ToDictionary(
        entry => entry.Key,
        entry =>
        {
            var argb = isDark ? entry.Value.Dark : entry.Value.Light;
            Brush brush = new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            brush.Freeze();
            return brush;
        });

    /// <summary>Swaps in the other set when the system setting changed, then tells the trackers.</summary>
    private static void Follow(Application app)
    {
        var isDark = SystemIsDark();
        if (isDark == IsDark) return;
        IsDark = isDark;
        current = Brushes(isDark);
        foreach (var (color, brush) in current) app.Resources[color] = brush;
        Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// The styles the controls look up. The type-keyed ones build on the theme's own style for the type, so
    /// subclasses that reference them look like the plain control.
    /// </summary>
    private static void InstallStyles(ResourceDictionary resources)
    {
        var window = Implicit(typeof(Window));
        window.Setters.Add(new Setter(Control.BackgroundProperty, new DynamicResourceExtension(PaletteColor.ContentBackground)));
        window.Setters.Add(new Setter(Control.ForegroundProperty, new DynamicResourceExtension(PaletteColor.Label)));
        resources[typeof(Window)] = window;
        foreach (var type in new[] { typeof(Button), typeof(ToggleButton), typeof(CheckBox), typeof(Expander) })
            resources[type] = Implicit(type);
        // The theme's accent button where it has one; otherwise a button filled with the accent colour.
        if (Application.Current.TryFindResource("AccentButtonStyle") is not Style)
        {
            var accent = new Style(typeof(Button), (Style)resources[typeof(Button)]);
            accent.Setters.Add(new Setter(Control.BackgroundProperty, new DynamicResourceExtension(PaletteColor.Accent)));
            accent.Setters.Add(new Setter(Control.ForegroundProperty, System.Windows.Media.Brushes.White));
            resources["AccentButtonStyle"] = accent;
        }

        var plain = Plain(typeof(Button));
        resources["PlainButtonStyle"] = plain;
        var link = new Style(typeof(Button), plain);
        link.Setters.Add(new Setter(Control.ForegroundProperty, new DynamicResourceExtension(PaletteColor.Accent)));
        link.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
        resources["LinkButtonStyle"] = link;
        var account = new Style(typeof(Button), plain);
        account.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        account.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
        resources["AccountButtonStyle"] = account;
        var stepper = Plain(typeof(RepeatButton));
        stepper.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(4, 0, 4, 0)));
        resources["StepperButtonStyle"] = stepper;
        resources["SwitchToggleStyle"] = Switch();
        resources["PlainTextBoxStyle"] = PlainTextBox();
        resources["DataTableStyle"] = DataTableList();
    }

    private static Style Implicit(Type type) => new(type, Application.Current.TryFindResource(type) as Style);

    /// <summary>A frameless button: its content on the background alone, fading while hovered, pressed or off.</summary>
    private static Style Plain(Type type)
    {
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, new TemplateBindingExtension(Control.VerticalContentAlignmentProperty));
        border.AppendChild(content);

        var style = new Style(type);
        style.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.Transparent));
        style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
        style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
        style.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        style.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
        style.Setters.Add(new Setter(Control.TemplateProperty, new ControlTemplate(type) { VisualTree = border }));
        style.Triggers.Add(Opacity(UIElement.IsMouseOverProperty, true, 0.75));
        style.Triggers.Add(Opacity(ButtonBase.IsPressedProperty, true, 0.55));
        style.Triggers.Add(Opacity(UIElement.IsEnabledProperty, false, 0.4));
        return style;
    }

    private static Trigger Opacity(DependencyProperty property, bool value, double opacity) =>
        new() { Property = property, Value = value, Setters = { new Setter(UIElement.OpacityProperty, opacity) } };

    /// <summary>An on/off switch: a pill track, accent-filled when on, with its knob at the on or off end.</summary>
    private static Style Switch()
    {
        var track = new FrameworkElementFactory(typeof(Border), "Track");
        track.SetValue(FrameworkElement.WidthProperty, 40d);
        track.SetValue(FrameworkElement.HeightProperty, 20d);
        track.SetValue(Border.CornerRadiusProperty, new CornerRadius(10));
        track.SetResourceReference(Border.BackgroundProperty, PaletteColor.SystemGray);
        var knob = new FrameworkElementFactory(typeof(Ellipse), "Knob");
        knob.SetValue(FrameworkElement.WidthProperty, 14d);
        knob.SetValue(FrameworkElement.HeightProperty, 14d);
        knob.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
        knob.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
        knob.SetValue(Shape.FillProperty, System.Windows.Media.Brushes.White);
        track.AppendChild(knob);

        var template = new ControlTemplate(typeof(ToggleButton)) { VisualTree = track };
        template.Triggers.Add(new Trigger
        {
            Property = ToggleButton.IsCheckedProperty,
            Value = true,
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension(PaletteColor.Accent), "Track"),
                new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right, "Knob"),
            },
        });
        var style = new Style(typeof(ToggleButton));
        style.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
        style.Setters.Add(new Setter(Control.TemplateProperty, template));
        style.Triggers.Add(Opacity(UIElement.IsEnabledProperty, false, 0.5));
        return style;
    }

    /// <summary>A text box without frame or fill of its own, for fields that sit inside a drawn field.</summary>
    private static Style PlainTextBox()
    {
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        var host = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ContentHost");
        host.SetValue(UIElement.FocusableProperty, false);
        border.AppendChild(host);

        var style = new Style(typeof(TextBox));
        style.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.Transparent));
        style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
        style.Setters.Add(new Setter(Control.ForegroundProperty, new DynamicResourceExtension(PaletteColor.Label)));
        style.Setters.Add(new Setter(TextBoxBase.CaretBrushProperty, new DynamicResourceExtension(PaletteColor.Label)));
        style.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, null));
        style.Setters.Add(new Setter(Control.TemplateProperty, new ControlTemplate(typeof(TextBox)) { VisualTree = border }));
        return style;
    }

    /// <summary>The table's rows in a virtualizing stack that scrolls vertically by pixel within the table's bounds.</summary>
    private static Style DataTableList()
    {
        var scroller = new FrameworkElementFactory(typeof(ScrollViewer));
        scroller.SetValue(UIElement.FocusableProperty, false);
        scroller.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
        scroller.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        scroller.SetValue(ScrollViewer.CanContentScrollProperty, true);
        scroller.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));

        var style = new Style(typeof(ItemsControl));
        style.Setters.Add(new Setter(VirtualizingPanel.IsVirtualizingProperty, true));
        style.Setters.Add(new Setter(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Pixel));
        style.Setters.Add(new Setter(ItemsControl.ItemsPanelProperty,
            new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanel)))));
        style.Setters.Add(new Setter(Control.TemplateProperty, new ControlTemplate(typeof(ItemsControl)) { VisualTree = scroller }));
        return style;
    }
}
