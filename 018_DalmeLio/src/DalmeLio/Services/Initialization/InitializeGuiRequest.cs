/*
 * Marker request for GUI initialization, ordered with an OrderPriority of 50.
 */
using System.Windows.Threading;
using Dalmelio.Requests;
using DalmeLio.Core.Models;

namespace DalmeLio.Services.Initialization;

[OrderPriority(50)]
public class InitializeGuiRequest : IInitializeServiceRequest
{
}
