/// <summary>
/// Lists three joystick kinds; an unassigned field of this type holds Fixed, value zero.
/// </summary>
public enum JoystickType { Fixed, Floating, Dynamic }
