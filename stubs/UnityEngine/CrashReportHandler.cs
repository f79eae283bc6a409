// Stand-in for the Unity engine API (not Unity itself): CrashReportHandler, which drops the user
// metadata it is given; nothing is reported anywhere.
namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        public static void SetUserMetadata(string key, string value)
        {
        }
    }
}
