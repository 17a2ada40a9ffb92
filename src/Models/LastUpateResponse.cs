/*
 * Wraps a single Last_update timestamp.
 */
namespace MiroLix.Models;

public class LastUpateResponse
{
    public DateTime Last_update { get; set; }
}
