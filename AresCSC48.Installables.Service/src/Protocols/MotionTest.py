# Motion test: initializes the axes and moves the tray across its wells.
ares = Runtime.Instrument
ares.Initialize()
for well in (1, 12, 1):
    ares.Tray.MoveToWell(well)
