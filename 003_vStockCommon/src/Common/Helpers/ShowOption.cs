/*
 * Internal enum of history, dividend and split options, each serialized through its EnumMember
 * value.
 */
namespace Common.Helpers
{
    using System.Runtime.Serialization;

    internal enum ShowOption
    {
        [EnumMember(Value = "history")] History,
        [EnumMember(Value = "div")] Dividend,
        [EnumMember(Value = "split")] Split
    }
}
