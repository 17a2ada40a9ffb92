using MiroLix.Models.Http;
using Newtonsoft.Json;

namespace MiroLix.Models;

/// <summary>
/// Reply envelope. IsSuccess, Message and Result are filled by the app (Result holds the typed
/// reply); success and errors are read from the server's JSON.
/// </summary>
public class Response
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; }
    public object Result { get; set; }

    public bool success { get; set; }
    public string errors { get; set; }

    /// <summary>
    /// Server reply when a rest client result is kept in a Response (EditAssessmentViewModel.10).
    /// </summary>
    [JsonIgnore]
    public Response Entity { get; set; }

    public static implicit operator Response(HttpResponse<Response> response)
        => new Response { IsSuccess = response.IsSuccessful, Entity = response.Entity };
}
