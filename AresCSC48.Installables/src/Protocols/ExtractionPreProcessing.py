# Prepares an extraction: initializes the axes (homing) and moves the tray to the first well.
ares = Runtime.Instrument
ares.Initialize()
ares.Tray.MoveToWell(1)
