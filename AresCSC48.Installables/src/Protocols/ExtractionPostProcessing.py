# After an extraction: ejects the plungers when doEjectVar is set, turns the heater off.
ares = Runtime.Instrument
if doEjectVar:
    ares.PlungerBar.Eject()
ares.Heater.TurnOff()
