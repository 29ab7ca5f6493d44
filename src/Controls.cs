/// <summary>
/// Control settings kept in the save; the primary item starts as Bo.
/// </summary>
public class Controls
{
    public ItemName primary = ItemName.Bo;
}
