/*
 * Renders recommendations as a list card with one row per item: a lightbulb icon beside a wrapping
 * title and a secondary, wrapping detail. An empty list shows a wrapped placeholder caption
 * instead. Each constructor sets state first and then calls Refresh to produce the content.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalneTec.ComponentModels;
using RalneTec.Core;

namespace RalneTec.Components;

/// Advisory break insights shown as a list card; titles and details wrap so narrow widths remain readable.
public sealed class RecommendationList : ComponentView
{
    public static readonly DependencyProperty RecommendationsProperty = Property<RecommendationList, IReadOnlyList<Recommendation>>(
        nameof(Recommendations), []);

    public RecommendationList() { Refresh(); }

    public RecommendationList(IReadOnlyList<Recommendation> recommendations)
    {
        Recommendations = recommendations;
        Refresh();
    }

    public IReadOnlyList<Recommendation> Recommendations
    {
        get => (IReadOnlyList<Recommendation>)GetValue(RecommendationsProperty);
        set => SetValue(RecommendationsProperty, value);
    }

    protected override UIElement Build()
    {
        // The property defaults to an empty list, so Count is readable even when nothing was ever
        // assigned.
        if (Recommendations.Count == 0)
        {
            return TextStyles.Text("No recommendations yet. Keep tracking and check back in a few days.").SecondaryCaptionStyle().Wrapping();
        }
        // Rows align to the top so the icon stays beside the first line when the title wraps.
        return ListCard.Build(Recommendations.Select(recommendation => new HStack(10,
            ListCard.Icon("lightbulb"),
            new VStack(2, TextStyles.Text(recommendation.Title, TextStyle.Callout).Wrapping(),
                TextStyles.Text(recommendation.Detail).SecondaryCaptionStyle().Wrapping()).Flexible())
        { Alignment = VerticalAlignment.Top }));
    }
}
