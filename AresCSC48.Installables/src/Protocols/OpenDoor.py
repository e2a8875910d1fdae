# Opens the door (moves the tray out to the door location).
Runtime.Instrument.Door.Open()
