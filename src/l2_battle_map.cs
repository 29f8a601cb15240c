/*
 * Holds the 21×21 tactical battle map for one city and answers grid queries about it. LoadMap must
 * run first: it builds m_tiles from two per-city byte resources and caches the CHENG tiles, and
 * every other method reads or writes those tiles. Reach queries (GetRange, GetMoveRange and the
 * risk pass) share a recursive flood fill that appends to m_range and stamps visits with
 * m_search_id. FindWay and FindWayV2 share Open_List and Close_List for an A* search. Fire and
 * flag setters change tiles and then push the full set of marked tiles to l2_ui_map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

public class l2_battle_map : MonoBehaviour {

    /// <summary>
    /// Set in Awake; the last instance to wake replaces any earlier one.
    /// </summary>
    private static l2_battle_map m_instance = null;
    public static l2_battle_map Instance
    {
        get { return m_instance; }
    }

    private DataCity m_city = null;
    /// <summary>
    /// Indexed [x, y]; null until LoadMap runs.
    /// </summary>
    private L2Tiled[,] m_tiles = null;
    /// <summary>
    /// Positions of CHENG tiles, gathered once in LoadMap.
    /// </summary>
    private List<GRIDXY> m_citylist;
    private int m_map_x = 21;
    private int m_map_y = 21;

    /// <summary>
    /// A* work lists, cleared and reused by each FindWay call, so only one path search may run at a
    /// time.
    /// </summary>
    private List<Point> Open_List = null;
    private List<Point> Close_List = null;

    /// <summary>
    /// Visit stamps: a cell equals m_search_id once the current search has reached it, so the array
    /// never needs clearing between searches.
    /// </summary>
    private int[,] m_search_map = new int[21, 21];
    /// <summary>
    /// Best remaining range seen at each cell in the current synchronous search; a later arrival
    /// with less or equal range is pruned.
    /// </summary>
    private int[,] m_range_map = new int[21, 21];
    private List<GRIDXY> m_scanlist = null;
    /// <summary>
    /// Output of the current flood fill; GetRange and GetMoveRange assign a fresh list and return
    /// it.
    /// </summary>
    private List<GRIDXY> m_range;
    private int m_search_id;

    public delegate bool ZOCChecker(int x, int y);
    /// <summary>
    /// Optional stop test for move searches; set by GetMoveRange and left in place afterwards.
    /// </summary>
    private ZOCChecker m_GridChecker = null;
    /// <summary>
    /// False while RiskResetInternal is running, true once every army has been applied.
    /// </summary>
    public bool RiskResetDone = false;

    /// <summary>
    /// A* node: G is the accumulated move cost from the start, H the Manhattan estimate to the
    /// goal, and father the link used to rebuild the path.
    /// </summary>
    class Point
    {
        public int y;
        public int x;
        public int G;
        public int H;

        public Point father;

        public Point(GRIDXY xy) { x = xy.x; y = xy.y; }
        public Point(int x0, int y0) { x = x0; y = y0; }
        public Point(int x0, int y0, int G0, int H0, Point F) { x = x0; y = y0; G = G0; H = H0; father = F; }
    }

    private void Awake()
    {
        m_instance = this;
        Open_List = new List<Point>();
        Close_List = new List<Point>();
    }

    public L2Tiled[,] Tiles
    {
        get { return m_tiles; }
    }

    /// <summary>
    /// Must be called before any other query. Creates fresh default tiles, fills terrain and point
    /// numbers from resources, then caches CHENG tiles; any fire, army or flag state from an
    /// earlier map is discarded.
    /// </summary>
    public void LoadMap(int cityid)
    {
        m_city = Datacenter.Instance.GetDataCity(cityid);
        m_tiles = new L2Tiled[m_map_x, m_map_y];
        for (int y = 0; y < m_map_y; y++)
        {
            for (int x = 0; x < m_map_x; x++)
            {
                m_tiles[x, y] = new L2Tiled();
            }
        }

        LoadTerrianData();
        LoadPointData();

        m_citylist = GetGrids(tile =>
        {
            if (tile.m_terrian == L2Terrian.CHENG) return true;
            return false;
        });
    }

    private void LoadTerrianData()
    {
        // Resources are numbered from zero: a city with m_id 5 loads database/map/CMAP04.
        string file = string.Format("database/map/CMAP{0:D2}", m_city.m_id - 1);
        TextAsset textasset = Resources.Load(file) as TextAsset;
        byte[] bytes = textasset.bytes;

        for (int y = 0; y < m_map_y; y++)
        {
            for (int x = 0; x < m_map_x; x++)
            {
                // Rows in the data are 25 bytes wide and stored top row first, so y is flipped:
                // tile (0, 0) reads byte (21 - 0 - 1) * 25 = 500 and tile (3, 20) reads byte 3.
                // Only the first 21 bytes of each row are used.
                m_tiles[x, y].m_terrian = (L2Terrian)bytes[x + (m_map_y - y - 1) * 25];
            }
        }
    }

    private void LoadPointData()
    {
        string file = string.Format("database/map/PMAP{0:D2}", m_city.m_id - 1);
        TextAsset textasset = Resources.Load(file) as TextAsset;
        byte[] bytes = textasset.bytes;

        for (int y = 0; y < m_map_y; y++)
        {
            for (int x = 0; x < m_map_x; x++)
            {
                // Same layout and y flip as the terrain data.
                m_tiles[x, y].m_point = bytes[x + (m_map_y - y - 1) * 25];
            }
        }
    }

    /// <summary>
    /// Visits one neighbour during a flood fill with the range left after leaving the previous
    /// tile. Off-map and NONE tiles always stop it; in move mode occupied or burning tiles also
    /// stop it.
    /// </summary>
    private void CheckAndSearch(int x, int y, int range, bool move, ZhenxingTypeDetail ztd)
    {
        if (!InMap(x, y)) return;

        if (m_tiles[x, y].m_terrian == L2Terrian.NONE) return;
        if (move)
        {
            if (m_tiles[x, y].m_armyid != -1) return;
            if (m_tiles[x, y].m_fired) return;

        }

        // Already reached in this search: continue only if this arrival has more range left than
        // before, so a cheaper route found later still extends the area. Example: reached first
        // with 1 and later with 3, the tile is expanded again with 3.
        if (m_search_map[x, y] == m_search_id)
        {
            if (range <= m_range_map[x, y])
                return;
            else
                m_range_map[x, y] = range;
        }
        else
        {
            // First arrival: record the tile in the result exactly once for this search.
            AddNode(x, y);
            m_search_map[x, y] = m_search_id;
            m_range_map[x, y] = range;
        }

        if (move)
        {
            // A tile the checker flags is kept in the result but not expanded, so movement ends
            // there.
            if (m_GridChecker != null && m_GridChecker(x, y))
            {
                range = 0;
                return;
            }

            _Search(x, y, range, move, ztd);
        }
        else
        {
            _Search(x, y, range, false, null);
        }
    }

    /// <summary>
    /// The new stamp makes every cell count as unvisited. The start tile is expanded directly and
    /// is not checked or added here; it enters the result only if a neighbour's expansion reaches
    /// back to it.
    /// </summary>
    private void Search(int x, int y, int range, bool move, ZhenxingTypeDetail ztd)
    {
        ++m_search_id;
        _Search(x, y, range, move, ztd);
    }

    /// <summary>
    /// Spends range to leave (x, y) and floods to the four orthogonal neighbours. Move mode charges
    /// the cost of the tile being left and needs strictly more range than that cost: with range 5
    /// and cost 2 the neighbours get 3, with range 2 and cost 2 nothing is expanded. Plain mode
    /// charges 1 per step, so range r reaches tiles up to r steps away over non-NONE terrain.
    /// </summary>
    private void _Search(int x, int y, int range, bool move, ZhenxingTypeDetail ztd)
    {
        if (range == 0) return;

        int new_range = range;
        if (move)
        {
            int move_cost = GetMoveCost(x, y, ztd);
            if (new_range > move_cost)
                new_range -= move_cost;
            else
                return;
        }
        else
        {
            if (new_range > 0)
                new_range--;
            else
                return;
        }

        CheckAndSearch(x + 1, y, new_range, move, ztd);
        CheckAndSearch(x - 1, y, new_range, move, ztd);
        CheckAndSearch(x, y + 1, new_range, move, ztd);
        CheckAndSearch(x, y - 1, new_range, move, ztd);
    }

    private void AddNode(int x, int y)
    {
        m_range.Add(new GRIDXY(x, y));
    }

    /// <summary>
    /// Cost is looked up by the terrain's enum value in the formation detail's cost array, so ztd
    /// must be non-null.
    /// </summary>
    private int GetMoveCost(int x, int y , ZhenxingTypeDetail ztd)
    {
        L2Tiled tile = m_tiles[x, y];      
        return ztd.m_jidong_cost[((int)(tile.m_terrian))]; 
    }

    /// <summary>
    /// Coroutine form of CheckAndSearch. It keeps no per-cell best range: a repeated arrival is not
    /// recorded again but is still expanded, whatever range it carries.
    /// </summary>
    IEnumerator CheckAndSearchV2(int x, int y, int range, bool move, ZhenxingTypeDetail ztd)
    {
        if (!InMap(x, y)) yield break;

        if (m_tiles[x, y].m_terrian == L2Terrian.NONE) yield break;
        if (move)
        {
            if (m_tiles[x, y].m_armyid != -1) yield break;
            if (m_tiles[x, y].m_fired) yield break;

        }

        if (m_search_map[x, y] != m_search_id)
        {
            AddNode(x, y);
            m_search_map[x, y] = m_search_id;
        }

        if (move)
        {
            if (m_GridChecker != null && m_GridChecker(x, y))
            {
                range = 0;
                yield break;
            }

            yield return StartCoroutine(_SearchV2(x, y, range, move, ztd));
        }
        else
        {
            yield return StartCoroutine(_SearchV2(x, y, range, false, null));
        }
    }

    /// <summary>
    /// New stamp as in Search; the caller waits for the whole fill to finish.
    /// </summary>
    IEnumerator SearchV2(int x, int y, int range, bool move, ZhenxingTypeDetail ztd)
    {
        ++m_search_id;
        yield return StartCoroutine(_SearchV2(x, y, range, move, ztd));
    }

    /// <summary>
    /// Each neighbour's coroutine is awaited in turn, so the fill runs depth first in the same
    /// order as _Search but spread over frames.
    /// </summary>
    IEnumerator _SearchV2(int x, int y, int range, bool move, ZhenxingTypeDetail ztd)
    {
        if (range == 0) yield break;

        int new_range = range;
        if (move)
        {
            int move_cost = GetMoveCost(x, y, ztd);
            if (new_range > move_cost)
                new_range -= move_cost;
            else
                yield break;
        }
        else
        {
            if (new_range > 0)
                new_range--;
            else
                yield break;
        }

        yield return StartCoroutine(CheckAndSearchV2(x + 1, y, new_range, move, ztd));
        yield return StartCoroutine(CheckAndSearchV2(x - 1, y, new_range, move, ztd));
        yield return StartCoroutine(CheckAndSearchV2(x, y + 1, new_range, move, ztd));
        yield return StartCoroutine(CheckAndSearchV2(x, y - 1, new_range, move, ztd));
    }

    private bool InMap(int x, int y)
    {
        if (x < 0 || x >= m_map_x) return false;

        if (y < 0 || y >= m_map_y) return false;

        return true;
    }

    public bool IsFree(GRIDXY xy)
    {
        return IsFree(xy.x, xy.y);
    }

    /// <summary>
    /// A tile is free when it is on the map, has terrain other than NONE, has no army and is not
    /// burning; these are the same tests move searches apply.
    /// </summary>
    public bool IsFree(int x, int y)
    {
        if (InMap(x, y))
        {
            if (m_tiles[x, y].m_armyid != -1) return false;

            if (m_tiles[x, y].m_fired) return false;

            if (m_tiles[x, y].m_terrian == L2Terrian.NONE) return false;

            return true;
        }
        return false;
    }

    private delegate bool L2TiledFilter(L2Tiled tile);
    /// <summary>
    /// Scans with y outer and x inner, so results are ordered by y and then by x.
    /// </summary>
    private List<GRIDXY> GetGrids(L2TiledFilter filter)
    {
        List<GRIDXY> list = new List<GRIDXY>();
        for (int y = 0; y < m_map_y; y++)
        {
            for (int x = 0; x < m_map_x; x++)
            {
                if (filter(m_tiles[x, y]))
                {
                    list.Add(new GRIDXY(x, y));
                }
            }
        }
        return list;
    }

    private List<L2Tiled> GetTiles(L2TiledFilter filter)
    {
        List<L2Tiled> list = new List<L2Tiled>();
        for (int y = 0; y < m_map_y; y++)
        {
            for (int x = 0; x < m_map_x; x++)
            {
                if (filter(m_tiles[x, y]))
                {
                    list.Add(m_tiles[x, y]);
                }
            }
        }
        return list;
    }

    private delegate void L2TiledDelegate(int x, int y, L2Tiled tile);
    private void ForTiles(L2TiledDelegate deleg)
    {
        for (int y = 0; y < m_map_y; y++)
        {
            for (int x = 0; x < m_map_x; x++)
            {
                deleg(x, y, m_tiles[x, y]);
            }
        }
    }

    /// <summary>
    /// Linear scan for the lowest G + H; on a tie the node earlier in Open_List wins because the
    /// comparison is strict.
    /// </summary>
    private Point GetMinFFromOpenList()
    {
        Point p = null;
        foreach (Point i in Open_List)
        {
            if (p == null || p.G + p.H > i.G + i.H)
                p = i;
        }
        return p;
    }

    private bool IsInCloseList(int x, int y)
    {
        // determine whether p is contained in Close_List
        foreach (Point p in Close_List)
        {
            if (p.x == x && p.y == y) return true;
        }
        return false;
    }

    private Point GetPointFromCloseList(int x, int y)
    {
        foreach (Point p in Close_List)
        {
            if (p.x == x && p.y == y) return p;
        }
        return null;
    }

    private bool IsInOpenList(int x, int y)
    {
        foreach (Point p in Open_List)
        {
            if (p.x == x && p.y == y) return true;
        }
        return false;
    }

    private Point GetPointFromOpenList(int x, int y)
    {
        foreach (Point p in Open_List)
        {
            if (p.x == x && p.y == y) return p;
        }
        return null;
    }

    /// <summary>
    /// A node's G is its parent's G plus the cost of the node's own tile; the start has no parent
    /// and costs 0.
    /// </summary>
    private int GetG(Point p, ZhenxingTypeDetail ztd)
    {
        if (p.father == null) return 0;
        return p.father.G + GetMoveCost(p.x, p.y, ztd);
    }

    /// <summary>
    /// Manhattan distance, matching four-way movement.
    /// </summary>
    private int GetH(Point p, Point pb)
    {
        return (Mathf.Abs(p.x - pb.x) + Mathf.Abs(p.y - pb.y));
    }

    /// <summary>
    /// Expands p0 to its in-map orthogonal neighbours. Blocked or closed tiles are skipped; an open
    /// tile reached more cheaply through p0 is re-parented, gets the lower G and moves to the end
    /// of Open_List; a new tile is added with G from p0 and H toward the goal pb.
    /// </summary>
    private void CheckP4(Point p0, Point pa, ref Point pb, ZhenxingTypeDetail ztd)
    {
        List<Point> p4 = new List<Point>();
        if (InMap(p0.x - 1, p0.y)) p4.Add(new Point(p0.x - 1, p0.y));
        if (InMap(p0.x + 1, p0.y)) p4.Add(new Point(p0.x + 1, p0.y));
        if (InMap(p0.x, p0.y - 1)) p4.Add(new Point(p0.x, p0.y - 1));
        if (InMap(p0.x, p0.y + 1)) p4.Add(new Point(p0.x, p0.y + 1));

        foreach (Point i in p4)
        {
            int px = i.x;
            int py = i.y;
            if (IsFree(px, py) && !IsInCloseList(px, py))
            {
                if (IsInOpenList(px, py))
                {
                    Point p = GetPointFromOpenList(px, py);
                    // Cost of entering the neighbour, consistent with GetG.
                    int newG = p0.G + GetMoveCost(i.x, i.y, ztd);
                    if (newG < p.G)
                    {
                        Open_List.Remove(p);
                        p.father = p0;
                        p.G = newG;
                        Open_List.Add(p);
                    }
                }
                else
                {
                    Point p = new Point(px, py);
                    p.father = p0;
                    p.G = GetG(p, ztd);
                    p.H = GetH(p, pb);
                    Open_List.Add(p);
                }
            }
        }
    }

    /// <summary>
    /// Returns the steps from start to end, excluding start and including end, or an empty list
    /// when end cannot be reached. The goal must pass IsFree to ever join Open_List, so an occupied
    /// or burning end yields an empty list.
    /// </summary>
    public List<GRIDXY> FindWay(GRIDXY start, GRIDXY end, ZhenxingTypeDetail ztd)
    {
        // init
        Close_List.Clear();
        Open_List.Clear();
        Point pa = new Point(start.x, start.y);
        Point pb = new Point(end.x, end.y);
        Open_List.Add(new Point(start));

        // Stops as soon as the goal enters the open list, before the goal itself is expanded.
        while (!IsInOpenList(end.x, end.y) && Open_List.Count != 0)
        {
            Point p0 = GetMinFFromOpenList();
            if (p0 == null) return null;
            Open_List.Remove(p0);
            Close_List.Add(p0);

            CheckP4(p0, pa, ref pb, ztd);
        }

        List<GRIDXY> path = new List<GRIDXY>();
        // Walks father links back from the goal; if the goal was never opened this is null and the
        // path stays empty.
        Point p = GetPointFromOpenList(pb.x, pb.y);
        while (p != null)
        {
            path.Insert(0, new GRIDXY(p.x, p.y));
            p = p.father;
        }

        if (path.Count > 0)
        {
            // The chain ends at the start node, which is dropped. Example: start equal to end puts
            // the goal in Open_List at once, the loop never runs, the chain holds only the start,
            // and the result is empty.
            if (path[0].x == start.x && path[0].y == start.y)
                path.RemoveAt(0);
        }

        return path;
    }

    /// <summary>
    /// Same search as FindWay, but yields after every fourth expansion and hands the path to
    /// OnCompleted instead of returning it; because Open_List and Close_List are shared, no other
    /// path search may run until it completes.
    /// </summary>
    public IEnumerator FindWayV2(GRIDXY start, GRIDXY end, ZhenxingTypeDetail ztd, Action<List<GRIDXY>> OnCompleted)
    {
        // init
        Close_List.Clear();
        Open_List.Clear();
        Point pa = new Point(start.x, start.y);
        Point pb = new Point(end.x, end.y);
        Open_List.Add(new Point(start));

        int rest = 0;
        while (!IsInOpenList(end.x, end.y) && Open_List.Count != 0)
        {
            Point p0 = GetMinFFromOpenList();
            if (p0 == null) break;
            Open_List.Remove(p0);
            Close_List.Add(p0);

            CheckP4(p0, pa, ref pb, ztd);
            ++rest;
            if(rest%4==0)
                yield return 1;
        }

        List<GRIDXY> path = new List<GRIDXY>();
        Point p = GetPointFromOpenList(pb.x, pb.y);
        while (p != null)
        {
            path.Insert(0, new GRIDXY(p.x, p.y));
            p = p.father;
        }

        if (path.Count > 0)
        {
            if (path[0].x == start.x && path[0].y == start.y)
                path.RemoveAt(0);
        }

        if (OnCompleted != null)
            OnCompleted(path);
    }

    /// <summary>
    /// Pass -1 to clear a tile; an off-map position only logs an error.
    /// </summary>
    public void SetArmy(int armyid, GRIDXY xy)
    {
        if (InMap(xy.x, xy.y))
        {
            m_tiles[xy.x, xy.y].m_armyid = armyid;
        }
        else
        {
            Debug.LogError("err");
        }
    }

    public int GetArmy(GRIDXY xy)
    {
        if (InMap(xy.x, xy.y))
        {
            return m_tiles[xy.x, xy.y].m_armyid;
        }
        return -1;        
    }

    /// <summary>
    /// Plain reach: tiles within range steps over non-NONE terrain, ignoring armies and fire. The
    /// source appears only when range is at least 2, because it is found again through a neighbour.
    /// </summary>
    public List<GRIDXY> GetRange(GRIDXY source_xy, int range)
    {
        m_range = new List<GRIDXY>();

        m_scanlist = new List<GRIDXY>();
        m_scanlist.Add(source_xy);
        Search(source_xy.x, source_xy.y, range, false, null);

        return m_range;
    }

    /// <summary>
    /// Reach for a move: each tile's exit cost comes from ztd, occupied and burning tiles block,
    /// and tiles flagged by Checker are entered but not left. Runs synchronously.
    /// </summary>
    public List<GRIDXY> GetMoveRange(GRIDXY xy, int range, ZhenxingTypeDetail ztd, ZOCChecker Checker)
    {
        m_range = new List<GRIDXY>();

        m_scanlist = new List<GRIDXY>();
        m_scanlist.Add(xy);
        m_GridChecker = Checker;
        Search(xy.x, xy.y, range, true, ztd);

        return m_range;
    }

    /// <summary>
    /// Coroutine overload; it goes through SearchV2, which does not prune repeat arrivals, and
    /// passes the shared m_range list to OnCompleted.
    /// </summary>
    public IEnumerator GetMoveRange(GRIDXY xy, int range, ZhenxingTypeDetail ztd, ZOCChecker Checker, Action<List<GRIDXY>> OnCompleted)
    {
        m_range = new List<GRIDXY>();

        m_scanlist = new List<GRIDXY>();
        m_scanlist.Add(xy);
        m_GridChecker = Checker;
        yield return StartCoroutine(SearchV2(xy.x, xy.y, range, true, ztd));

        if (OnCompleted != null)
            OnCompleted(m_range);
    }

    /// <summary>
    /// Each tile is in the range list at most once, so each occupied tile contributes one id. With
    /// range 1 only the four neighbours are checked and the army on the source tile is not listed.
    /// </summary>
    public List<int> GetArmyIdInRange(GRIDXY xy, int range)
    {
        List<int> army_lst = new List<int>();

        List<GRIDXY> range_lst = GetRange(xy, range);

        foreach (GRIDXY _xy in range_lst)
        {
            int armyid = m_tiles[_xy.x, _xy.y].m_armyid;
            if (armyid != -1)
            {
                army_lst.Add(armyid);
            }
        }
        return army_lst;
    }

    /// <summary>
    /// Returns a copy so callers cannot change the cached list.
    /// </summary>
    public List<GRIDXY> GetMainL2CityList()
    {
        return m_citylist.GetRange(0, m_citylist.Count);
    }

    /// <summary>
    /// Tiles whose point number is at least 6 and not 255, ordered from the highest point number
    /// down; List.Sort is unstable, so ties have no fixed order.
    /// </summary>
    public List<GRIDXY> GetDefendPointList()
    {
        List<GRIDXY> list = GetGrids(tile =>
        {
            if (tile.m_point >= 6 && tile.m_point != 255)
                return true;

            return false;
        });

        list.Sort((x, y) =>
        {
            L2Tiled part_x = m_tiles[x.x, x.y];
            L2Tiled part_y = m_tiles[y.x, y.y];

            if (part_x.m_point > part_y.m_point)
                return -1;
            else if (part_x.m_point < part_y.m_point)
                return 1;
            else
                return 0;
        });

        return list;
    }

    public int GetPointId(GRIDXY xy)
    {
        if (InMap(xy.x, xy.y))
        {
            return m_tiles[xy.x, xy.y].m_point;
        }
        Debug.LogError("gridxy err:" + xy.ToString());
        return 0;
    }

    /// <summary>
    /// Finds the index of source_cityid among this city's links and returns the tiles whose point
    /// number equals that index. If the id is not linked, i ends at citylist.Count after the error
    /// is logged, and tiles with that point number are returned.
    /// </summary>
    public List<GRIDXY> GetRangeByL1City(int source_cityid)
    {
        List<DataCity> citylist = m_city.GetCityLinkByFilter(null);
        int i = 0;
        for (i = 0; i < citylist.Count; i++)
        {
            if (citylist[i].m_id == source_cityid)
                break;
        }
        if (i >= citylist.Count)
        {
            //error.
            Debug.LogError("city not in citylink" + source_cityid.ToString() + " dest:" + m_city.DebugName);
        }

        return GetGrids(tile =>
        {
            if (tile.m_point == i) return true;
            return false;
        });
    }

    public L2Terrian GetTerrian(GRIDXY xy)
    {
        if (InMap(xy.x, xy.y))
            return m_tiles[xy.x, xy.y].m_terrian;

        return L2Terrian.NONE;
    }

    /// <summary>
    /// Classifies dest against source's facing in source's local space: 0 when the angle is at most
    /// 45 degrees, 1 when above 45 and up to 135, otherwise 2. Vector2.Angle returns 0 to 180, so 2
    /// covers angles over 135.
    /// </summary>
    public int GetArmyFaceTo(l2_ui_army source, l2_ui_army dest)
    {
        float angle = 0.0f;

        Vector2 posSource = source.transform.InverseTransformPoint(dest.transform.position);

        if (source.Dir == DIR.UP) // for up
        {
            angle = Vector2.Angle(posSource, Vector2.up);
        }
        else if (source.Dir == DIR.DOWN)//for down
        {
            angle = Vector2.Angle(posSource, Vector2.up * (-1.0f));
        }
        else if (source.Dir == DIR.LEFT) //for left.
        {
            angle = Vector2.Angle(posSource, Vector2.right * (-1.0f));
        }
        else if (source.Dir == DIR.RIGHT) // for right
        {
            angle = Vector2.Angle(posSource, Vector2.right);
        }

        if (angle >= 0.0f && angle <= 45.0f)
            return 0;

        if (angle > 45.0f && angle <= 135.0f)
            return 1;

        return 2;
    }

    public void SetArmyFaceTo(l2_ui_army source, l2_ui_army dest)
    {
        // Tries each DIR value in declaration order and keeps the first that gives 0; if none
        // does, source is left at the last value tried.
        foreach (DIR dir in Enum.GetValues(typeof(DIR)))
        {
            source.Dir = dir;
            int v = GetArmyFaceTo(source, dest);
            if (v == 0)
                break;
        }
    }

    public L2Tiled GetL2Tile(GRIDXY xy)
    {
        if (InMap(xy.x, xy.y))
            return m_tiles[xy.x, xy.y];

        return null;
    }

    /// <summary>
    /// SHUI and ZHAO tiles never change fire state, so they can neither be lit nor put out here;
    /// off-map positions are ignored.
    /// </summary>
    private void SetFireInternal(int x, int y, bool fire)
    {
        if (InMap(x, y))
        {
            if (m_tiles[x, y].m_terrian != L2Terrian.SHUI && m_tiles[x, y].m_terrian != L2Terrian.ZHAO)
                m_tiles[x, y].m_fired = fire;
        }
    }

    public void SetFire(GRIDXY xy, bool fire)
    {
        SetFire(xy.x, xy.y, fire);
    }

    public void SetFire(int x, int y, bool fire)
    {
        SetFireInternal(x, y, fire);

        // The UI is always given the complete set of burning tiles, not just the change.
        List<GRIDXY> gridlist = GetGrids(tile => { if (tile.m_fired) return true; return false; });
        l2_ui_map.Instance.SetFire(gridlist);
    }

    public bool GetFire(GRIDXY xy)
    {
        if (InMap(xy.x, xy.y))
        {
            return m_tiles[xy.x, xy.y].m_fired;
        }
        return false;
    }

    public void SetFlag(GRIDXY xy, bool enbale)
    {
        if (InMap(xy.x, xy.y))
        {
            // Only CHENG tiles can carry the flag; the UI refresh still runs for any other
            // position.
            if (m_tiles[xy.x, xy.y].m_terrian == L2Terrian.CHENG)
            {
                m_tiles[xy.x, xy.y].m_occput = enbale;
            }
        }

        List<GRIDXY> gridlist = GetGrids(tile => { if (tile.m_occput) return true; return false; });

        l2_ui_map.Instance.SetFlag(gridlist);
    }

    /// <summary>
    /// Each burning tile goes out independently with probability about r; an r of 0 puts none out.
    /// </summary>
    public void RandomFireClosed(float r)
    {
        ForTiles((x, y, tile) =>
        {
            if (tile.m_fired && UnityEngine.Random.Range(0f, 1f) < r)
            {
                tile.m_fired = false;
            }
        });

        List<GRIDXY> gridlist = GetGrids(tile => { if (tile.m_fired) return true; return false; });
        l2_ui_map.Instance.SetFire(gridlist);
    }

    public void RandomFireRunning(WIND_DIR dir, float g)
    {
        if (dir == WIND_DIR.WIND_NONE)
            return;

        // New fires are collected first and applied after the scan, so a tile lit in this call
        // does not spread until the next call.
        List<GRIDXY> newfire = new List<GRIDXY>();

        ForTiles((x, y, tile) =>
        {
            if (tile.m_fired && UnityEngine.Random.Range(0f, 1f) < g)
            {
                // Each case lights three neighbours on one side or corner: WIND_0 lights the x + 1
                // column, WIND_90 the y + 1 row, and diagonal winds light the corner tile plus its
                // two orthogonal neighbours on that side.
                switch (dir)
                {
                    case WIND_DIR.WIND_0:
                        newfire.Add(new GRIDXY(x + 1, y + 1));
                        newfire.Add(new GRIDXY(x + 1, y));
                        newfire.Add(new GRIDXY(x + 1, y - 1));
                        break;
                    case WIND_DIR.WIND_45:
                        newfire.Add(new GRIDXY(x, y + 1));
                        newfire.Add(new GRIDXY(x + 1, y + 1));
                        newfire.Add(new GRIDXY(x + 1, y));                        
                        break;
                    case WIND_DIR.WIND_90:
                        newfire.Add(new GRIDXY(x - 1, y + 1));
                        newfire.Add(new GRIDXY(x, y + 1));
                        newfire.Add(new GRIDXY(x + 1, y + 1));                      
                        break;
                    case WIND_DIR.WIND_135:
                        newfire.Add(new GRIDXY(x - 1, y));
                        newfire.Add(new GRIDXY(x - 1, y + 1));
                        newfire.Add(new GRIDXY(x, y + 1));
                        break;
                    case WIND_DIR.WIND_180:
                        newfire.Add(new GRIDXY(x - 1, y + 1));
                        newfire.Add(new GRIDXY(x - 1, y));
                        newfire.Add(new GRIDXY(x - 1, y - 1));
                        break;
                    case WIND_DIR.WIND_225:
                        newfire.Add(new GRIDXY(x - 1, y));
                        newfire.Add(new GRIDXY(x - 1, y - 1));
                        newfire.Add(new GRIDXY(x, y - 1));

                        break;
                    case WIND_DIR.WIND_270:
                        newfire.Add(new GRIDXY(x - 1, y - 1));
                        newfire.Add(new GRIDXY(x, y - 1));
                        newfire.Add(new GRIDXY(x + 1, y - 1));
                        
                        break;
                    case WIND_DIR.WIND_315:
                        newfire.Add(new GRIDXY(x + 1, y));
                        newfire.Add(new GRIDXY(x + 1, y - 1));
                        newfire.Add(new GRIDXY(x, y - 1));
                        break;
                    default:
                        break;
                }
            }
        });

        foreach (GRIDXY xy in newfire)
        {
            // Positions off the map or on SHUI or ZHAO are skipped by SetFireInternal.
            SetFireInternal(xy.x, xy.y, true);
        }

        List<GRIDXY> gridlist = GetGrids(tile => { if (tile.m_fired) return true; return false; });
        l2_ui_map.Instance.SetFire(gridlist);
    }

    /// <summary>
    /// Zeroes every risk value at once, then fills them over later frames; callers should wait for
    /// RiskResetDone before reading m_risk.
    /// </summary>
    public void RiskReset(List<l2_ui_army> enemylist, List<l2_ui_army> aliaslist) 
    {
        RiskResetDone = false;
        ForTiles((x, y, tile) =>
        {
            tile.m_risk = 0;
        });

        StartCoroutine(RiskResetInternal(enemylist, aliaslist));
    }

    private IEnumerator RiskResetInternal(List<l2_ui_army> enemylist, List<l2_ui_army> aliaslist) 
    {
        // Rings accumulate: GetRange with i reaches tiles up to i steps away, and i runs from 1 to
        // 9, so a tile d steps away (d from 1 to 9) gets riskstep added 10 - d times. Example:
        // Shibing 1000 gives riskstep 100, so an adjacent tile gains 900 and a tile 9 steps away
        // gains 100.
        int range = 10;
        foreach (l2_ui_army army in enemylist)
        {
            if (army.Dead)
                continue;

            // Integer division: fewer than 10 Shibing gives 0.
            int riskstep = army.Shibing / range;

            for (int i = 1; i < range; i++)
            {
                List<GRIDXY> rangelist = GetRange(army.GridXY, i);
                foreach (GRIDXY xy in rangelist)
                {
                    if (InMap(xy.x, xy.y))
                    {
                        m_tiles[xy.x, xy.y].m_risk += riskstep;
                    }
                }
            }
            // One army per frame.
            yield return 1;
        }

        // Allied armies subtract the same pattern, so risk can become negative.
        foreach (l2_ui_army army in aliaslist)
        {
            if (army.Dead)
                continue;

            int riskstep = army.Shibing / range;

            for (int i = 1; i < range; i++)
            {
                List<GRIDXY> rangelist = GetRange(army.GridXY, i);
                foreach (GRIDXY xy in rangelist)
                {
                    if (InMap(xy.x, xy.y))
                    {
                        m_tiles[xy.x, xy.y].m_risk -= riskstep;
                    }
                }
            }
            yield return 1;
        }

        RiskResetDone = true;

    }
}
