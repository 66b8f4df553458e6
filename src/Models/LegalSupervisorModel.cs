/*
 * Holds a legal supervisor's name, email and phone number.
 */
namespace Doctor.Models
{
    public class LegalSupervisorModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }

        public LegalSupervisorModel()
        {
        }

        /// <summary>
        /// Takes email first, unlike the property order, so callers must pass arguments in exactly
        /// this order or the values land in the wrong fields.
        /// </summary>
        public LegalSupervisorModel(string email, string firstName, string lastName, string phone)
        {
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            PhoneNumber = phone;
        }
    }
}
