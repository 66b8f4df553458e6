/*
 * Image entry belonging to one appointment, with the image held as a string.
 */
namespace Doctor.BussinessModel
{
    public class Images
    {
        public int ImagesID { get; set; }
        public string Image { get; set; }
        public int AppointmentID { get; set; }
        public Appointment Appointment { get; set; }
    }
}
