/*
 * Shows a vertical list of bullets, each an icon followed by text. Bullets defaults to an empty
 * list, and each constructor calls Refresh after setting it. Build makes a VStack with one
 * top-aligned row per bullet, holding a secondary-styled symbol in an 18-unit column and wrapping
 * callout text that takes the remaining width.
 */
using System.Windows;

namespace RalneTec.Components;

public sealed record ExplainerBullet(string SystemImage, string Text)
{
    /// <summary>
    /// The id is the image name, so two bullets with the same image share an id.
    /// </summary>
    public string Id => SystemImage;
}

public sealed class ExplainerBulletList : ComponentView
{
    public static readonly DependencyProperty BulletsProperty =
        Property<ExplainerBulletList, IReadOnlyList<ExplainerBullet>>(
            nameof(Bullets),
            Array.Empty<ExplainerBullet>());

    public ExplainerBulletList()
    {
        Refresh();
    }

    public ExplainerBulletList(IReadOnlyList<ExplainerBullet> bullets)
    {
        Bullets = bullets;
        Refresh();
    }

    public IReadOnlyList<ExplainerBullet> Bullets
    {
        get => (IReadOnlyList<ExplainerBullet>)GetValue(BulletsProperty);
        set => SetValue(BulletsProperty, value);
    }

    protected override UIElement Build()
    {
        var stack = new VStack { Spacing = 10 };
        foreach (var bullet in Bullets)
        {
            var image = TextStyles.Secondary(
                new SymbolImage(bullet.SystemImage, 14)
                {
                    Width = 18,
                    VerticalAlignment = VerticalAlignment.Top
                });

            var text = TextStyles.Wrapping(TextStyles.Text(bullet.Text, TextStyle.Callout)).Flexible();

            stack.Children.Add(
                new HStack(10, image, text)
                {
                    Alignment = VerticalAlignment.Top
                });
        }

        return stack;
    }
}
