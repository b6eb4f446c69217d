/*
 * Empty abstract base type with no members beyond a protected constructor.
 */
namespace DalmeLio.Core.Models
{
    public abstract class LaunchVerb
    {
        protected LaunchVerb()
        {
        }
    }
}
