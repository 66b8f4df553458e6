/*
 * Checks two derived values of the business model. An appointment's BMI is weight in kg divided by
 * the square of height in metres, and it is 0 when the height is 0. A patient's red-code flag
 * becomes 1 when a message is set on a new patient, keeps an existing 2, and goes back to 0 for an
 * empty message.
 */
using Doctor.BussinessModel;
using Xunit;

namespace Doctor.Tests
{
    public class BusinessRuleTests
    {
        [Fact]
        public void Bmi_follows_height_in_cm_and_weight_whichever_is_set_last()
        {
            var visit = new Appointment { Weight = 65 };
            visit.Height = 170;
            // Traced: 170 cm is 1.70 m, 1.70² = 2.89 and 65 / 2.89 ≈ 22.49; with 80 kg, 80 / 2.89
            // ≈ 27.68.
            Assert.Equal(22.49, visit.BMI, 2);

            visit.Weight = 80;
            Assert.Equal(27.68, visit.BMI, 2);

            visit.Height = 0;
            Assert.Equal(0, visit.BMI);
        }

        [Fact]
        public void Red_code_message_raises_the_flag_and_empty_clears_it()
        {
            var patient = new Patient();
            patient.RedCodeMessage = "allergic to penicillin";
            Assert.Equal(1, patient.RedCode);

            patient.RedCode = 2;
            patient.RedCodeMessage = "still allergic";
            Assert.Equal(2, patient.RedCode);

            patient.RedCodeMessage = "";
            Assert.Equal(0, patient.RedCode);
        }
    }
}
