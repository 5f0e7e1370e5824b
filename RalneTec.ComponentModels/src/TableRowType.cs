/*
 * Kinds of table row, each mapped by Palette to a color and label.
 */
namespace RalneTec.ComponentModels;

public enum TableRowType
{
    App,
    Window,
    System
}
