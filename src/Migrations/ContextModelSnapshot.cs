/*
 * Describes the database model that Entity Framework Core keeps as its current snapshot, which
 * migration tooling compares against the entity classes to work out the next schema change.
 * BuildModel first declares each entity's columns, key, indexes and table, then, in a second pass,
 * wires the relationships by navigation name. A patient owns appointments, and each appointment
 * owns investigation results, prescribed treatments, echo reports and images; investigations and
 * treatments are shared lookup lists joined to appointments through their own rows. Every
 * relationship is required and cascades on delete, so removing a patient removes the whole tree
 * beneath it.
 */
using System;
using Doctor;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Doctor.Migrations
{
    [DbContext(typeof(Context))]
    partial class ContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities and properties are named by strings rather than by the classes themselves, so
        /// this description stands on its own; editing it by hand changes what the next schema diff
        /// is computed against.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records which library release the model was captured with; it is metadata and shapes
            // no table.
            modelBuilder.HasAnnotation("ProductVersion", "3.1.1");

            // One visit's record: vital signs and measurements are non-nullable REAL columns, so
            // an unfilled value is stored as zero, while history fields are nullable TEXT and
            // PatientId holds the owning patient's key.
            modelBuilder.Entity("Doctor.BussinessModel.Appointment", b =>
                {
                    // Key values are assigned by the database on insert, so new entities are added
                    // without setting AppointmentID.
                    b.Property<int>("AppointmentID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // This is the date the echo report screen copies into a report's EchoDate,
                    // both for a new report and for one read back without a date.
                    b.Property<DateTime>("AppointmentDate")
                        .HasColumnType("date");

                    b.Property<string>("CheifComplain")
                        .HasColumnType("TEXT");

                    b.Property<string>("DrugAllergy")
                        .HasColumnType("TEXT");

                    b.Property<string>("FeedingHX")
                        .HasColumnType("TEXT");

                    b.Property<double>("HR")
                        .HasColumnType("REAL");

                    b.Property<double>("Hc")
                        .HasColumnType("REAL");

                    b.Property<double>("Height")
                        .HasColumnType("REAL");

                    b.Property<int>("Immunization")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NSibiling")
                        .HasColumnType("INTEGER");

                    // The only nullable date in the table: a visit with no follow-up booked stores
                    // NULL, whereas AppointmentDate cannot be NULL.
                    b.Property<DateTime?>("NextAppointment")
                        .HasColumnType("date");

                    b.Property<string>("Note")
                        .HasColumnType("TEXT");

                    b.Property<string>("PastMedicalHX")
                        .HasColumnType("TEXT");

                    b.Property<string>("PastSurgicalHx")
                        .HasColumnType("TEXT");

                    // Required foreign key to Patients; the relationship itself is declared in the
                    // second pass further down.
                    b.Property<int>("PatientId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Prescribe")
                        .HasColumnType("TEXT");

                    b.Property<double>("RBS")
                        .HasColumnType("REAL");

                    b.Property<double>("RR")
                        .HasColumnType("REAL");

                    b.Property<double>("Temp")
                        .HasColumnType("REAL");

                    b.Property<int>("Vacinate")
                        .HasColumnType("INTEGER");

                    b.Property<double>("Weight")
                        .HasColumnType("REAL");

                    b.Property<double>("age")
                        .HasColumnType("REAL");

                    b.Property<string>("ageInd")
                        .HasColumnType("TEXT");

                    b.HasKey("AppointmentID");

                    // Indexing each foreign key keeps lookups of a patient's appointments, and the
                    // cascade deletes that follow the key, from scanning the whole table.
                    b.HasIndex("PatientId");

                    b.ToTable("Appointments");
                });

            // Join row between an appointment and a lookup investigation, carrying the result as
            // free text in InvestigationValue; the two foreign key indexes are not unique, so
            // nothing here stops one investigation appearing twice on the same appointment.
            modelBuilder.Entity("Doctor.BussinessModel.Appointment_Investigation", b =>
                {
                    b.Property<int>("Appointment_InvestigationID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AppointmentID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("InvestigationID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("InvestigationValue")
                        .HasColumnType("TEXT");

                    b.HasKey("Appointment_InvestigationID");

                    b.HasIndex("AppointmentID");

                    b.HasIndex("InvestigationID");

                    b.ToTable("AInvestigations");
                });

            // Join row for a prescription: links an appointment to a lookup treatment and keeps
            // Ammoun, Dosage and Period as free text, so the database enforces no unit or range on
            // them.
            modelBuilder.Entity("Doctor.BussinessModel.Appointment_Treatment", b =>
                {
                    b.Property<int>("Appointment_TreatmentID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Ammoun")
                        .HasColumnType("TEXT");

                    b.Property<int>("AppointmentID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Dosage")
                        .HasColumnType("TEXT");

                    b.Property<string>("Period")
                        .HasColumnType("TEXT");

                    b.Property<int>("TreatmentID")
                        .HasColumnType("INTEGER");

                    b.HasKey("Appointment_TreatmentID");

                    b.HasIndex("AppointmentID");

                    b.HasIndex("TreatmentID");

                    b.ToTable("ATreatments");
                });

            // Echo findings are text columns only; EchoDate and BirthDate, which the echo input
            // screen sets, have no column here, so they are not saved and come back as default
            // values when loaded.
            modelBuilder.Entity("Doctor.BussinessModel.EchoScan", b =>
                {
                    b.Property<int>("EchoScanID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("AOA")
                        .HasColumnType("TEXT");

                    b.Property<string>("AV")
                        .HasColumnType("TEXT");

                    b.Property<string>("AVC")
                        .HasColumnType("TEXT");

                    b.Property<int>("AppointmentID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Conclusion")
                        .HasColumnType("TEXT");

                    b.Property<string>("EFFS")
                        .HasColumnType("TEXT");

                    b.Property<string>("IAS")
                        .HasColumnType("TEXT");

                    b.Property<string>("IVS")
                        .HasColumnType("TEXT");

                    b.Property<string>("LAV")
                        .HasColumnType("TEXT");

                    b.Property<string>("PSVR")
                        .HasColumnType("TEXT");

                    // The echo screen gives every other finding a default but not RefDr, so a new
                    // report stores it as NULL until it is entered.
                    b.Property<string>("RefDr")
                        .HasColumnType("TEXT");

                    b.Property<string>("VAC")
                        .HasColumnType("TEXT");

                    b.Property<string>("VSC")
                        .HasColumnType("TEXT");

                    b.HasKey("EchoScanID");

                    b.HasIndex("AppointmentID");

                    b.ToTable("EchoScan");
                });

            // Each picture is one row whose Image column holds the re-encoded image bytes as
            // Base64 text, about four thirds their size: a 300,000-byte image becomes 400,000
            // characters.
            modelBuilder.Entity("Doctor.BussinessModel.Images", b =>
                {
                    b.Property<int>("ImagesID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("AppointmentID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Image")
                        .HasColumnType("TEXT");

                    b.HasKey("ImagesID");

                    b.HasIndex("AppointmentID");

                    b.ToTable("Images");
                });

            // Lookup list of investigation names, referenced by Appointment_Investigation rows and
            // linked to no patient directly.
            modelBuilder.Entity("Doctor.BussinessModel.Investigation", b =>
                {
                    b.Property<int>("InvestigationID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("InvestigationName")
                        .HasColumnType("TEXT");

                    b.HasKey("InvestigationID");

                    b.ToTable("Investigations");
                });

            // Root of the data, since every per-visit table hangs off a patient through
            // Appointments. Name and Phone are nullable TEXT with no unique index, so duplicate
            // names or phones are allowed.
            modelBuilder.Entity("Doctor.BussinessModel.Patient", b =>
                {
                    b.Property<int>("PatientId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<double>("Age")
                        .HasColumnType("REAL");

                    b.Property<int>("AgeIndicator")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("BirthDate")
                        .HasColumnType("date");

                    b.Property<int>("Gender")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Image")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Phone")
                        .HasColumnType("TEXT");

                    b.Property<string>("Recedency")
                        .HasColumnType("TEXT");

                    b.Property<int>("RedCode")
                        .HasColumnType("INTEGER");

                    b.Property<string>("RedCodeMessage")
                        .HasColumnType("TEXT");

                    b.Property<string>("consanguinity")
                        .HasColumnType("TEXT");

                    b.HasKey("PatientId");

                    b.ToTable("Patients");
                });

            // Lookup list of treatment names that prescriptions point to through TreatmentID.
            modelBuilder.Entity("Doctor.BussinessModel.Treatment", b =>
                {
                    b.Property<int>("TreatmentID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("TreatmentName")
                        .HasColumnType("TEXT");

                    b.HasKey("TreatmentID");

                    b.ToTable("Treatments");
                });

            // Relationships are declared only after every entity exists, naming both navigations,
            // so Patient.Appointments and Appointment.Patient are the two ends of one foreign key.
            modelBuilder.Entity("Doctor.BussinessModel.Appointment", b =>
                {
                    // Required plus Cascade means deleting a patient deletes its appointments, and
                    // through the rules below, their investigations, treatments, echo reports and
                    // images.
                    b.HasOne("Doctor.BussinessModel.Patient", "Patient")
                        .WithMany("Appointments")
                        .HasForeignKey("PatientId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Doctor.BussinessModel.Appointment_Investigation", b =>
                {
                    b.HasOne("Doctor.BussinessModel.Appointment", "Appointment")
                        .WithMany("Investigations")
                        .HasForeignKey("AppointmentID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Deleting a lookup investigation also deletes every appointment result that
                    // used it, across all patients.
                    b.HasOne("Doctor.BussinessModel.Investigation", "Investigation")
                        .WithMany("Appointment_Investigations")
                        .HasForeignKey("InvestigationID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Doctor.BussinessModel.Appointment_Treatment", b =>
                {
                    b.HasOne("Doctor.BussinessModel.Appointment", "Appointment")
                        .WithMany("Treatments")
                        .HasForeignKey("AppointmentID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Likewise, removing a treatment from the lookup list removes it from every
                    // prescription that referenced it.
                    b.HasOne("Doctor.BussinessModel.Treatment", "Treatment")
                        .WithMany("Appointment_Treatments")
                        .HasForeignKey("TreatmentID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Doctor.BussinessModel.EchoScan", b =>
                {
                    // WithMany lets an appointment own several echo reports; the echo screen only
                    // creates one when the list is empty and edits only the first.
                    b.HasOne("Doctor.BussinessModel.Appointment", "Appointment")
                        .WithMany("EchoScan")
                        .HasForeignKey("AppointmentID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Doctor.BussinessModel.Images", b =>
                {
                    // Because the key is required, an image removed from an appointment's Images
                    // collection, as the images screen does, is deleted on save instead of being
                    // left without an appointment.
                    b.HasOne("Doctor.BussinessModel.Appointment", "Appointment")
                        .WithMany("Images")
                        .HasForeignKey("AppointmentID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
#pragma warning restore 612, 618
        }
    }
}
