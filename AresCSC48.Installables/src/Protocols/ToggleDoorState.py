# Opens the door when it is closed, closes it when it is open.
ares = Runtime.Instrument
if ares.Door.IsOpen:
    ares.Door.Close()
else:
    ares.Door.Open()
