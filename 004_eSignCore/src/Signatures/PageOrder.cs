/*
 * Page ordering direction, serialized as "asc" or "desc" through its EnumMember values.
 */
using System.Runtime.Serialization;

namespace eSign.Core.Signatures
{
    public enum PageOrder
    {
        [EnumMember(Value = "asc")]
        Ascending,

        [EnumMember(Value = "desc")]
        Descending
    }
}
