# Machine vision light test: light on, status, light off.
ares = Runtime.Instrument
ares.VisionLight.TurnOn()
Runtime.Events.Message(Runtime, ares.Vision.LightStatus())
ares.VisionLight.TurnOff()
