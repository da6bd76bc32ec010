/*
 * Starts, advances and stops an alarm, runs background work and reports whether it is active.
 */
using System;
using System.Threading.Tasks;

namespace vStock.Common.Services
{
    public interface IAlarmServices
    {
        void Start();

        void Next();

        void Stop();

        Task EseguiBackground();

        Boolean IsActive { get; }
    }
}
