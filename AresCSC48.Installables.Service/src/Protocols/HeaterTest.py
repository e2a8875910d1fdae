# Heater test: heater on at 37 C, read the temperature, heater off.
ares = Runtime.Instrument
ares.Heater.TurnOn(37.0)
Runtime.Events.Message(Runtime, "Temperature %.1f C" % ares.Diagnostics.CurrentTemperature)
ares.Heater.TurnOff()
