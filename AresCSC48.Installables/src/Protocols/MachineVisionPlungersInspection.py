# Inspects the plungers on the present decks with the machine vision camera.
vision = Runtime.Instrument.Vision
if IsFrontDeckPresent or IsBackDeckPresent:
    vision.MachineVisionOnOffCtrl(True)
    Runtime.Events.Message(Runtime, vision.AllOfDeckTray())
    vision.MachineVisionOnOffCtrl(False)
