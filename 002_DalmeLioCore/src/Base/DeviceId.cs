/*
 * Computes a device identifier once and caches it statically. It first tries an ID from MAC
 * addresses, excluding wireless and virtual adapters. If that throws, is empty, or equals the ID
 * of a builder with no sources, it uses a fixed application-specific source instead.
 */
using System;
using DeviceId;

namespace DalmeLio.Core.Base
{
    public static class DeviceId
    {
#region types/fields

private static string _id;

#endregion

#region public methods

public static string Get()
        {
            // There is no lock, so concurrent first calls may each compute the ID.
            if (_id != null)
                return _id;

            return _id = GetId(b => b.AddMacAddress(excludeWireless: true, excludeVirtual: true))
                         ?? GetId(b => b.AddApplicationSpecificSource("Id 7EBAADC3-0A97-47E6-862B-9F83E4258F8E"));
        }

        private static string GetId(Func<DeviceIdBuilder, DeviceIdBuilder> addSource)
        {
            try
            {
                var id = addSource(new DeviceIdBuilder())
                   .ToString();

                return string.IsNullOrEmpty(id) || id == GetEmptyId() ? null : id;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error getting device id");
                return null;
            }
        }

        private static string GetEmptyId()
        {
            return new DeviceIdBuilder()
                .ToString();
        }

#endregion
    }
}
