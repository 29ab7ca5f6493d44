/// <summary>
/// Implicit values 0 to 11, in this order, index Hero.items.
/// </summary>
public enum ItemName
{
    Bo,
    Arrow,
    Stones,
    Grapple,
    Bomb,
    RegenFruit,
    Flute,
    MagneticArrow,
    Apple,
    ConchShell,
    MagneticGauntlet,
    Fins
}
