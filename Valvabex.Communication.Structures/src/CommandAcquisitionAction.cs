/*
 * Answers acquisition commands by appending randomly generated readings to a caller's result
 * buffer. ProcessCommand first rebuilds each incoming command as a channel-specific type through
 * Create. Setup commands are stored per channel; any other command first waits and then has a
 * reading appended. The wait comes from the command itself, or else from the stored setup for its
 * channel, and is divided by TimeScale. Reading ranges depend on the channel, on the command's
 * PersistentFlags and on GPIO port values held in CommandGPIOAction.portData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Valvabex.Generics.Business.DataAcquisition;
using Valvabex.Generics.Extensions;
using DataChannelMapping = Valvabex.Generics.Business.DataAcquisition.DataChannelMapping;

namespace Valvabex.Communication.Structures
{
    public class CommandAcquisitionAction
    {
        #region Default Constructor

        #endregion //Default Constructor

        #region Properties
        /// <summary>
        /// Divisor applied to delays before sleeping, with values below 1 treated as 1. The default
        /// 0 therefore gives the full delay until ProcessCommand sets it to 10 at the end of its
        /// first call.
        /// </summary>
        public int TimeScale
        {
            get;
            set;
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// The caller's buffer is kept in m_resultBuffer, which UpdateResultBuffer appends to, so
        /// it has to be stored before any reading is written.
        /// </summary>
        public void ProcessCommand(AcqBaseCommand acqCommand, ref StringBuilder resultBuffer)
        {
            m_resultBuffer = resultBuffer;
            var channel = acqCommand.Channel;
            // Create rebuilds the command from its string form as the subtype for the channel's
            // type; a channel type other than the ADC and photon count or current types makes
            // Create throw InvalidOperationException.
            AcqBaseCommand parsedCommand = Create(DataChannelMapping.GetChannelType(channel), acqCommand);

            if (acqCommand.IsSetup)
            {
                // A later setup on the same channel replaces the earlier one and becomes the
                // default delay source for that channel.
                m_channelSetupTable[channel] = parsedCommand;
            }
            else
            {
                ProcessAcquisitionCommand(parsedCommand);
            }

            // Set after handling, so it only affects later calls: a 500 ms delay then sleeps 50
            // ms.
            TimeScale = 10;
        }
        
        private void ProcessAcquisitionCommand(AcqBaseCommand cmd)
        {
            int? delay = null;
            AcqBaseCommand setupCmd;

            // The command's own DelayInMs overrides the one from the channel's setup; with neither
            // present, no sleep happens at all.
            if (m_channelSetupTable.TryGetValue(cmd.Channel, out setupCmd))
            {
                delay = setupCmd.DelayInMs;
            }

            if (cmd.DelayInMs.HasValue)
            {
                delay = cmd.DelayInMs;
            }

            if (delay.HasValue)
            {
                // Integer division: 25 ms at TimeScale 10 sleeps 2 ms. Math.Max keeps a zero or
                // negative TimeScale from dividing by zero.
                Thread.Sleep(delay.Value / Math.Max(1, TimeScale));
            }

            UpdateResultBuffer(cmd);
        }

        /// <summary>
        /// Writes one entry per command as aC{channel}A{id}/{sampleRate}/{value}; channel 5 writes
        /// two entries instead, the second with 24 in place of the sample rate.
        /// </summary>
        private void UpdateResultBuffer(AcqBaseCommand acqCmd)
        {
            //SA400;aC2A5/4/111;aC3A6/4/12;aC4A7/4/333;aC5A8/4/w/s;
            const int sampleRate = 4;
            var data1 = 0;
            var channel = acqCmd.Channel;


	
			// Channels other than 2 to 5 leave data1 at 0 and still get an entry with value 0
			// below.
			switch(channel)
			{
                case 2: //PMT DAC
                    // Random.Next excludes its upper bound, so the port 8 zero case yields 70 to
                    // 129 and the other case 1000 to 1999.
                    if (CommandGPIOAction.portData[8] == 0)
                       data1 = m_randGen.Next(70, 130);
                    else
                            data1 = m_randGen.Next(1000, 2000);
				    break;

                case 3: //Thermistor
                    if (CommandGPIOAction.portData[8] == 0)
                        data1 = m_randGen.Next(-50, 50);
                    else
                        data1 = m_randGen.Next(9500, 10500);
                    break;
                case 4:
                    // The casts assume Create produced an AcqPmtCountCurrentCommand for channel 4,
                    // otherwise they throw InvalidCastException. Next(-1, 1) yields only -1 or 0.
                    if (CommandGPIOAction.portData[3] == 0 && ((AcqPmtCountCurrentCommand)acqCmd).PersistentFlags == 1)
					    data1 = m_randGen.Next(-1, 1);
					else
                    {
                        // PersistentFlags 1, 2 and 0 each pick a range; any other value leaves
                        // data1 at 0.
                        if (((AcqPmtCountCurrentCommand)acqCmd).PersistentFlags == 1)
                            data1 = m_randGen.Next(0, 20000);
					    if (((AcqPmtCountCurrentCommand)acqCmd).PersistentFlags == 2)
                            data1 = m_randGen.Next(10, 1000000000);
                        if (((AcqPmtCountCurrentCommand)acqCmd).PersistentFlags == 0)
							data1 = m_randGen.Next(10, 10000000);
                    }
                    break;
                case 5:
                    var dac0 = m_randGen.Next(10, 10000000);
                    var dac1 = m_randGen.Next(10, 10000000);
				    // Both entries use the same channel and ID, e.g. aC5A7/4/123;aC5A7/24/456; for
				    // ID 7.
				    var dualDACresults = String.Format("aC{0}A{1}/{2}/{3};aC{4}A{5}/{6}/{7};", acqCmd.Channel, acqCmd.ID, sampleRate, dac0, acqCmd.Channel, acqCmd.ID, 24, dac1);
				    m_resultBuffer.AppendSafe(dualDACresults);
				    break;

			}

            // Channel 5 has already appended its pair above, so only the other channels write the
            // single entry here.
            if (acqCmd.Channel != 5)
            {

                var resultBuffer = String.Format("aC{0}A{1}/{2}/{3};", acqCmd.Channel, acqCmd.ID, sampleRate, data1);

                m_resultBuffer.AppendSafe(resultBuffer);
            }

        }

        /// <summary>
        /// Round-trips the command through ToString and the subtype's TryParse to get a typed
        /// instance. The TryParse result is not checked, so text the subtype rejects leaves the new
        /// instance's properties at their defaults.
        /// </summary>
        public static AcqBaseCommand Create(DataChannelType type, AcqBaseCommand acqCommand)
        {
            AcqBaseCommand tempCommand;
            switch (type)
            {
                case DataChannelType.ADCSingleEnded:
                case DataChannelType.ADCDifferential:
                    {
                        var temp = new AcqAdcDCIntegratorCommand();
                        temp.TryParse(acqCommand.ToString());
                        tempCommand = temp;
                        break;
                    }

                case DataChannelType.PhotoncountOrCurrent:
                    {
                        var temp = new AcqPmtCountCurrentCommand();
                        temp.TryParse(acqCommand.ToString());
                        tempCommand = temp;
                        break;
                    }

                default:
                    throw new InvalidOperationException("Invalid channel type");
            }

            return tempCommand;
        }
        #endregion //Methods

        #region Data Members

        private StringBuilder m_resultBuffer;
        /// <summary>
        /// Last setup command per channel number, read by ProcessAcquisitionCommand for its default
        /// delay.
        /// </summary>
        private readonly Dictionary<int, AcqBaseCommand> m_channelSetupTable = new Dictionary<int,AcqBaseCommand>();
        /// <summary>
        /// Seeded from the current millisecond, 0 to 999, so two instances created in the same
        /// millisecond produce the same sequence of readings.
        /// </summary>
        private readonly Random m_randGen = new Random(DateTime.Now.Millisecond);
        #endregion //Data Members
    }
}
