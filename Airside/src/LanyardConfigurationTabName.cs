/// <summary>
/// The outfit tabs of the lanyard, one per tab element in its six-cell tab strip. Tab1 is the
/// default; the others are for members.
/// </summary>
public enum LanyardConfigurationTabName
{
    Tab1,
    Tab2,
    Tab3,
    Tab4,
    Tab5,
    Tab6
}
