using System.Reflection;
using System.Threading;
using DalmeLio.Core.Security;
using LiteDB;

namespace DalmeLio.Core.Services.Storage
{
    /// <summary>
    /// Makes LiteDB store every [SensitiveData] string sealed by AppVault and open it on reading.
    /// A value still stored as plain text is read as it is and counted, so that the caller can save
    /// it again sealed.
    /// </summary>
    public static class VaultMapping
    {
        private static int _plainReadCount;

        public static void Install(BsonMapper mapper)
        {
            var previous = mapper.ResolveMember;
            mapper.ResolveMember = (type, member, memberMapper) =>
            {
                previous?.Invoke(type, member, memberMapper);
                if (memberMapper.DataType != typeof(string) || member.GetCustomAttribute<SensitiveDataAttribute>(true) == null)
                    return;
                memberMapper.Serialize = (value, m) => value == null ? BsonValue.Null : new BsonValue(AppVault.Protect((string)value));
                memberMapper.Deserialize = (value, m) =>
                {
                    if (value.IsNull)
                        return null;
                    var text = value.AsString;
                    if (AppVault.IsProtected(text))
                        return AppVault.Unprotect(text);
                    if (!string.IsNullOrEmpty(text))
                        Interlocked.Increment(ref _plainReadCount);
                    return text;
                };
            };
        }

        public static void ResetPlainReadCount() => Interlocked.Exchange(ref _plainReadCount, 0);

        public static int GetPlainReadCount() => Volatile.Read(ref _plainReadCount);
    }
}
