// Stand-in for Android's runtime (Mono.Android), which needs the Android workload: the Resource.Designer.cs
// files call UpdateIdValues() so that Android can renumber their resource ids. Off Android the ids stay the
// constants compiled into them, so there is nothing to update.
namespace Android.Runtime;

public static class ResourceIdManager
{
    public static void UpdateIdValues()
    {
    }
}
