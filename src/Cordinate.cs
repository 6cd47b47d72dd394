/*
 * Plain pair of integer grid coordinates, set together by its constructor.
 */
using UnityEngine;

public struct Cordinate
{
    public int x, y;

    public Cordinate(int xCo, int yCo)
    {
        x = xCo;
        y = yCo;
    }
}
