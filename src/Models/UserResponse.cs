/*
 * Reply wrapper that holds the user under UserValue.
 */
namespace MiroLix.Models;

public class UserResponse
{
    public User UserValue { get; set; }
}
