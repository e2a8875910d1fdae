# Inspects the whole deck tray with the machine vision camera.
vision = Runtime.Instrument.Vision
vision.MachineVisionOnOffCtrl(True)
Runtime.Events.Message(Runtime, vision.AllOfDeckTray())
vision.MachineVisionOnOffCtrl(False)
