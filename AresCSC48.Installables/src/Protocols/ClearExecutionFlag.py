# Clears the instrument's protocol-execution flag.
Runtime.Instrument.Diagnostics.InstrumentStatus.IsExecuting = False
