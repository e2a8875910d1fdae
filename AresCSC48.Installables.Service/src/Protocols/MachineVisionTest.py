# Machine vision test: camera on, online status and firmware version, camera off.
vision = Runtime.Instrument.Vision
vision.MachineVisionOnOffCtrl(True)
Runtime.Events.Message(Runtime, vision.OnlineStatus())
Runtime.Events.Message(Runtime, vision.GetFWVersion())
vision.MachineVisionOnOffCtrl(False)
