using System;

namespace vStock.Common.Services
{
    /// <summary>
    /// Basic timer implemention
    /// </summary>
    public interface ITimerService
    {
        /// <summary>
        /// Name given at creation through ICreateService.TimerService.
        /// </summary>
        String NomeTimer { get; set; }

        /// <summary>
        /// Set new time value and start timer
        /// </summary>
        /// <param name="millisecondWait"></param>
        void Change(int millisecondWait);

        /// <summary>
        /// Start timer with initial/new delay and value
        /// </summary>
        /// <param name="millisecondDelay"></param>
        /// <param name="millisecondWait"></param>
        void Start(int millisecondDelay, int millisecondWait);

        /// <summary>
        /// Stop timer
        /// </summary>
        void Stop();

        /// <summary>
        /// Raised on each elapsed interval; handlers may run off the UI thread, so marshal to it
        /// before touching views.
        /// </summary>
        event EventHandler<EventArgs> Tick;
    }
}
