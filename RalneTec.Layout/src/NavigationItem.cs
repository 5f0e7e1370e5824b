/*
 * Lists the five navigation destinations, from Activity through to Account.
 */
namespace RalneTec.Layout;

public enum NavigationItem {
	Activity,
	Trends,
	Stats,
	Settings,
	Account,
}
