# Turns the machine vision camera off.
Runtime.Instrument.Vision.MachineVisionOnOffCtrl(False)
