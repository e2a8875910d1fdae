# Turns the machine vision camera on.
Runtime.Instrument.Vision.MachineVisionOnOffCtrl(True)
