/*
 * Exception carrying a request error's description as its message and its numeric code in Code.
 */
using System;
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Base
{
    public class WebApiException: Exception
    {
        public WebApiException(RequestError error)
            : base(error.Description)
        {
            this.Code = error.Code;
        }

        public int Code { get; private set; }
    }
}
