/*
 * Code-behind for a loading screen that switches between a spinner with a loading label and an
 * error label with a reload button. The button calls the Reload action when one is set.
 */
namespace HarmonyApp.Views;

public partial class LoadingView
{
    public Action? Reload;

    public LoadingView()
    {
        InitializeComponent();
        LoadingLabel.Padding = new Thickness(10, 10, 10, 0);
        ErrorLabel.Padding = new Thickness(10, 10, 10, 0);

        ReloadButton.Clicked += (obj, args) =>
        {
            Reload?.Invoke();
        };
    }

    /// <summary>
    /// The two state methods set the same four flags to opposite values, so after either call
    /// exactly one group is visible.
    /// </summary>
    public void SetLoadingState()
    {
        ErrorLabel.IsVisible = false;
        ReloadButton.IsVisible = false;
        LoadingIndicator.IsVisible = true;
        LoadingLabel.IsVisible = true;
    }

    public void SetErrorState()
    {
        ErrorLabel.IsVisible = true;
        ReloadButton.IsVisible = true;
        LoadingIndicator.IsVisible = false;
        LoadingLabel.IsVisible = false;
    }
}
