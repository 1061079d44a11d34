/*
 * Bit flags for how an item is tracked; the restricted variants sit in higher bits, so both kinds
 * combine in one value.
 */
using System;

namespace DrateVex.Model.Interface
{
    [Flags]
    public enum ItemTracking{
        Serial = 1,
        Batch = 2,
        Expiry = 4,
        Colour = 16,
        Revision = 32,
        Grade = 64,
        Size = 128,

        BatchRestricted = 65536,
        ColourRestricted = 131072,
        GradeRestricted = 262144,
        SizeRestricted = 524288
    }
}
