# Initializes the instrument and reads its identity, firmware and calibration.
ares = Runtime.Instrument
ares.Initialize()
d = ares.Diagnostics
InstrumentInfoParam.AddAsParameter("SerialNumber", d.SerialNumber)
InstrumentInfoParam.AddAsParameter("InstrumentName", d.InstrumentName)
FirmwareInfoParam.AddAsParameter("MachineVision", ares.Vision.GetFWVersion())
CalibrationInfoParam.Merge(d.Calibration)
