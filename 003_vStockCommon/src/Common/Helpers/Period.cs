/*
 * Defines daily, weekly and monthly periods whose serialized names come from their EnumMember
 * values.
 */
namespace Common.Helpers
{
    using System.Runtime.Serialization;

    public enum Period
    {
        [EnumMember(Value = "d")]Daily,
        [EnumMember(Value = "wk")]Weekly,
        [EnumMember(Value = "mo")]Monthly
    }
}
