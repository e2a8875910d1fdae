/*
 * Runs PMT voltage reads for one channel through an acquisition controller. Each read method first
 * sends a setup command, then sends read commands. It collects replies by subscribing to
 * ReadResultReceived only while those sends run. DoSweep records one data point per reply, using
 * the command ID to carry the voltage. The static helpers derive pulse pair resolution and stitch
 * coefficient from finished readings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business.DataAcquisition;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Sweep the PMT voltage of an acquisition channel and collect the readings.
    /// </summary>
    public class PmtVoltageSweep
    {
        /// <summary>
        /// Every command goes through this controller; its ReadResultReceived event is subscribed
        /// and unsubscribed around each read.
        /// </summary>
        private readonly IAcquisitionController m_acquisition;
        private readonly int m_channel;
        private readonly bool m_dryRun;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="acquisition"></param>
        /// <param name="channel"></param>
        /// <param name="dryRun"></param>
        public PmtVoltageSweep(IAcquisitionController acquisition, int channel, bool dryRun)
        {
            Validations.NotNull(acquisition, "acquisition");
            m_acquisition = acquisition;
            m_channel = channel;
            m_dryRun = dryRun;
            // Defaults used by SetupChannel until a caller changes the properties: 100 ms
            // integration and 3 dead-time samples.
            IntegrationTimeMs = 100;
            DeadtimeSampleCount = 3;
        }

        public int IntegrationTimeMs { get; set; }

        public int DeadtimeSampleCount { get; set; }

        /// <summary>
        /// Send the setup command for the channel.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="pprNs"></param>
        private void SetupChannel(IntegrationMode mode, int pprNs)
        {
            // Each setup sends the same fixed count-mode and current-mode voltages and a stitch
            // coefficient and threshold of 1; only mode, PPR, channel and the two properties vary
            // between calls.
            var Setup = new AcqPmtCountCurrentCommand
            {
                IsSetup = true,
                DeadTimeSamples = DeadtimeSampleCount,
                AcquisitionTime = IntegrationTimeMs,
                Channel = m_channel,
                PPR = pprNs,
                CountModeVoltage = 700,
                CurrentModeVoltage = 250,
                StitchCoefficient = 1,
                StitchThreshold = 1
            };
            Setup.UpdatePersistentFlag(m_dryRun, mode);
            m_acquisition.SendCommand(Setup);
        }

        /// <summary>
        /// Take a single reading at the given voltage.
        /// </summary>
        public ReadResult DoSingleRead(IntegrationMode mode, int voltage, int pprNs)
        {
            Validations.IsTrue(mode == IntegrationMode.Count || mode == IntegrationMode.Current, "Only count or current mode supported");
            SetupChannel(mode, pprNs);

            // ID is fixed at 1 here; in DoSweep the same field carries the voltage.
            var Read = new AcqPmtCountCurrentCommand { Channel = m_channel, ID = 1 };
            Read.UpdateVoltage(mode, voltage);

            ReadResult Result = null;
            // The handler keeps the latest reply. The method returns whatever was captured when
            // the send returns, or null if no reply arrived by then.
            ReadResultEventHandler Handler = Reply => { Result = Reply; };
            m_acquisition.ReadResultReceived += Handler;
            try
            {
                m_acquisition.SendCommandAndReadResultBuffer(Read);
            }
            finally
            {
                // The handler is detached even if the send throws.
                m_acquisition.ReadResultReceived -= Handler;
            }
            return Result;
        }

        /// <summary>
        /// Read the channel at every voltage step from start to end.
        /// </summary>
        public PmtVoltageSweepDataPointList DoSweep(IntegrationMode mode, int startVoltage, int endVoltage, int voltageIncrement, Action<PmtVoltageSweepDataPoint> callback)
        {
            Validations.IsTrue(mode == IntegrationMode.Count || mode == IntegrationMode.Current, "Only count or current mode supported");
            // Both checks are strict, so a start equal to the end or a zero increment is rejected.
            Validations.IsTrue(endVoltage > startVoltage, "End voltage must be greater than start voltate");
            Validations.IsTrue(voltageIncrement > 0, "Voltage increment must be greater than 0");
            // A sweep always sets up with a PPR of 0, while DoSingleRead takes one from the
            // caller.
            SetupChannel(mode, 0);

            var Read = new AcqPmtCountCurrentCommand { Channel = m_channel };
            var DataPoints = new PmtVoltageSweepDataPointList();
            ReadResultEventHandler Handler = Reply =>
            {
                // Voltage comes from Reply.ID, the value the loop writes into the command's ID
                // before each send.
                var Point = new PmtVoltageSweepDataPoint { Voltage = Reply.ID, ReadResult = Reply.Reading };
                DataPoints.Add(Point);
                if (callback != null)
                    callback(Point);
            };

            m_acquisition.ReadResultReceived += Handler;
            try
            {
                // Example: start 500, end 700, increment 100 reads at 500, 600 and 700; with end
                // 650 the last read is at 600, because the next step passes the end.
                for (int Voltage = startVoltage; Voltage <= endVoltage; Voltage += voltageIncrement)
                {
                    Read.ID = Voltage;
                    Read.UpdateVoltage(mode, Voltage);
                    m_acquisition.SendCommandAndReadResultBuffer(Read);
                }
            }
            finally
            {
                m_acquisition.ReadResultReceived -= Handler;
            }
            return DataPoints;
        }

        /// <summary>
        /// Calculate the pulse pair resolution in nanoseconds.
        /// </summary>
        public static int CalculatePpr(double currentDark, double current1, double current2, double count1, double count2)
        {
            Validations.IsTrue(current1 > currentDark, "current1 must be greater that currentDark");
            Validations.IsTrue(count1 > 0, "count1 must be greater than 0");
            Validations.IsTrue(count2 > 0, "count2 must be greater than 0");
            // Expected scales count1 by the ratio of dark-corrected currents. Example: dark 0,
            // current1 1, current2 2, count1 1,000,000, count2 1,900,000 gives Expected 2,000,000.
            // Then (2,000,000 − 1,900,000) / (2,000,000 × 1,900,000) × 1e9 ≈ 26.3, which rounds to
            // 26.
            double Expected = (current2 - currentDark) / (current1 - currentDark) * count1;
            double Measured = count2;
            return (int)Math.Round((Expected - Measured) / (Expected * Measured) * 1e9, 0);
        }

        /// <summary>
        /// Calculate the stitch coefficient between count and current mode.
        /// </summary>
        public static int CalculateStitch(double currentRead, double countRead)
        {
            Validations.IsTrue(currentRead != 0, "current cannot be 0");
            // Example: countRead 50,000 and currentRead 250 give 200. Math.Round without a mode
            // rounds halves to even, so 2.5 becomes 2.
            return (int)Math.Round(countRead / currentRead, 0);
        }
    }

    [DataContract(Namespace = "")]
    public class PmtVoltageSweepDataPoint
    {
        [DataMember]
        public int Voltage { get; set; }

        [DataMember]
        public DataReading ReadResult { get; set; }
    }

    /// <summary>
    /// CollectionDataContract serializes the list as a collection of data points; DoSweep returns
    /// this type.
    /// </summary>
    [CollectionDataContract(Namespace = "")]
    public class PmtVoltageSweepDataPointList : List<PmtVoltageSweepDataPoint>
    {
    }
}
