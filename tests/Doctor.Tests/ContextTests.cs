/*
 * Runs the EF Core Context against a real SQLite Docs.db file in the Documents folder under HOME.
 * Each test points HOME at a new temporary folder in the constructor, so the file starts empty.
 * Dispose puts HOME back, closes pooled connections and deletes the folder. Each test writes
 * through one context and reads through a second, so what it checks comes from the file and not
 * from entities the first context still tracks.
 */
using System;
using System.IO;
using System.Linq;
using Doctor.BussinessModel;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Doctor.Tests
{
    /// <summary>Each test gets a new HOME with an empty Documents folder, so Docs.db starts new.</summary>
    public class ContextTests : IDisposable
    {
        private readonly string home = Path.Combine(Path.GetTempPath(), "doctor-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// HOME may be unset, and restoring null then removes the variable again.
        /// </summary>
        private readonly string oldHome = Environment.GetEnvironmentVariable("HOME");

        public ContextTests()
        {
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", oldHome);
            // Pooled SQLite connections keep Docs.db open, and clearing them lets the recursive
            // delete remove the file.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(home, true);
        }

        private static Context Open()
        {
            var db = new Context();
            // Creates the tables when the new file has none; a plain new Context is enough for the
            // reads that follow.
            db.Database.EnsureCreated();
            return db;
        }

        [Fact]
        public void A_new_docs_db_gets_its_tables_and_keeps_a_patient_with_a_visit()
        {
            using (var db = Open())
            {
                Assert.True(File.Exists(Path.Combine(home, "Documents", "Docs.db")));
                var patient = new Patient { Name = "Ada", BirthDate = new DateTime(2019, 5, 1) };
                patient.Appointments.Add(new Appointment { AppointmentDate = DateTime.Today, Weight = 18, Prescribe = "Paracetamol" });
                db.Patients.Add(patient);
                db.SaveChanges();
            }
            // A second context has to load the patient and its visits from the database; the
            // Include is needed because the visits are not loaded with the patient otherwise.
            using (var db = new Context())
            {
                var patient = db.Patients.Include(p => p.Appointments).Single();
                Assert.Equal("Ada", patient.Name);
                Assert.Equal("Paracetamol", patient.Appointments.Single().Prescribe);
                Assert.Equal(DateTime.Today, patient.Appointments.Single().AppointmentDate);
            }
        }

        [Fact]
        public void Deleting_a_patient_deletes_the_visits()
        {
            using (var db = Open())
            {
                var patient = new Patient { Name = "Bo" };
                patient.Appointments.Add(new Appointment { AppointmentDate = DateTime.Today });
                patient.Appointments.Add(new Appointment { AppointmentDate = DateTime.Today.AddDays(-7) });
                db.Patients.Add(patient);
                db.SaveChanges();
                db.Patients.Remove(patient);
                db.SaveChanges();
            }
            using (var db = new Context())
            {
                // The test expects removing only the patient to take its two visits with it, so
                // the Appointments table must be empty too.
                Assert.Empty(db.Patients);
                Assert.Empty(db.Appointments);
            }
        }
    }
}
