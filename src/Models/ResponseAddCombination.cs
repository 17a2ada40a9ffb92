namespace MiroLix.Models;

// Reply of POST /add/combination/ (carried in Response.Result by ApiService.GetListAsync).
public class ResponseAddCombination
{
    public bool success { get; set; }
    public int use { get; set; }
    public string errors { get; set; }
}
