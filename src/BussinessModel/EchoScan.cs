/*
 * Echo scan report belonging to one appointment, with each finding and the conclusion held as free
 * text.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Doctor.BussinessModel
{
    public   class EchoScan
    {
        public int EchoScanID { get; set; }
        /// <summary>
        /// BirthDate and EchoDate are excluded from storage. They are not saved with the scan and
        /// hold DateTime's default value unless assigned in memory.
        /// </summary>
        [NotMapped]
        public DateTime BirthDate { get; set; }
        [NotMapped]
        public DateTime EchoDate { get; set; }
        public string RefDr { get; set; }
        public string IAS { get; set; }
        public string IVS  { get; set; }
        public string  AVC { get; set; }
        public string VAC { get; set; }
        public string PSVR { get; set; }
        public string LAV { get; set; }
        public string AV { get; set; }
        public string AOA { get; set; }
        public string VSC { get; set; }
        public string EFFS { get; set; }
        public string Conclusion { get; set; }
        public int AppointmentID { get; set; }
        public Appointment Appointment { get; set; }
    }
}
