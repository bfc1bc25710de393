// Stand-in for Android.OS.Bundle (Mono.Android): the saved state an activity is created with.
// The phone never saves state here, so activities are created with null, as on a first start.
namespace Android.OS
{
    public class Bundle
    {
    }
}
