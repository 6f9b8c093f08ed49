/*
 * Shell-based root page whose layout is loaded from its XAML by InitializeComponent.
 */
namespace Bible_Bot
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
