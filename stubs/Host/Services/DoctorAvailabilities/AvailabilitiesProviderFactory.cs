// Stand-in for the host platform's availabilities providers: the internal one keeps them in the store.
using System.Linq;
using Host;
using Nop.Core.Domain.AvailabilitiesSystem;
using Nop.Core.Domain.Doctor;

namespace Nop.Services.DoctorAvailabilities
{
    public interface IAvailabilitiesProvider
    {
        bool CancelConsultationFreeIntervals(int doctorAppointmentId, string reason);
    }

    public static class AvailabilitiesProviderFactory
    {
        public static IAvailabilitiesProvider GetAvailabilitiesProvider(SpecialistAvailabilitiesSystem system) => new InternalAvailabilitiesProvider();
    }

    public class InternalAvailabilitiesProvider : IAvailabilitiesProvider
    {
        /// <summary>Frees the appointment's intervals (no longer busy); false when there is no such appointment.</summary>
        public bool CancelConsultationFreeIntervals(int doctorAppointmentId, string reason)
        {
            var appointment = HostData.Table<DoctorAppointment>().FirstOrDefault(a => a.Id == doctorAppointmentId);
            if (appointment == null)
                return false;
            foreach (var interval in appointment.AppointmentIntervals)
                interval.Busy = false;
            return true;
        }
    }
}
