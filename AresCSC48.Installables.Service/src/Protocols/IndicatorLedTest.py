# Indicator LED test: each LED mode in turn, then off.
import time
ares = Runtime.Instrument
for mode in range(1, 7):
    ares.IndicatorLED_Control(mode)
    time.sleep(1)
ares.IndicatorLED_Control(0)
