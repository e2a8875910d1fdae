/*
 * Numbers the four Ares sensors: tray, plunger bar, magnet bar, door.
 */
namespace Valvabex.Instruments.Ares
{
    public enum Sensors
    {
        Tray = 0,
        PlungerBar = 1,
        MagnetBar = 2,
        Door = 3,
    }
}
