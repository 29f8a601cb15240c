/// <summary>
/// 战场中的栅格坐标
/// </summary>
public class GRIDXY
{
    /// <summary>
    /// Builds a cell from a value packed by Code.
    /// </summary>
    public GRIDXY(int xy)
    {
        UnCode(xy);
    }
    public GRIDXY(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
    /// <summary>
    /// Marks "no cell" as (-1, -1).
    /// </summary>
    public static readonly GRIDXY Invalid = new GRIDXY(-1, -1);


	
    public int x;
    public int y;
	
    public override string ToString()
    {
        return string.Format("gridxy=[{0},{1}]", x, y);
    }
    public GRIDXY Clone()
    {
        return new GRIDXY(x, y);
    }
    /// <summary>
    /// Value comparison of x and y, as the callers' Equals expects; == still compares references.
    /// </summary>
    public override bool Equals(object xy)
    {
        if (xy == null)
        {
            return false;
        }
        if (GetType() != xy.GetType())
        {
            return false;
        }
        GRIDXY tmp = (GRIDXY)xy;
        if (tmp.x != this.x || tmp.y != this.y)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Packs x into the upper 16 bits and y into the lower; e.g. (3, 5) gives 196613.
    /// </summary>
    public int Code()
    {
        return (x << 16 | y);
    }
    public void UnCode(int xy)
    {
        // Each half is masked to 16 bits, so negatives do not round-trip: Invalid does not decode
        // back to (-1, -1).
        x = (xy >> 16) & 0xffff;
        y = xy & 0xffff;
    }
}
