/*
 * Shows the report-a-problem page in its own centered window, passing it the container's report
 * model and this window's Close method.
 */
namespace RalneTec.App;

internal sealed class ReportProblemWindow : System.Windows.Window
{
	public ReportProblemWindow(AppContainer container)
	{
		SetResourceReference(StyleProperty, typeof(System.Windows.Window));
		Title = "Report a Problem";
		// The window sizes itself to the page, and NoResize keeps it at that size.
		SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
		ResizeMode = System.Windows.ResizeMode.NoResize;
		WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
		// Close is passed in so the page can dismiss its own window.
		var page = new RalneTec.Pages.ReportProblemPage(
			container.ReportProblemModel,
			Close);
		// TextElement.Foreground is inherited, so text in the page defaults to the secondary label
		// colour unless an element sets its own.
		RalneTec.Components.ThemePalette.SetPaletteBrush(
			page,
			System.Windows.Documents.TextElement.ForegroundProperty,
			RalneTec.ComponentModels.PaletteColor.SecondaryLabel);
		Content = page;
		this.ShowsDockIcon();
	}
}
