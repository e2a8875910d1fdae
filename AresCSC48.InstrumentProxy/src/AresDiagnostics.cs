/*
 * Reads instrument sensors and heater ports through the internal proxy's IO port interface and
 * turns the raw port values into sensor bit arrays, door state, temperatures and pass/fail checks.
 * Port numbers and bit indices are not hard-coded but looked up by name in the internal proxy's
 * Properties on each call, so every read uses the current configuration. The Interlock setter is
 * the one place with hardware side effects: under a lock it checks door and touch sensor, programs
 * the interlock flags and the port edge masks, and records the requested state, which AresDoor
 * also reads and writes through the public proxy. Serial number, instrument name and calibration
 * come from the internal proxy's NVS store.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Linq;
    using Valvabex.Generics;
    using Valvabex.Generics.Extensions;
    using Valvabex.Products;
    using Valvabex.Scripting;
    using log4net;

    public class AresDiagnostics : IAresDiagnostics
    {
        private IAres m_PublicProxy;
        private IAresInternal m_InternalProxy;
        /// <summary>
        /// Last value given to the Interlock setter; it is stored even when Profiler.IsExclusive
        /// skips every hardware write, so the getter reports the requested state, not a value read
        /// back from the instrument.
        /// </summary>
        private bool m_Interlock;
        /// <summary>
        /// Created once from the internal proxy in the constructor; InstrumentStatus hands out this
        /// same instance on every call.
        /// </summary>
        private IAresInstrumentStatus m_PersistedStatus;
        private ILog m_Logger = Log.Initialize();


        internal AresDiagnostics(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_PublicProxy = ((Validations.NotNull(PublicProxy, "PublicProxy")));
            m_InternalProxy = ((Validations.NotNull(InternalProxy, "InternalProxy")));
            m_PersistedStatus = new AresInstrumentStatus(InternalProxy);
        }

        #region IAresDiagnostics Members

        /// <summary>
        /// Turns a port value into a bool array by going through its hex string form and the
        /// library's hex-to-binary and bitmask extensions; callers index the result by bit
        /// position, as the sensor checks below do.
        /// </summary>
        bool[] To16BitArray(int data)
        {
            return Convert.ToString(data, 16).HexToBinary(true, 16).BinaryToBitmask().ToArray();
        }

        public bool[] OptoInterrupter
        {
            get
            {
                // The port is read on every access, so two uses of this property may see different
                // values.
                var optoInterrupter = To16BitArray(m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberStepperOptoInterrupter"].AsInt));
                m_Logger.DebugFormat("OptoInterrupter read as '{0}'", optoInterrupter.ToBitString());
                return optoInterrupter;

            }
        }

        public bool IsDoorOpen
        {
            get
            {
                // Any nonzero value on the door port counts as open; AresDoor.IsOpen reads the
                // same port with the same rule.
                return m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberDoorOptoInterrupter"].AsInt) != 0;
            }
        }

        public void VerifySensorClosed(Sensors sensor)
        {
            bool isSensorOpen = false;

            if (sensor == Sensors.Door)
            {
                isSensorOpen = this.IsDoorOpen;
            }
            else
            {
                // Non-door sensors map to a property name whose value is the bit index into the
                // opto-interrupter word; a true bit there means the sensor is open.
                string sensorId = SensorMaps.IDs[sensor];
                int sensorIdx = m_InternalProxy.Properties[sensorId].AsInt;

                isSensorOpen = OptoInterrupter[sensorIdx];
            }

            // Throws a plain Exception carrying the sensor's display name; VerifySensorOpen
            // mirrors this and throws when the bit is false instead.
            if (isSensorOpen)
            {
                string name = SensorMaps.Names[sensor];
                throw new Exception(string.Format(FirmwareErrorMessages.SensorNotClosed, name));
            }
        }

        public void VerifySensorOpen(Sensors sensor)
        {
            bool isSensorOpen = false;

            if (sensor == Sensors.Door)
            {
                isSensorOpen = this.IsDoorOpen;
            }
            else
            {
                string sensorId = SensorMaps.IDs[sensor];
                int sensorIdx = m_InternalProxy.Properties[sensorId].AsInt;

                isSensorOpen = OptoInterrupter[sensorIdx];
            }

            if (!isSensorOpen)
            {
                string name = SensorMaps.Names[sensor];
                throw new Exception(string.Format(FirmwareErrorMessages.SensorNotOpen, name));
            }
        }

        public bool[] TouchSensor
        {
            get
            {
                // Sensor is logic active low => AllTrue returns true if 
                // none of the sensors were touched
                var touchSensor = To16BitArray(m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberTouchSensor"].AsInt));
                m_Logger.DebugFormat("TouchSensor read as '{0}'", touchSensor.ToBitString());
                return touchSensor;
            }
        }

        public bool Interlock
        {
            get
            {
                return m_Interlock;
            }

            set
            {
                // Locks on this instance so concurrent setters cannot interleave the checks, the
                // interlock flags and the edge-mask writes.
                lock (this)
                {
                    // When Profiler.IsExclusive is true no check or hardware write happens; only
                    // the stored flag changes below.
                    if (!m_InternalProxy.Profiler.IsExclusive)
                    {
                        if (value)
                        {
                            // Enabling is refused when the door reads open or any touch line is
                            // low, unless the matching interlock is disabled in Config; each
                            // refusal goes through the internal proxy's Throw.
                            if (m_PublicProxy.Door.IsOpen && !m_InternalProxy.Config.IsDoorInterlockDisabled)
                            {
                                m_InternalProxy.Throw(new System.InvalidOperationException("Door sensor tripped"));
                            }

                            if (!this.TouchSensor.AllTrue() && !this.m_InternalProxy.Config.IsTouchSensorInterlockDisabled)
                            {
                                m_InternalProxy.Throw(new System.InvalidOperationException("Touch sensor engaged"));
                            }
                        }

                        // Disabling always ends with InterlockType.None, which clears both
                        // interlocks and both edge masks; enabling sets only the kinds not
                        // disabled in Config. Example: touch interlock disabled and value true
                        // gives Door only, so the door mask becomes 1 and the touch mask 0.
                        InterlockType interlockType = InterlockType.None;

                        if (value)
                        {
                            if (!m_InternalProxy.Config.IsDoorInterlockDisabled)
                            {
                                interlockType |= InterlockType.Door;
                            }

                            if (!m_InternalProxy.Config.IsTouchSensorInterlockDisabled)
                            {
                                interlockType |= InterlockType.Touchsensor; 
                            }
                        }
                        
                        m_InternalProxy.Interlocks.Set( interlockType );

                        m_InternalProxy.IO.SetPortPositiveEdgeEnableMask(
                            m_InternalProxy.Properties["PortNumberDoorOptoInterrupter"].AsInt,
                            (interlockType & InterlockType.Door) == InterlockType.Door ? 1 : 0);

                        // Touch lines are active low, so all 16 lines are armed on the falling
                        // edge with 0xFFFF, while the door port is armed on its rising edge.
                        m_InternalProxy.IO.SetPortNegativeEdgeEnableMask(
                            m_InternalProxy.Properties["PortNumberTouchSensor"].AsInt,
                            (interlockType & InterlockType.Touchsensor) == InterlockType.Touchsensor ? 0xFFFF : 0);
                    }
                    m_Interlock = value;
                }
            }
        }

        public double CurrentHumidity
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public double CurrentTemperature
        {
            get
            {
                var heaterPortData = m_InternalProxy.IO.GetPortData( m_InternalProxy.Properties["PortNumberHeater"].AsInt );
                var secondHeaterPortData = m_InternalProxy.IO.GetPortData( m_InternalProxy.Properties["PortNumberSecondHeater"].AsInt );

                // Integer division: readings 301 and 302 average to 301, not 301.5.
                var avg = (heaterPortData + secondHeaterPortData) / 2;

                // Port value over the coefficient is taken as Fahrenheit and converted to Celsius;
                // for example avg 1000 with coefficient 10 gives 100 F, and (100 - 32) / 9 * 5 =
                // 37.78 C. AresHeater uses the same coefficient, plus a DAC divider, when it
                // writes these ports.
                return (((double)avg / m_InternalProxy.Properties["TempSensorCoefficient"].AsInt) - 32) / 9 * 5;
            }
        }

        public double CurrentTemperatureEx(int portNumber)
        {
            int port = 0;

            // Only 1 and 2 select a heater port; any other number leaves port at 0, which yields
            // (0 - 32) / 9 * 5 = -17.78 C rather than an error.
            if( portNumber == 1 )
            {
                port = m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberHeater"].AsInt);
            }
            else if (portNumber == 2)
            {
                port = m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberSecondHeater"].AsInt);
            }

            return (((double)port / m_InternalProxy.Properties["TempSensorCoefficient"].AsInt) - 32) / 9 * 5;
        }

        public string SerialNumber
        {
            get
            {
                return m_InternalProxy.NVS.SerialNumber;
            }
            set
            {
                m_InternalProxy.NVS.SerialNumber = value;
            }
        }

        public string InstrumentName
        {
            get
            {
                return m_InternalProxy.NVS.InstrumentName;
            }
            set
            {
                m_InternalProxy.NVS.InstrumentName = value;
            }
        }

        public IParameters Calibration
        {
            get
            {
                ParameterList list = new ParameterList();

                Product pl;

                // If the NVS payload cannot be read the list comes back empty; otherwise it holds
                // the tray, plunger and magnet calibration entries in that order.
                if (m_InternalProxy.NVS.Payload.Get(out pl))
                {
                    list.Add(( ( (ParameterList)pl.Properties)["TrayCalibrationLocation"] ));
                    list.Add(( ( (ParameterList)pl.Properties)["PlungerCalibrationLocation"]) );
                    list.Add(( ( (ParameterList)pl.Properties)["MagnetCalibrationLocation"]) );
                }

                return list; 
            }
        }

        public void ScheduleServiceDate(int DaysForward = 365)
        {
            throw new NotImplementedException();
        }

        public IAresInstrumentStatus InstrumentStatus
        {
            get 
            {
                return m_PersistedStatus; 
            }
        }

        #endregion



        #region IComponent Members

        public void Initialize()
        {

        }

        public void Sleep(params object[] Parameters)
        {

        }

        public void Shutdown()
        {
            
        }

        public ComponentErrorHandling ErrorHandling
        {
            get;
            set;
        }

        #endregion
    }
}
