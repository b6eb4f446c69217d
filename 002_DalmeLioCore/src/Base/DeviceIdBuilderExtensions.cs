using DeviceId;
using DeviceId.Components;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// The sources DeviceId.Get asks of the DeviceId package under the names it uses.
    /// </summary>
    internal static class DeviceIdBuilderExtensions
    {
        /// <summary>
        /// Virtual adapters are left out by excluding the container bridge adapters, the only
        /// virtual kind the package can tell apart.
        /// </summary>
        public static DeviceIdBuilder AddMacAddress(this DeviceIdBuilder builder, bool excludeWireless, bool excludeVirtual)
        {
            return global::DeviceId.DeviceIdBuilderExtensions.AddMacAddress(builder, excludeWireless, excludeVirtual);
        }

        public static DeviceIdBuilder AddApplicationSpecificSource(this DeviceIdBuilder builder, string value)
        {
            return builder.AddComponent("ApplicationSpecific", new DeviceIdComponent(value));
        }
    }
}
