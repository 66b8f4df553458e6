/*
 * An empty model class that carries no data to its view.
 */
namespace Doctor.Models
{
    public class DoctorMessagesModel
    {
    }
}
