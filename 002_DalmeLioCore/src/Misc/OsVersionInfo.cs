/*
 * Reads Environment.OSVersion to describe the running Windows release. IsWindow10OrLater looks
 * only at the major version number. Get maps the platform, major and minor numbers to a product
 * name, prefixes it with Microsoft, and appends any service pack text. Versions the tables do not
 * cover return an empty string.
 */
using System;

namespace DalmeLio.Core.Misc
{
    public static class OsVersionInfo
    {
        public static bool IsWindow10OrLater()
        {
            // Only the major number is compared, so 10.0 gives true and 6.3 gives false.
            var result = Environment.OSVersion.Version.Major >= 10;
            return result;
        }

        public static string Get()
        {
            var os = Environment.OSVersion;
            var version = os.Version;
            var productName = string.Empty;

            if (os.Platform == PlatformID.Win32Windows)
            {
                switch (version.Minor)
                {
                    case 0: productName = "Windows 95"; break;
                    case 10:
                        if (version.Revision.ToString() == "2222A")
                            productName = "Windows 98 Second Edition";
                        else
                            productName = "Windows 98";
                        break;
                    case 90: productName = "Windows Me"; break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                switch (version.Major)
                {
                    case 3: productName = "Windows NT 3.51"; break;
                    case 4: productName = "Windows NT 4.0"; break;
                    // Major 5 with minor 0 is named Windows 2000; every other minor under major 5
                    // is named Windows XP.
                    case 5: productName = version.Minor == 0 ? "Windows 2000" : "Windows XP"; break;
                    case 6:
                        // Minors 0, 1 and 2 map to Vista, 7 and 8. Any other minor under major 6,
                        // such as 3, is named Windows 8.1.
                        if (version.Minor == 0) productName = "Windows Vista";
                        else if (version.Minor == 1) productName = "Windows 7";
                        else if (version.Minor == 2) productName = "Windows 8";
                        else productName = "Windows 8.1";
                        break;
                    // Major 10 gives Windows 10 whatever the minor. Majors not listed, such as 11,
                    // leave the name empty.
                    case 10:
                        productName = "Windows 10";
                        break;
                }
            }

            // The prefix and service pack are added only when a name was found, so an unknown
            // version returns an empty string, not a bare prefix.
            if (productName != string.Empty)
            {
                productName = "Microsoft " + productName;

                if (os.ServicePack != string.Empty)
                {
                    productName += " " + os.ServicePack;
                }
            }
            
            return productName;
        }
    }
}
