/*
 * AdMob listener that turns ad clicks into the OnClicked event, which CustomAdViewRenderer
 * subscribes to. Both a click and the user leaving the app through the ad raise OnClicked, and
 * leaving also stores the current time under dataultimoclick in Plugin.Settings.
 */
using System;

using Android.App;
using Android.Gms.Ads;
using Xamarin.Forms;
using Plugin.Settings;

namespace vStock.Droid
{
	public class CallbackAdListener : AdListener
	{
		public event EventHandler<EventArgs> OnClicked;

		private EventHandler<EventArgs> handler;

		public CallbackAdListener() : base()
		{
		}
		
		public override void OnAdFailedToLoad(int p0)
		{
			base.OnAdFailedToLoad(p0);
		}
		
		public override void OnAdClicked()
		{
            if(OnClicked!=null)
            OnClicked(this, new EventArgs());
		}
		
		public override void OnAdLoaded()
		{
			base.OnAdLoaded();
		}

		public override void OnAdClosed()
		{
			base.OnAdClosed();
		}

		public override void OnAdImpression()
		{
			base.OnAdImpression();
		}

		public override void OnAdLeftApplication()
		{
			base.OnAdLeftApplication();
            if (OnClicked != null)
            OnClicked(this, new EventArgs());
            CrossSettings.Current.AddOrUpdateValue("dataultimoclick", DateTime.Now);

        }



    }
}
