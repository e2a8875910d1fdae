# Leaves the instrument idle after a run: plungers ejected by the plunger bar, heaters, UV lamp and indicator LED off.
ares = Runtime.Instrument
ares.PlungerBar.Eject()
ares.Heater.TurnOff()
ares.UVLamp.TurnOff()
ares.IndicatorLED_Control(0)
