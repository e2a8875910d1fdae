/*
 * Connects a USB measurement parser to the rest of the application. The helper passes itself to
 * the parser as its client, so the parser calls back into ChangeConnectionStatus and DataParsed,
 * which record the connection state and raise events for subscribers. Open and Close start and
 * stop the parser and, in simulator mode, a one-second dispatcher timer that reports the device as
 * connected on each tick. Static helpers convert nullable concentrations to and from text.
 */
using Valvabex.Generics;
using System;
using System.Windows;
using System.Windows.Threading;
using USBPortLib;

namespace Valvabex.Instruments.Ares.Services
{
    public class QuantusHelper : IParserClient
    {
        /// <summary>
        /// Set in the constructor; Open and Close call through it, so assigning null to Parser
        /// makes them throw.
        /// </summary>
        private MeasurementParser _parser = null;
        /// <summary>
        /// Non-null only while the simulator runs, which is how StartSimulator and StopSimulator
        /// tell whether a timer exists.
        /// </summary>
        private DispatcherTimer _timer = null;

        public event EventHandler<QuantusEventArgs> QuantusDataReceived;

        public event EventHandler<QuantusConnectionEventArgs> ConnectionStatusUpdated;

        public QuantusHelper()
        {
            // Instantiate your Parser and point it to 'this'

            Parser = new MeasurementParser(this);
        }

        /// <summary>
        /// Gets or sets the USB Port Library Parser
        /// </summary>
        public MeasurementParser Parser
        {
            get
            {
                return _parser;
            }
            set
            {
                _parser = value;
            }
        }

        public bool IsConnected { get; protected set; }

        public void Open()
        {
            Parser.Open();
            if (ManagersHelper.IsQuantusSimulator)
            {
                StartSimulator();
            }
        }

        public void Close()
        {
            Parser.Close();
            if (ManagersHelper.IsQuantusSimulator)
                StopSimulator();
        }

        public static string ConcentrationToString(double? concentration)
        {
            // A missing value becomes an empty string; a present one uses the current culture's
            // formatting.
            if (!concentration.HasValue)
                return "";
            return concentration.ToString();
        }

        public static double? ToConcentration(string concentration)
        {
            // Blank input returns null without logging, and unparseable text is logged and also
            // returns null, so callers cannot tell the two apart.
            if (!string.IsNullOrWhiteSpace(concentration))
            {
                try
                {
                    return Double.Parse(concentration);
                }
                catch (Exception e)
                {
                    Log.Initialize().Error("Cannot parse Quantus value", e);
                }
            }
            return null;
        }
        #region IParserClient Members

        public void ChangeConnectionStatus(bool connected)
        {
            // The property is set before handlers run, so a handler reading IsConnected sees the
            // new state.
            IsConnected = connected;
            if (ConnectionStatusUpdated != null)
            {
                ConnectionStatusUpdated(this, new QuantusConnectionEventArgs
                {
                    IsConnected = connected
                });
            }
        }

        public void DataParsed(DataEntry entry)
        {
            if (QuantusDataReceived != null)
                QuantusDataReceived(this, new QuantusEventArgs(entry));
        }

        public void ShowConnectionError()
        {
        }

        public void ShowAnotherSoftwareConnectedError()
        {
            System.Windows.MessageBox.Show(Properties.Resources.QuantusAnotherSoftwareMessage);
        }
        #endregion

        #region Simulator

        void StartSimulator()
        {
            // Any running timer is stopped and unhooked first, so repeated Open calls never leave
            // two timers ticking.
            if (_timer != null)
            {
                StopSimulator();
            }
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Raises ConnectionStatusUpdated about once a second for as long as the simulator
            // runs, without producing any data.
            ChangeConnectionStatus(true);
        }

        void StopSimulator()
        {
            if (_timer != null)
            {
                _timer.Stop();
                // Unhooking before dropping the reference means a stopped timer cannot raise
                // Timer_Tick again.
                _timer.Tick -= Timer_Tick;
                _timer = null;
            }
        }

        #endregion
    }
}
