/*
 * Request body carrying a machine identifier and the URL to shorten.
 */
namespace DalmeLio.Dialogs.Model;

public class ShortenUrlRequest {

    public string? MachineId { get; set; }

    public string? Url { get; set; }
}
