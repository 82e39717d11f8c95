// Stand-in for the AndroidX.Core namespaces the app imports (Xamarin.AndroidX.Core); nothing of them is called at the start.
namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
    }
}
