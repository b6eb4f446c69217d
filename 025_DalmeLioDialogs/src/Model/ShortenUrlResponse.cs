/*
 * Response payload holding a single nullable Url value.
 */
namespace DalmeLio.Dialogs.Model;

public class ShortenUrlResponse {

    public string? Url { get; set; }
}
