using System.Collections.Generic;
using MediatR;
using DalmeLio.Core.Misc;

namespace DalmeLio.Requests.Requests.Notifications
{
    /// <summary>
    /// Starts a program on this computer; each {name} in its arguments is replaced by Args[name].
    /// </summary>
    public class LaunchLocalAppCommand : IRequest
    {
        public LocalAppEntry Entry { get; set; }

        public Dictionary<string, string> Args { get; set; }
    }
}
