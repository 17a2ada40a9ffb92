/*
 * User name with the groups (teams) the user belongs to.
 */
namespace MiroLix.Models;

public class User
{
    public string Username { get; set; }
    public UserGroup[] Groups { get; set; }
}
