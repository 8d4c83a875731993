/*
 * Uses the base Joystick behavior unchanged, with no overrides.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FixedJoystick : Joystick
{

}
