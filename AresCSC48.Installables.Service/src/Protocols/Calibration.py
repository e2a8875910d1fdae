# Homes the axes and reports the calibration (reference) locations stored in the instrument.
ares = Runtime.Instrument
ares.Initialize()
for p in ares.Diagnostics.Calibration.Values:
    Runtime.Events.Message(Runtime, "%s = %s" % (p.Name, p.Value))
