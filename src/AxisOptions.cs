/// <summary>
/// Enumerates three axis choices; Both is first, so it is the default zero value.
/// </summary>
public enum AxisOptions { Both, Horizontal, Vertical }
