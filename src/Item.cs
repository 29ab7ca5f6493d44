/// <summary>
/// Per-item state kept in Hero.items; starts disabled, with no ammo and zero range.
/// </summary>
public class Item
{
    public bool enabled = false;
    public int ammo = 0;
    public float range = 0f;
}
