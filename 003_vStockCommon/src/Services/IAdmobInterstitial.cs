/*
 * Loads and shows an interstitial ad for a given ad unit.
 */
using System;

namespace vStock.Common.Services
{
    public interface IAdmobInterstitial
    {
        void Load(String adUnit);

        void Show();
    }
}
