/*
 * Holds the layout module's name and the main window's title text.
 */
namespace RalneTec.Layout;

public static class LayoutModule {
	public const string Name = "Layout";
	public const string WindowTitle = "RalneTec Time Tracker";
}
