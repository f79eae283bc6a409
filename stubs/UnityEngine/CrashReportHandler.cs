// Stand-in for the Unity engine API (not Unity itself): CrashReportHandler, which only keeps the
// user metadata it is given; nothing is reported anywhere.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        private static readonly Dictionary<string, string> _userMetadata = new Dictionary<string, string>();

        public static void SetUserMetadata(string key, string value)
        {
            lock (_userMetadata)
            {
                _userMetadata[key] = value;
            }
        }
    }
}
