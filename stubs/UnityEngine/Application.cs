// Stand-in for Unity's Application: the data path is the folder of the running program, so
// dataPath + "/Resources/" is the folder shipped beside it.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static bool runInBackground { get; set; }
    }
}
