# Sanitizes the cabinet: UV lamp on for durationInMinutesVar minutes, then off.
import time
ares = Runtime.Instrument
ares.UVLamp.TurnOn()
try:
    time.sleep(60 * int(durationInMinutesVar))
finally:
    ares.UVLamp.TurnOff()
