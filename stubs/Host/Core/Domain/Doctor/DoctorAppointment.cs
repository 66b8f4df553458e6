// Stand-in for the host platform's appointments and the practitioner's scheduled intervals.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Core.Domain.Doctor
{
    public class DoctorAppointment : BaseEntity
    {
        public DateTime AppointmentDate { get; set; }
        public bool Active { get; set; }
        public bool Confirmed { get; set; }
        /// <summary>Ids of the intervals the appointment takes.</summary>
        public List<int> AppointmentIntervalIds { get; set; } = new List<int>();

        public ICollection<DoctorScheduledAppointmentInterval> AppointmentIntervals =>
            AppointmentIntervalIds.Select(id => HostData.Table<DoctorScheduledAppointmentInterval>().FirstOrDefault(i => i.Id == id)).Where(i => i != null).ToList();
    }

    public class DoctorScheduledAppointmentInterval : BaseEntity
    {
        public int NutritionistId { get; set; }
        /// <summary>The day of the interval; null for a default one.</summary>
        public DateTime? ForDate { get; set; }
        public TimeSpan StartHour { get; set; }
        public TimeSpan EndHour { get; set; }
        public int SlotDuration { get; set; }
        public int DisplayOrder { get; set; }
        public bool Busy { get; set; }
        public bool Enabled { get; set; }
        public bool DefaultGenerated { get; set; }
        public int? LocationId { get; set; }
        public Location Location => LocationId == null ? null : HostData.Table<Location>().FirstOrDefault(l => l.Id == LocationId);

        public ICollection<DoctorAppointment> DoctorAppointments =>
            HostData.Table<DoctorAppointment>().Where(a => a.AppointmentIntervalIds.Contains(Id)).ToList();
    }
}
