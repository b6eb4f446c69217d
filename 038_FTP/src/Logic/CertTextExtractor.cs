/*
 * Parses a certificate distinguished name such as "CN=host, O=Org, C=US" into seven named parts.
 * Splitting on commas gives the key=value pairs. The key picks which out value receives the text,
 * and any part not found stays empty.
 */
using FTP.Windows;
using System;
using System.Windows;

namespace FTP.Logic
{
    public static class CertTextExtractor
    {
        public static void Extract(string name, out string commonName, out string countryCode, out string state,
            out string city, out string organization, out string unit, out string email)
        {
            string str;
            // Each out value starts as an empty string, so missing keys return "" and not null.
            email = str = string.Empty;
            unit = str = str;
            organization = str = str;
            city = str = str;
            state = str = str;
            countryCode = str = str;
            commonName = str;
            // Example: "CN=host, O=Org, C=US" gives commonName "host", organization "Org" and
            // countryCode "US".
            var datas = name.Split(new[] { ',' });
            foreach (var item in datas)
            {
                // Leading spaces left after the comma split are trimmed so keys match exactly. Key
                // matching is case-sensitive.
                var data = item.TrimStart(new[] { ' ' }).Split(new[] { '=' });
                string type = data[0];
                switch (type)
                {
                    case "CN":
                        commonName = data[1];
                        break;
                    case "C":
                        countryCode = data[1];
                        break;
                    case "ST":
                        state = data[1];
                        break;
                    case "L":
                        city = data[1];
                        break;
                    case "O":
                        organization = data[1];
                        break;
                    case "OU":
                        unit = data[1];
                        break;
                    case "E":
                        email = data[1];
                        break;
                    // Keys other than the seven listed are ignored.
                    default: break;
                }
            }
        }
    }
}
