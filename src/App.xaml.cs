/*
 * Builds the app from its XAML, then sets AppShell as the main page.
 */
namespace Bible_Bot;

public partial class App : Application
{
	public App()
	{
		InitializeComponent();

		MainPage = new AppShell();
	}
}
