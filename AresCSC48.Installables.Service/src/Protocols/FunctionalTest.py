# Functional test: door open/close, tray to well 1, plunger and magnet bars home.
ares = Runtime.Instrument
ares.Door.Open()
ares.Door.Close()
ares.Tray.MoveToWell(1)
ares.PlungerBar.Initialize()
ares.MagnetBar.Initialize()
