/// <summary>
/// Holds a source DataGroup given at construction; the destination group and m_shizhe start null
/// and the three integers start at zero.
/// </summary>
public class JieMengData
{
    public DataGroup m_source_group;
    public DataGroup m_dest_group;
    public int m_jin;
    public int m_liang;
    public int m_qixian;
    public DataHero m_shizhe;
    public JieMengData(DataGroup sourcegroup)
    {
        m_source_group = sourcegroup;
        m_dest_group = null;
        m_jin = 0;
        m_liang = 0;
        m_qixian = 0;
        m_shizhe = null;
    }
}
