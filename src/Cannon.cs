/// <summary>The cannon kinds a unit fires with.</summary>
public static class Cannon
{
    public enum CannonTypeAiming
    {
        cannonball,
        wideCannonball,
        narrowCannonball,
        veryNarrowCannonball
    }

    public enum CannonTypeVisual
    {
        cannonball
    }
}
