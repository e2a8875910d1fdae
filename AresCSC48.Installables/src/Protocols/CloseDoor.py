# Closes the door (moves the tray in).
Runtime.Instrument.Door.Close()
