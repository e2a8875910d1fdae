# Returns whether the door is open in the IsDoorOpen parameter.
IsDoorOpen = Runtime.Instrument.Door.IsOpen
