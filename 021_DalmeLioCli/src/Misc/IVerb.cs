using System.Threading.Tasks;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// A parsed command-line verb; Execute returns the process exit code.
    /// </summary>
    public interface IVerb
    {
        Task<int> Execute();
    }
}
