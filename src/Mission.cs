/// <summary>
/// Progress flags for one named mission in Hero.missions, all false at start.
/// </summary>
public class Mission
{
    public string name;
    public bool enabled = false;
    public bool read = false;
    public bool advertisedNew = false;
    public bool done = false;
    public bool advertisedDone = false;
}
