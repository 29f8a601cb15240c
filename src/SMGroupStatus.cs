/// <summary>
/// The four states a group can be in: New, Open, Visited, Done.
/// </summary>
public enum SMGroupStatus {
    New,
    Open,
    Visited,
    Done
}
