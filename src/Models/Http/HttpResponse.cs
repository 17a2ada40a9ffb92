/*
 * Wraps an HTTP call result: the raw response message, status code and success flag, with a
 * generic subclass adding a typed entity and the raw text.
 */
using System.Net;

namespace MiroLix.Models.Http;

public class HttpResponse
{
    public HttpResponseMessage ResponseMessage { get; set; }
    public HttpStatusCode StatusCode { get; set; }
    public bool IsSuccessful { get; set; }
}

/// <summary>
/// Adds the parsed entity and the response body text; this class does not fill them from
/// ResponseMessage.
/// </summary>
public class HttpResponse<TEntity> : HttpResponse
{
    public TEntity Entity { get; set; }
    public string TextResponse { get; set; }
}
