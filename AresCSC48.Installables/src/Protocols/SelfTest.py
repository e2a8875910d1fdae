# Reads the sensors into StatusParamsVar: door, opto interrupters, touch sensors, temperature.
d = Runtime.Instrument.Diagnostics
StatusParamsVar.AddAsParameter("IsDoorOpen", Runtime.Instrument.Door.IsOpen)
StatusParamsVar.AddAsParameter("OptoInterrupter", list(d.OptoInterrupter))
StatusParamsVar.AddAsParameter("TouchSensor", list(d.TouchSensor))
StatusParamsVar.AddAsParameter("CurrentTemperature", d.CurrentTemperature)
