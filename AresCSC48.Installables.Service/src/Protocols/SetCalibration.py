# Sets the tray, plunger and magnet calibration locations of the instrument.
import clr
clr.AddReference("Valvabex.Generics")
from Valvabex.Generics import Parameter
props = Runtime.Instrument.Properties
props.AddOrReplace(Parameter(Name="TrayCalibrationLocation", Value=int(trayLocationVar)))
props.AddOrReplace(Parameter(Name="PlungerCalibrationLocation", Value=int(plungerLocationVar)))
props.AddOrReplace(Parameter(Name="MagnetCalibrationLocation", Value=int(magnetLocationVar)))
