# UV lamp test: lamp on for 5 seconds, then off.
import time
ares = Runtime.Instrument
ares.UVLamp.TurnOn()
time.sleep(5)
ares.UVLamp.TurnOff()
