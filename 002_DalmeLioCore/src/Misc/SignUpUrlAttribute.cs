/*
 * Class-level attribute holding a URL and a name, both set by the constructor. Url has a private
 * setter and Name has none, so neither can change after construction.
 */
using System;

namespace DalmeLio.Core.Misc
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SignUpUrlAttribute : Attribute
    {
        private string _url;
        private readonly string _name;
        public SignUpUrlAttribute(string url, string name)
        {
            Url = url;
            _name = name;
        }

        public string Url
        {
            get => _url;
            private set => _url = value;
        }

        public string Name => _name;
    }
}
