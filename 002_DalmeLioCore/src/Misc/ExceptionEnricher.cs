/*
 * A Serilog enricher for logged exceptions of type HttpRequestExceptionEx. When such an
 * exception's Data has a "response" entry, its string form is added as the ResponseBody property.
 * Every other event passes through unchanged.
 */
using RalroRel;
using Serilog.Core;
using Serilog.Events;
using System;

namespace DalmeLio.Core.Misc
{
    public class ExceptionEnricher : ILogEventEnricher
    {
        public ExceptionEnricher()
        {
                
        }
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if(logEvent.Exception != null)
            {
                var httpEx = logEvent.Exception as HttpRequestExceptionEx;
                if (httpEx == null)
                {
                    return;
                }

                if (!httpEx.Data.Contains("response"))
                {
                    return;
                }

                var response = httpEx.Data["response"].ToString();
                // With destructureObjects false, the body is stored as a plain string value.
                var logProperty = propertyFactory.CreateProperty("ResponseBody", response,false);
                // An existing ResponseBody property on the event is kept.
                logEvent.AddPropertyIfAbsent(logProperty);
            }
        }
    }
}
