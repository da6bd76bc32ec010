/*
 * Adapts the HMS AdListener callbacks: a click is raised as the OnClicked event for whoever
 * subscribed, while failure codes, loads and impressions are only written to the console.
 */
using Com.Huawei.Hms.Ads;
using System;

namespace vStock.Droid
{
    public class CallbackAdHMSListener : AdListener
    {
        public override void OnAdFailed(int p0)
        {
            base.OnAdFailed(p0);

            Console.WriteLine("OnAdFailed: " + p0);
        }

        public event EventHandler<EventArgs> OnClicked;
        
        /// <summary>
        /// Raised with a fresh EventArgs; with no subscriber, nothing happens.
        /// </summary>
        public override void OnAdClicked()
        {
            OnClicked?.Invoke(this, new EventArgs());
        }

        public override void OnAdLoaded()
        {
            base.OnAdLoaded();

            Console.WriteLine("OnAdLoaded");
        }

        public override void OnAdClosed()
        {
            base.OnAdClosed();
        }

        public override void OnAdImpression()
        {
            base.OnAdImpression();
            Console.WriteLine("OnAdImpression");
        }
    }
}
