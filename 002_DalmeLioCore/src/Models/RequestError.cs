/*
 * Plain error payload with a numeric code and a text description.
 */
using Newtonsoft.Json;
using DalmeLio.Core.Security;

namespace DalmeLio.Core.Models
{
    public class RequestError
    {
        public RequestError()
        {
        }

        public string Description { get; set; }

        public int Code { get; set; }
    }
}
