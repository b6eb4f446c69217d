/*
 * Kinds of account; upload code signs requests differently for each.
 */
namespace OneDrive.Models
{
    public enum OneDriveAccountType
    {
        Personal,
        WorkSchool
    }
}
