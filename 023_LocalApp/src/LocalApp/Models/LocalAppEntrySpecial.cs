/*
 * Two fixed-value choices for local app entries: LookFor = 0 and Executable = 1.
 */
namespace LocalApp.Models
{
  public enum LocalAppEntrySpecial
  {
    LookFor = 0, Executable = 1
  }
}
