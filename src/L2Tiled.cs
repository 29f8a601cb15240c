/// <summary>
/// Holds one battle-map tile's state: terrain, point number, occupying army (-1 for none), flag,
/// fire and risk.
/// </summary>
public class L2Tiled
{
    public L2Terrian m_terrian;
    public int m_point;
    public int m_armyid;
    public bool m_occput;
    public bool m_fired;
    public int m_risk;

    public L2Tiled()
    {
        m_terrian = L2Terrian.NONE;
        m_point = 0;
        m_armyid = -1;
        m_occput = false;
        m_fired = false;
        m_risk = 0;
    }
}
