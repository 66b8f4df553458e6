/*
 * Join entity linking one appointment to one investigation, with the result text recorded for that
 * visit.
 */
namespace Doctor.BussinessModel
{
    public class Appointment_Investigation
    {
        public int Appointment_InvestigationID { get; set; }
        public int AppointmentID { get; set; }
        public Appointment Appointment { get; set; }
        public int InvestigationID { get; set; }
        public Investigation Investigation { get; set; }
        public string InvestigationValue { get; set; }
    }
}
