/// <summary>
/// Lists six mini-game kinds plus None, which is zero and so the default value.
/// </summary>
public enum MiniGameType
{
    None,
    InternetCafe,
    Gym,
    KFC,
    Bathhouse,
    Bar,
    FerrisWheel
}
