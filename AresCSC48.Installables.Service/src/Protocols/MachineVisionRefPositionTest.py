# Reads the machine vision reference positions.
Runtime.Events.Message(Runtime, Runtime.Instrument.Vision.GetReferencePositions())
