# Leaves the instrument idle after a run: heaters, UV lamp and indicator LED off.
ares = Runtime.Instrument
ares.Heater.TurnOff()
ares.UVLamp.TurnOff()
ares.IndicatorLED_Control(0)
