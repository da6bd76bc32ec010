/*
 * Process-wide static state for cloud access: a timeout value of 10000, a list of locked keys, a
 * response dictionary and shared feature and app data objects.
 */
using System.Collections.Generic;
using vStock.Common;
using vStock.Common.Services;

namespace vStock.Droid.Services
{
    public static class CloudDb
    {
        public static int TimeoutCloud = 10000;
        public static List<string> LockDb = new List<string>();
        public static Dictionary<string, object> ResponseDb = new Dictionary<string, object>();
        public static FunzionalitaApp FunzionalitaApp = new FunzionalitaApp();
        public static DbApps DbApps = new DbApps();
    }
}
