/// <summary>
/// Identifies specialist messaging tabs; SpecialistsList takes the implicit value 0, the rest step
/// by ten.
/// </summary>
public enum SpecialistMessageNavigationTabEnum
{
    SpecialistsList,
    Inbox = 10,
    Sent = 20,
    Deleted = 30,
    Admin = 40
}
