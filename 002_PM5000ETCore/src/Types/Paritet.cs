namespace PM5000ET.Core.Types
{
    /// <summary>
    /// Declaration order fixes None as 0, Even as 1, Odd as 2.
    /// </summary>
    public enum Paritet
    {
        None,
        Even,
        Odd
    }
}
