/*
 * Four modes: entering a new patient, editing one, today's records, showing patient information.
 */
namespace Doctor
{
    public enum InputMode
    {
        InputNewPatient,
        EditExistingPatient,
        TodayRecords,
        ShowPatientInformation
    }
}
