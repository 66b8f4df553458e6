// Stand-in for the host platform's consultation states (the int kept in Consultation.ConsultationStatus).
namespace Nop.Core.Domain.Doctor
{
    public enum ConsultationStatus
    {
        Pending = 10,
        Booked = 20,
        Payed = 30,
        Confirmed = 40
    }
}
