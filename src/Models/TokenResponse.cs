namespace MiroLix.Models;

// Body of a successful login; the app reads no field of it.
public class TokenResponse
{
}
