/*
 * Login credentials, with lowercase property names for username and password.
 */
namespace MiroLix.Models;

public class TokenRequest
{
    public string username { get; set; }
    public string password { get; set; }
}
