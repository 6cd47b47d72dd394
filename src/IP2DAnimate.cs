/*
 * Declares shared animation, input and grid-map contracts. IP2DAnimate exposes position, scale and
 * rotation as getter and setter pairs, and the start and finish handlers pass the animated object
 * back as sender. IGridMap and IGridCell describe a grid addressed by x and y, where each cell
 * holds a weight, a char and a soldier flag.
 */
using UnityEngine;

public delegate void FinishAnimateEventHandler(IP2DAnimate sender);
public delegate void StartAnimateEventHandler(IP2DAnimate sender);
public enum effectStatus
{
    None,
    Enter,
    Exit
}

public interface IP2DAnimate 
{
    Vector2 getPosition();
    void setPosition(Vector2 Position);
    Vector2 getScale();
    void setScale(Vector2 Scale);
    float getRotation();
    void setRotation(float Rotation);
}

public enum AnimateType
{
    linear, endRadical,startRadical,pulse
}

public delegate void OnUnlock();
public enum LocksName
{
    Unlock
}

public enum TimeLimit {
     Total ,
     Month ,
     Week ,
     Day ,
}

public enum InputDirection {
    Left,
    Right,
    Up ,
    Down ,
    NoDirection,
}
/// <summary>
/// A value type, so assigning or passing it copies all four fields.
/// </summary>
public struct cGridCell {
    public int x;
    public int y;
    public float weight;
    public bool test;
}
public interface IGridCell
{
    int GetX();
    int GetY();
    float GetWeight();
    void SetWeight(float weight);
    bool HasSoldier();
    void SetSoldier(bool value);
    char GetChar();
    void UpdateCell(float weight, char ch);
    void ResetCellWeight();
}
public enum CellType
{
    /// <summary>
    /// Values are explicit, so casting the int 1000 gives Target and -1 gives Way.
    /// </summary>
    Way = -1,
    Wall = 0,
    Start = 1,
    Target = 1000
}

public enum CollectType
{
    Linear,
    RandomStart
}

public interface IGridMap {
    void ResetCellWeight(int x,int y);
    void UpdateCell(int x, int y,float weight,char ch);
    bool IsWalkable(int x,int y);
    IGridCell GetCell(int x,int y);
}
public enum ColorType
{
    OpenList,CloseList,CurrentNode,ParentNode
}
