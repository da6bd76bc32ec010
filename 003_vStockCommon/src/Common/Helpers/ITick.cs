/*
 * Declares a contract for objects that expose one read-only DateTime value.
 */
namespace Common.Helpers
{
    using System;

    public interface ITick
    {
        // Properties
        DateTime DateTime { get; }
    }
}
