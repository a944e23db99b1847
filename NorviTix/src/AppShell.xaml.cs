/*
 * Registers three view types as Shell navigation routes, each keyed by its class name, once the
 * XAML has loaded.
 */
namespace NorviTix;

public partial class AppShell : Shell {
	public AppShell() {
		InitializeComponent();

		Routing.RegisterRoute(nameof(Views.PgBle), typeof(Views.PgBle));
		Routing.RegisterRoute(nameof(Views.PopDevList), typeof(Views.PopDevList));
		Routing.RegisterRoute(nameof(Views.PopPwSet), typeof(Views.PopPwSet));
	}
}
