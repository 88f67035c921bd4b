using ToolkitUI.ScreenManagement;

namespace JalmeVia.Screens
{
    /// <summary>
    /// The backdrop behind every other screen.
    /// </summary>
    public class DefaultBackgroundScreen : BaseScreen
    {
    }
}
