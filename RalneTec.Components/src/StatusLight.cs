/*
 * Shows a 10-pixel dot for a status: green for Good, red for Bad, and a dimmed secondary colour
 * otherwise. An optional headline label sits next to the dot. The accessible name is the label
 * when one is set, otherwise a word describing the state.
 */
using RalneTec.ComponentModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Automation;

namespace RalneTec.Components;

public sealed class StatusLight : ComponentView
{
  public static readonly DependencyProperty StateProperty = Property<StatusLight, StatusLightState>(nameof(State), StatusLightState.Neutral);

  public static readonly DependencyProperty LabelProperty = Property<StatusLight, string?>(nameof(Label));

  public StatusLight() { Refresh(); }

  public StatusLight(StatusLightState state, string? label = null)
  {
    State = state;
    Label = label;
    Refresh();
  }

  public StatusLightState State
  {
    get => (StatusLightState) GetValue(StateProperty);
    set => SetValue(StateProperty, value);
  }

  public string? Label
  {
    get => (string?) GetValue(LabelProperty);
    set => SetValue(LabelProperty, value);
  }

  protected override UIElement Build()
  {
    var dot = new Ellipse { Width = 10, Height = 10 };
    ThemePalette.SetPaletteBrush(dot, Shape.FillProperty, State switch
    {
      StatusLightState.Good => PaletteColor.Green,
      StatusLightState.Bad => PaletteColor.Red,
      _ => PaletteColor.SecondaryLabel,
    });
    // Only Neutral is dimmed; any other state that falls to the default colour keeps full opacity.
    if (State == StatusLightState.Neutral)
      dot.Opacity = 0.4;

    var content = new HStack(8, dot, Label is { } label ? TextStyles.Text(label, TextStyle.Headline) : null);
    // The state words apply only when Label is null, so a bare dot still gets an accessible name.
    AutomationProperties.SetName(content, Label ?? State switch
    {
      StatusLightState.Good => "Good",
      StatusLightState.Bad => "Problem",
      _ => "Inactive",
    });
    return content;
  }
}
