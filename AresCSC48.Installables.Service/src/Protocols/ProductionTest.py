# Production test: runs each dependency test in turn.
for name in ("HeaterTest", "MotionTest", "Calibration", "UVLampTest", "FunctionalTest", "IndicatorLedTest", "MachineVisionLightTest", "MachineVisionRefPositionTest"):
    Runtime.Events.Message(Runtime, "Running " + name)
    Runtime.Execute(name)
