/*
 * Names the lifecycle phases a screen moves through during display.
 */
namespace Pelleza
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
