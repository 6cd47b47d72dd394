/// <summary>
/// The slots of a straight jump point table: north (dy -1), east (dx +1), south (dy +1) and west
/// (dx -1).
/// </summary>
public enum Direction
{
    N = 0,
    E = 1,
    S = 2,
    W = 3
}
