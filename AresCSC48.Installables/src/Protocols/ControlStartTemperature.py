# Heats the heater block to the start temperature of an extraction (StartTemperature, default 25 C).
try:
    temperature = float(StartTemperature)
except NameError:
    temperature = 25.0
Runtime.Instrument.Heater.TurnOn(temperature)
Runtime.Events.Message(Runtime, "Heater on at %.1f C" % temperature)
