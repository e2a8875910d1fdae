# Sets the indicator LED: 0 off, 1 red blink, 2 red, 3 green blink, 4 green, 5 yellow blink, 6 yellow.
Runtime.Instrument.IndicatorLED_Control(int(IndicatorLEDNumber))
