// Stand-in for the OneSignal push SDK (Com.OneSignal): only the members the project calls. There is
// no push service here: initialising records the app id and the tags sent are kept in memory.
using System.Collections.Generic;

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        public string AppId { get; private set; }
        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        public Builder StartInit(string appId) => new Builder(this, appId);

        public void SendTags(IDictionary<string, string> tags)
        {
            foreach (var tag in tags)
                Tags[tag.Key] = tag.Value;
        }

        public class Builder
        {
            readonly OneSignal owner;
            readonly string appId;
            internal Builder(OneSignal owner, string appId) { this.owner = owner; this.appId = appId; }
            public void EndInit() => owner.AppId = appId;
        }
    }
}
