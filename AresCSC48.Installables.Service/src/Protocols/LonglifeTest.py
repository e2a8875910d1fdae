# Long-life test: IterationCount door open/close cycles.
ares = Runtime.Instrument
for i in range(int(IterationCount)):
    ares.Door.Open()
    ares.Door.Close()
    Runtime.Events.Progress(100 * (i + 1) / int(IterationCount))
