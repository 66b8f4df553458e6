/*
 * Join entity linking one appointment to one treatment, with free-text amount, dosage and period
 * describing how it was prescribed.
 */
namespace Doctor.BussinessModel
{
    public class Appointment_Treatment
    {
        public int Appointment_TreatmentID { get; set; }
        public int AppointmentID { get; set; }
        public Appointment Appointment { get; set; }
        public int TreatmentID { get; set; }
        public Treatment Treatment { get; set; }

        public string Ammoun { get; set; }
        public string Dosage { get; set; }
        public string Period { get; set; }
    }
}
