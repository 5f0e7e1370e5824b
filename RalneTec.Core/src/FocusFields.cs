/*
 * Describes what has focus (app, title, URL host and document path), with each value normalized by
 * Text.NonEmpty; Empty has all four null.
 */
using System.Collections.Generic;
using System.Linq;
namespace RalneTec.Core;
public sealed record FocusFields
{
    public static FocusFields Empty { get; } = new FocusFields(null, null, null, null);

    public FocusFields(
		string?	app,
		string? title = null,
		string? urlHost = null,
		string? documentPath = null)
    {
		App = Text.NonEmpty(app);
		Title = Text.NonEmpty(title);
		UrlHost = Text.NonEmpty(urlHost);
		DocumentPath = Text.NonEmpty(documentPath);
    }

    public string? App { get; init; }
	public string? Title { get; init; }
	public string? UrlHost { get; init; }
	public string? DocumentPath { get; init; }
    
    /// <summary>
    /// OfType drops the null fields and keeps the order App, Title, UrlHost, DocumentPath, so only
    /// an app and a host give a two-item list.
    /// </summary>
    public IReadOnlyList<string> SearchableValues =>
		new[] { App, Title, UrlHost, DocumentPath }.OfType<string>().ToList();
}
