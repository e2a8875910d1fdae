# Stress test: IterationCount cycles of tray moves between the first and last well.
ares = Runtime.Instrument
for i in range(int(IterationCount)):
    ares.Tray.MoveToWell(1)
    ares.Tray.MoveToWell(12)
    Runtime.Events.Progress(100 * (i + 1) / int(IterationCount))
