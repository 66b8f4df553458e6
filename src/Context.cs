/*
 * Maps the business model's patients, appointments, treatments, investigations, images, and the
 * links from appointments to treatments and investigations onto tables of one SQLite file,
 * Docs.db, kept in the user's Personal folder.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace Doctor
{
    public class Context : Microsoft.EntityFrameworkCore.DbContext
    {
        public string __path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public Context() : base() { }
        public Microsoft.EntityFrameworkCore.DbSet<BussinessModel.Patient> Patients { get; set; }
        public Microsoft.EntityFrameworkCore.DbSet<BussinessModel.Appointment> Appointments { get; set; }
        public Microsoft.EntityFrameworkCore.DbSet<BussinessModel.Treatment> Treatments { get; set; }

        public Microsoft.EntityFrameworkCore.DbSet<BussinessModel.Investigation> Investigations { get; set; }
        public Microsoft.EntityFrameworkCore.DbSet<BussinessModel.Images> Images { get; set; }
        public Microsoft.EntityFrameworkCore.DbSet<BussinessModel.Appointment_Treatment> ATreatments { get; set; }
        public Microsoft.EntityFrameworkCore.DbSet<BussinessModel.Appointment_Investigation> AInvestigations { get; set; }
        /// <summary>
        /// OnConfiguring runs when the context first needs its options, so a new __path set on an
        /// instance before its first query still decides which Docs.db is opened.
        /// </summary>
        protected override void OnConfiguring(Microsoft.EntityFrameworkCore.DbContextOptionsBuilder Builder) => Builder.UseSqlite("Data Source=" + __path + "/Docs.db");
        
    }
}
