# Machine vision verification: inspects cartridges, tubes and plungers on the deck tray.
vision = Runtime.Instrument.Vision
vision.MachineVisionOnOffCtrl(True)
for result in (vision.Cartridges(), vision.Tubes(), vision.Plungers()):
    Runtime.Events.Message(Runtime, result)
vision.MachineVisionOnOffCtrl(False)
