/// <summary>
/// The airport's vehicles. Used in PlayMaker action fields, so the order of the members matters.
/// </summary>
public enum Vehicle
{
    None = 0,
    Hercules,
    Stella,
    Gallon,
    Frank,
    Lifty,
    Shifty,
    Swifty,
    Trunk
}
