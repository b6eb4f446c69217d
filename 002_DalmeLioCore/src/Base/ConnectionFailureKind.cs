/*
 * Five kinds of connection failure; default(ConnectionFailureKind) is Unknown.
 */
namespace DalmeLio.Core.Base
{
    public enum ConnectionFailureKind
    {
        Unknown,
        AppFault,
        UserFix,
        ServerSide,
        Authentication
    }
}
