namespace MiroLix.Models;

// Item of User.Groups (a team of the user on the trials server).
public class UserGroup
{
    public long Id { get; set; }
    public string Name { get; set; }
}
