// Stand-in for the game's Vector2i: a pair of whole numbers, used for an item's cell in an inventory grid.
using System;

[Serializable]
public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
