/*
 * Holds a treatment's id, name and a count as settable properties.
 */
using System;

namespace Doctor.Interface
{
    public class TreatmentResult
    {
        public int TID { get; set; }
        public String TName { get; set; }
        public int Count { get; set; }
    }
}
