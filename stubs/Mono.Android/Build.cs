// Stand-in for Android (Mono.Android): the settable SDK level and its version codes.
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        P = 28,
        Q = 29,
        R = 30
    }

    public class Build
    {
        public class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
        }
    }
}
