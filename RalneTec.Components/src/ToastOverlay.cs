using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using RalneTec.ComponentModels;

namespace RalneTec.Components;

/// Floats the shell's active toast above its content as a rounded bubble, fading and nudging up from
/// the bottom edge; clearing the center's message fades it back out.
/// No input and no constraint on content size. The content sits first in the overlay's grid, the bubble above it.
public sealed class ToastOverlay : Decorator
{
    /// <summary>
    /// Shared length for both the fade and the slide, so the bubble's opacity and position always
    /// finish together.
    /// </summary>
    public static readonly Duration TransitionDuration = new(TimeSpan.FromSeconds(0.2));
    /// <summary>
    /// The bubble's bottom margin equals this distance, so when hidden it slides down to sit flush
    /// with the overlay's bottom edge.
    /// </summary>
    const double SlideDistance = 20;

    public ToastOverlay()
    {
        // Installed before any palette brush is bound below, so those bindings have a palette to
        // resolve against.
        ThemePalette.Install();
        bubble = new Border
        {
            Child = messageText,
            Padding = new Thickness(16, 10, 16, 10),
            CornerRadius = new CornerRadius(100),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, SlideDistance),
            IsHitTestVisible = false,
            Opacity = 0,
            Visibility = Visibility.Collapsed,
            RenderTransform = offset,
            Effect = new DropShadowEffect
            {
                Color = Colors.Black,
                Opacity = 0.15,
                BlurRadius = 12,
                ShadowDepth = 2,
                Direction = 270,
            },
        };
        ThemePalette.SetPaletteBrush(bubble, Border.BackgroundProperty, PaletteColor.ToastBackground);
        ThemePalette.SetPaletteBrush(bubble, Border.BorderBrushProperty, PaletteColor.Separator);
        Child = new Grid { Children = { contentHost, bubble } };  // content first, then the overlay
    }

    /// Builds the overlay over `content` already placed (for procedural-layout `Build()` methods).
    public ToastOverlay(UIElement content, ToastCenter center) : this()
    {
        Content = content;
        Center = center;
    }

    public UIElement? Content
    {
        get => contentHost.Child;
        // A null value clears the host rather than passing null on.
        set => contentHost.Child = value == null ? null : Slot.Detached(value);
    }

    public ToastCenter? Center
    {
        get => center;
        set
        {
            // Unsubscribing from the old center first means a replaced center can no longer drive
            // this overlay.
            if (center != null) center.PropertyChanged -= OnCenterChanged;
            center = value;
            if (center != null) center.PropertyChanged += OnCenterChanged;
            // Brings the bubble in line with the new center's current message straight away,
            // including hiding it when the center is null.
            Update();
        }
    }

    void OnCenterChanged(object? sender, PropertyChangedEventArgs arguments)
    {
        if (Dispatcher.CheckAccess()) Update();
        else Dispatcher.BeginInvoke(Update);  // PropertyChanged raises on whatever thread the center's change came from
    }

    void Update()
    {
        // A null message, or no center at all, means hide; any non-null text, even an empty one,
        // shows the bubble.
        var text = center?.Message;
        var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
        if (text != null)
        {
            messageText.Text = text;
            // Made visible before the fade-in starts, otherwise the opacity animation would run on
            // a collapsed element and show nothing.
            bubble.Visibility = Visibility.Visible;
            bubble.BeginAnimation(OpacityProperty, new DoubleAnimation(1, TransitionDuration) { EasingFunction = ease });
            offset.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(0, TransitionDuration) { EasingFunction = ease });
            return;
        }
        // The fade-out and slide replace any running animation, so a show interrupted midway
        // reverses from where it stands.
        var fadeOut = new DoubleAnimation(0, TransitionDuration) { EasingFunction = ease };
        fadeOut.Completed += (_, _) =>
        {
            // A new message may have arrived during the fade. Collapsing only when the message is
            // still null keeps a re-shown bubble from vanishing.
            if (center?.Message == null) bubble.Visibility = Visibility.Collapsed;
        };
        bubble.BeginAnimation(OpacityProperty, fadeOut);
        // Moves back down by the slide distance, matching where a hidden bubble starts.
        offset.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(SlideDistance, TransitionDuration) { EasingFunction = ease });
    }

    readonly Border bubble;
    readonly TextBlock messageText = TextStyles.Foreground(TextStyles.Font(new TextBlock(), TextStyle.Callout), PaletteColor.Label);
    ToastCenter? center;
    readonly Border contentHost = new Border();  // stretched so content fills the overlay unless it self-sizes
    /// <summary>
    /// Starts at the hidden position, so the first show slides up from the bottom.
    /// </summary>
    readonly TranslateTransform offset = new TranslateTransform(0, SlideDistance);
}

/// Fluent spelling of `ToastOverlay`, so content reads in content-last shape.
public static class ToastOverlayExtensions
{
    public static ToastOverlay ToastOverlay(this UIElement content, ToastCenter center) => new(content, center);
}
