/*
 * Records who picked, when, from which device, and what kind of pick entry.
 */
using System;


namespace DrateVex.Model.Interface
{
    public interface IPickEntryDetails
    {
        DateTime PickDate { get; set; }
        string Operator { get; set; }
        string DeviceId { get; set; }
        string PickEntryType { get; set; }
    }
}
