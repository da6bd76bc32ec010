/*
 * Describes a video ad configured by AppId and UnitId, with Init, loading and showing, plus flags
 * and events that report load, failure, completion, non-completion and clicks.
 */
using System;

namespace vStock.Common.Services
{
    public interface IMonetizeService
    {
        String AppId { get; set; }
        String UnitId { get; set; }
        void Init();

        void LoadVideo();

        /// <summary>
        /// VideoIsLoaded and AdVideoLoaded both report loading, one as a flag to poll and the other
        /// as an event.
        /// </summary>
        bool VideoIsLoaded { get; }

        void ShowVideo();

        bool VideoIsCompleted { get; }

        bool IsTesting { get; set; }

        bool IsRewarded { get; set; }

        event EventHandler<EventArgs> AdVideoLoaded;

        event EventHandler<EventArgs> AdVideoFailedReceived;

        event EventHandler<EventArgs> AdVideoCompleted;

        event EventHandler<EventArgs> AdVideoNotCompleted;

        event EventHandler<EventArgs> AdVideoClicked;
    }
}
