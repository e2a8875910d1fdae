/*
 * Builds firmware loader channels and finds which port a device is attached to. Create picks the
 * channel class from the device type, attaches the given port, applies the default attributes and
 * opens the port if asked. Discovery runs up to 15 passes. A pass with no port yet enumerates the
 * device's ports, keeps a USB one and waits a second. A pass with a port creates a channel on it,
 * returns it once Probe succeeds and otherwise closes the port. Every method logs an exception
 * before rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using log4net;

using Valvabex.Generics.FW.Ports;
using Valvabex.Generics.FW.Devices;

namespace Valvabex.Generics.FW.Channels
{
    static class ChannelFWFactory
    {
        /// <summary>
        /// One logger, shared by every method of this static class.
        /// </summary>
        private static ILog m_Log = Valvabex.Generics.FW.Log.Initialize();

        /// <summary>
        /// Only DeviceTeltarex is supported; any other device type throws NotSupportedException. The
        /// port is opened only when AutoOpen is set and it is not open yet.
        /// </summary>
        public static IChannelFW Create(IDeviceFW Device, IPortFW DevicePort, bool AutoOpen = true)
        {
            try
            {
                m_Log.DebugFormat("Attempting to create port '{0}'", DevicePort.Name);

                IChannelFW LoaderChannel = null;

                if(Device is DeviceTeltarex)
                {
                    LoaderChannel = new ChannelFWTeltarex() { Port = DevicePort };
                }

                if (LoaderChannel == null)
                {
                    throw new NotSupportedException(string.Format("Device '{0}' is not supported", Device.Name));                    
                }

                // Every channel made here starts with both EraseAllOnWrite and BootFromFlash set.
                LoaderChannel.Attributes = ChannelFWAttributes.Default;

                if (AutoOpen && LoaderChannel.Port.IsOpen == false)
                {
                    LoaderChannel.Port.Open();
                }

                return LoaderChannel;
            }
            catch (Exception ex)
            {
                m_Log.Error(ex);
                // A bare throw keeps the original stack trace after the error is logged.
                throw;
            }
        }

        private static IChannelFW DiscoverWithLoaderType(IDeviceFW Device)
        {
            try
            {
                m_Log.DebugFormat("Attempting to discover device '{0}'", Device.Name);

                IPortFW PortToCheck = null;

                //try up to 15 times
                for (int Counter = 0; Counter < 15; Counter++)
                {
                    //didn't have the port to check yet
                    if (PortToCheck == null)
                    {
                        // Each USB entry overwrites PortToCheck, so when there are several USB
                        // ports the last one enumerated is used.
                        foreach (KeyValuePair<string, DeviceTechnology> Entry in PortFWFactory.Enumerate(Device))
                        {
                            DeviceTechnology DeviceTechnology = Entry.Value;

                            switch (DeviceTechnology)
                            {
                                case DeviceTechnology.USB:
                                    {
                                        PortToCheck = PortFWFactory.Create<PortFWUSB>(Entry.Key);
                                    }
                                    break;
                            }
                        }

                        // If no USB port ever appears, each of the 15 passes sleeps one second,
                        // about 15 seconds in all, before the not-found exception.
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                    }
                    else
                    {
                        IChannelFW LoaderChannel = ChannelFWFactory.Create(Device, PortToCheck);

                        //check and see if the port is the one...

                        if (LoaderChannel.Probe())
                        {
                            m_Log.InfoFormat("Channel created for device '{0}', utilizing port '{1}'", Device.Name, PortToCheck.Name);
                            return LoaderChannel;
                        }

                        // PortToCheck still holds the closed port, so the next pass builds a new
                        // channel on it and Create opens it again.
                        PortToCheck.Close();
                    }
                }

                throw new ArgumentException(string.Format("'{0}' device not found", Device.Name));
            }
            catch (Exception ex)
            {
                m_Log.Error(ex);
                throw;
            }
        }

        public static IChannelFW Discover(IDeviceFW Device)
        {
            try
            {
                return DiscoverWithLoaderType(Device);
            }
            catch(Exception ex)
            {
                // Only the message is logged here, because DiscoverWithLoaderType has already
                // logged the full exception.
                m_Log.Error(ex.Message);
                throw;
            }   
        }
    }
}
