/*
 * Starts and stops speech recognition, raising RecognizeComplete, and returns its result as a
 * String.
 */
using System;

namespace vStock.Common.Services
{
    public interface ISpeechToText
    {
        void Start();

        void Stop();

        bool IsRecognitionAvailable();

        event EventHandler<EventArgs> RecognizeComplete;

        String Response();
    }
}
