/*
 * Builds two cached service protocol lists from the AresServiceProtocols resource type and adds
 * the parameters those protocols need. Each getter builds its list on the first read and then runs
 * the setup helpers in a fixed order. Each helper finds one protocol by its exact name and adds
 * entries to that protocol's execution metadata. The two lists are built the same way except for
 * the part number given to the production test, and later reads return the cached list.
 */
using Valvabex.Generics;
using Valvabex.Instruments.Ares.Installables.Protocols;
using Valvabex.Protocols;
using Valvabex.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Instruments.Ares.Installables
{
    public static class AssemblyProtocols
    {
        /// <summary>
        /// Stays null until the first read of DefaultServiceProtocols and then holds the configured
        /// list.
        /// </summary>
        private static IProtocolList m_DefaultServiceProtocols = null;
        public static IProtocolList DefaultServiceProtocols
        {
            get
            {
                if (m_DefaultServiceProtocols != null)
                    return m_DefaultServiceProtocols;

                // Every setup call below expects this list to hold exactly one protocol each named
                // Calibration, ProductionTest, SetCalibration and StressTest, plus each production
                // test dependency.
                m_DefaultServiceProtocols = Common.CreateProtocolsFromResourceType<AresServiceProtocols>(ProtocolAttributes.Service, "Service", null, null, "{0}", "Maxwell {0} Protocol: {1}", null);
                SetupCalibrationParameters(m_DefaultServiceProtocols);
                // AS4500 becomes the value of the production test's Instrument Part Number
                // parameter.
                SetupProductionTestProtocolParameters(m_DefaultServiceProtocols, "AS4500");
                SetupSetCalibrationProtocolParameters(m_DefaultServiceProtocols);
                SetupResetServiceStressTestParameters(m_DefaultServiceProtocols);
                return m_DefaultServiceProtocols;
            }
        }

        private static IProtocolList m_DefaultServiceProtocolsFSC = null;
        public static IProtocolList DefaultServiceProtocolsFSC
        {
            get
            {
                if (m_DefaultServiceProtocolsFSC != null)
                    return m_DefaultServiceProtocolsFSC;

                m_DefaultServiceProtocolsFSC = Common.CreateProtocolsFromResourceType<AresServiceProtocols>(ProtocolAttributes.Service, "Service", null, null, "{0}", "Maxwell {0} Protocol: {1}", null);
                SetupCalibrationParameters(m_DefaultServiceProtocolsFSC);
                // This is the only difference from DefaultServiceProtocols: AS4600 becomes the
                // production test's part number.
                SetupProductionTestProtocolParameters(m_DefaultServiceProtocolsFSC, "AS4600");
                SetupSetCalibrationProtocolParameters(m_DefaultServiceProtocolsFSC);
                SetupResetServiceStressTestParameters(m_DefaultServiceProtocolsFSC);
                return m_DefaultServiceProtocolsFSC;
            }
        }

        #region Setup Protocol Parameters
        private static void SetupProductionTestProtocolParameters(IProtocolList serviceProtocols, string partNumber)
        {
            // Single throws if no protocol, or more than one, is named ProductionTest, so a
            // missing or duplicated name makes the first read of the list fail.
            var prodProtocol = serviceProtocols.Single(p => p.Name == "ProductionTest");

            prodProtocol.MetaData.Description = "Service protocol to run production test";

            List<string> names = new List<string>()
                {
                    "HeaterTest",
                    "MotionTest",
                    "Calibration",
                    "UVLampTest",
                    "FunctionalTest"
                };

            // Each named protocol is registered as a dependency parameter under its own name, in
            // the order of this list, and each name must match exactly one protocol.
            foreach (var depName in names)
            {
                var dep = serviceProtocols.Single(p => p.Name == depName);
                prodProtocol.MetaData.Execution.DependencyParameters.AddAsParameter(dep.Name, dep);
            }

            var parameters = prodProtocol.MetaData.Execution.RequiredParameters;

            // Add
            parameters.Add(new Parameter() { Name = "Instrument Part Number", Value = partNumber });
            // These three start empty and carry NotPersisted, unlike the part number above.
            parameters.Add(new Parameter() { Name = "Shop Order Number", Value = "", Attributes = ParameterAttributes.NotPersisted});
            parameters.Add(new Parameter() { Name = "Workstation Number", Value = "", Attributes = ParameterAttributes.NotPersisted });
            parameters.Add(new Parameter() { Name = "Tester ID", Value = "", Attributes = ParameterAttributes.NotPersisted });
            // Both hidden flags are set to true, and SetupCalibrationParameters gives Calibration
            // the same ShowWarningOnAbort flag.
            parameters.Add(new Parameter() { Name = "ShowSignature", Value = true, Attributes = ParameterAttributes.Hidden });
            parameters.Add(new Parameter() { Name = "ShowWarningOnAbort", Value = true, Attributes = ParameterAttributes.Hidden });
        }

        private static void SetupSetCalibrationProtocolParameters(IProtocolList serviceProtocols)
        {
            var setCalProtocol = serviceProtocols.Single(p => p.Name == "SetCalibration");
            setCalProtocol.MetaData.Description = "Service protocol to manually set the calibration values";
            // The three calibration values default to 900 for the tray and 30 each for the plunger
            // and the magnet, all flagged NotPersisted.
            var parameters = setCalProtocol.MetaData.Execution.RequiredParameters;

            // Add
            parameters.Add(new Parameter() { Name = "trayLocationVar", DisplayName = "Tray Calibration Value", Value = 900, Attributes = ParameterAttributes .NotPersisted});
            parameters.Add(new Parameter() { Name = "plungerLocationVar", DisplayName = "Plunger Calibration Value", Value = 30, Attributes = ParameterAttributes.NotPersisted });
            parameters.Add(new Parameter() { Name = "magnetLocationVar", DisplayName = "Magnet Calibration Value", Value = 30, Attributes = ParameterAttributes.NotPersisted });
        }

        private static void SetupResetServiceStressTestParameters(IProtocolList serviceProtocols)
        {
            var stressTestProtocol = serviceProtocols.Single(p => p.Name == "StressTest");
            // StressTest gets no description, only an iteration count that defaults to 500 and is
            // flagged NotPersisted.
            var parameters = stressTestProtocol.MetaData.Execution.RequiredParameters;

            parameters.Add(new Parameter() { Name = "IterationCount", DisplayName = "Iterations", Value = 500, Attributes = ParameterAttributes.NotPersisted });
        }

        private static void SetupCalibrationParameters(IProtocolList serviceProtocols)
        {
            // Both getters set up Calibration first, before ProductionTest adds it as a
            // dependency, and it gets only a hidden ShowWarningOnAbort flag set to true.
            var calProtocol = serviceProtocols.Single(p => p.Name == "Calibration");
            var parameters = calProtocol.MetaData.Execution.RequiredParameters;

            parameters.Add(new Parameter() { Name = "ShowWarningOnAbort", Value = true, Attributes = ParameterAttributes.Hidden });
        }
        #endregion
    }
}
