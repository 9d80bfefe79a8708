/// <summary>The orders of the three order buttons.</summary>
public enum Order
{
    retreat,
    hold,
    advance
}
