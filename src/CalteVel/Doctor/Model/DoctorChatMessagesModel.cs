/*
 * Declares enumerations for patient profile details, titles and doctor availability. Every member
 * has an explicit value of 1 or higher, so a default 0 matches no member.
 */
using System.ComponentModel;

namespace CalteVel.Doctor.Model
{
    public enum MaritalStatusEnum
    {
        Single = 1,
        Married = 2,
        Divorced = 3,
        Widowed = 4,
        Separated = 5,
        NotDisclosed = 6
    }

    public enum NumberOfChildrenEnum
    {
        OneChild = 1,
        TwoChildrens = 2,
        ThreeChildrens = 3,
        FourChildrens = 4,
        FiveChildrens = 5,
        SixPlus = 6,
        /// <summary>
        /// None takes 7, after SixPlus, so ordering by value puts it last rather than first.
        /// </summary>
        None = 7
    }

    public enum OccupationEnum
    {
        Unemployed = 1,
        Doctor = 2,
        Programmer = 3
    }

    public enum GenderEnum
    {
        Male = 1, 
        Female = 2
    }

    public enum TitleEnum
    {
        /// <summary>
        /// Each Description holds a dotted key string, not the display text itself.
        /// </summary>
        [Description("OnlineNutritionist.Title.Mr")]
        Mr = 1,

        [Description("OnlineNutritionist.Title.Ms")]
        Ms = 2,

        [Description("OnlineNutritionist.Title.Mrs")]
        Mrs = 3
    }

    public enum AgeOfChildrensEnum
    {
        OneFive = 1,
        FiveTen = 2,
        TenFifteen = 3,
        FifteenTwenty = 4,
        TwentyPlus = 5,
        NotApplicable = 6
    }

    public enum DoctorAvailableStatus
    {
        Available = 10,
        Busy = 20,
        Empty = 30
    }
}
