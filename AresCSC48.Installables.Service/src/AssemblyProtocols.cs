/*
 * Builds, once per process, the list of default service protocols loaded from the service resource
 * type, then adjusts the metadata of several named protocols in it. The first read of
 * DefaultServiceProtocols creates the list, stores it in the static field and runs each setup step
 * against that field. Later reads return the cached list. Every setup step finds its protocol by
 * exact name with Single, so a name that is missing or appears twice throws
 * InvalidOperationException out of the first read.
 */
using System;
using System.Linq;
using System.Reflection;
using Valvabex.Generics;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.Metadata;
using ParameterAttributes = Valvabex.Generics.ParameterAttributes;

namespace Valvabex.Instruments.Ares.Installables
{
    public static class AssemblyProtocols
    {
        /// <summary>
        /// Null until the first read of DefaultServiceProtocols, after which it holds the shared
        /// list.
        /// </summary>
        private static IProtocolList m_DefaultServiceProtocols;

        public static IProtocolList DefaultServiceProtocols
        {
            get
            {
                if (m_DefaultServiceProtocols != null) {
                    return m_DefaultServiceProtocols;
                }
                // The field must be assigned before the setup calls below, because each of them
                // reads this field instead of taking the list as an argument.
                m_DefaultServiceProtocols = Common.CreateProtocolsFromResourceType<Installables.Protocols.AresServiceProtocols>(ProtocolAttributes.Protected,
                "Service");
               
                SetupCalibrationParameters();
                SetupProductionTestProtocolParameters("AS8500");
                SetupSetCalibrationProtocolParameters();
                SetupResetServiceStressTestParameters();
                SetupIndicatorLedTestParameters();
                SetupMachineVisionLightTestParameters();
                SetupLonglifeTestParameters();
               
                return m_DefaultServiceProtocols;
            }
        }

        private static void SetupProductionTestProtocolParameters(string partNumber)
        {
            var prodProto = m_DefaultServiceProtocols.Single(p=>p.Name == "ProductionTest");
            prodProto.MetaData.Description = "Service protocol to run production test";

            // Each dependency is registered under its own protocol name, so all eight names here
            // must exist in the list exactly once.
            foreach (var depName in new String[] { "HeaterTest", "MotionTest", "Calibration", 
                "UVLampTest", "FunctionalTest", "IndicatorLedTest", "MachineVisionLightTest", "MachineVisionRefPositionTest" })
            {
                var dependency = m_DefaultServiceProtocols.Single(p=>p.Name == depName);
                prodProto.MetaData.Execution.DependencyParameters.AddAsParameter(dependency.Name, dependency);
            }
            var prodTestReqParamList = prodProto.MetaData.Execution.RequiredParameters;
            // The part number comes from the caller. The three values that follow start empty and
            // carry Print and RunTime, while the two flags set to true are Hidden.
            prodTestReqParamList.Add(new Parameter() { Name = "Instrument Part Number", Value = partNumber });
            prodTestReqParamList.Add(new Parameter() { Name = "Shop Order Number", Value = "", Attributes = ParameterAttributes.Print | ParameterAttributes.RunTime });
            prodTestReqParamList.Add(new Parameter() { Name = "Workstation Number", Value = "", Attributes = ParameterAttributes.Print | ParameterAttributes.RunTime });
            prodTestReqParamList.Add(new Parameter() { Name = "Tester ID", Value = "", Attributes = ParameterAttributes.Print | ParameterAttributes.RunTime });
            prodTestReqParamList.Add(new Parameter() { Name = "ShowSignature", Value = true, Attributes = ParameterAttributes.Hidden });
            prodTestReqParamList.Add(new Parameter() { Name = "ShowWarningOnAbort", Value = true, Attributes = ParameterAttributes.Hidden });
        }

        private static void SetupSetCalibrationProtocolParameters()
        {
            var calProto = m_DefaultServiceProtocols.Single(p => p.Name == "SetCalibration");
            calProto.MetaData.Description = "Service protocol to manually set the calibration values";
            // Default calibration values are 900 for the tray and 30 each for the plunger and the
            // magnet, each flagged RunTime and Print. Name holds the parameter key and DisplayName
            // its label.
            calProto.MetaData.Execution.RequiredParameters.Add(new Parameter() { DisplayName = "Tray Calibration Value", Name ="trayLocationVar", Value = 900, Attributes = ParameterAttributes.RunTime | ParameterAttributes.Print });
            calProto.MetaData.Execution.RequiredParameters.Add(new Parameter() { DisplayName = "Plunger Calibration Value", Name = "plungerLocationVar", Value= 30, Attributes = ParameterAttributes.RunTime | ParameterAttributes.Print });
            calProto.MetaData.Execution.RequiredParameters.Add(new Parameter() { DisplayName = "Magnet Calibration Value", Name = "magnetLocationVar", Value = 30, Attributes = ParameterAttributes.RunTime | ParameterAttributes.Print });
        }

        private static void SetupResetServiceStressTestParameters()
        {
            var calProto = m_DefaultServiceProtocols.Single(p => p.Name == "StressTest");
            // Uses the same IterationCount key as LonglifeTest, but defaults to 500 iterations
            // against 250 there.
            calProto.MetaData.Execution.RequiredParameters.Add(new Parameter() { DisplayName = "Iterations", Name = "IterationCount", Value = 500, Attributes = ParameterAttributes.RunTime | ParameterAttributes.Print });
        }

        private static void SetupCalibrationParameters()
        {
            var calProto = m_DefaultServiceProtocols.Single(p => p.Name == "Calibration");
            // Calibration gets the same hidden ShowWarningOnAbort flag that ProductionTest adds to
            // its own required parameters.
            calProto.MetaData.Execution.RequiredParameters.Add(new Parameter() { Name = "ShowWarningOnAbort", Value = true, Attributes = ParameterAttributes.Hidden });

        }
        private static void SetupIndicatorLedTestParameters()
        {
            var proto = m_DefaultServiceProtocols.Single(p => p.Name == "IndicatorLedTest");

        }

        private static void SetupMachineVisionLightTestParameters()
        {
            var proto = m_DefaultServiceProtocols.Single(p => p.Name == "MachineVisionLightTest");
            
        }
        private static void SetupLonglifeTestParameters()
        {
            var calProto = m_DefaultServiceProtocols.Single(p => p.Name == "LonglifeTest");
            // IterationCount defaults to 250 here, half the StressTest default of 500.
            calProto.MetaData.Execution.RequiredParameters.Add(new Parameter() { DisplayName = "Iterations", Name = "IterationCount", Value = 250, Attributes = ParameterAttributes.RunTime | ParameterAttributes.Print });
        }


       
    }
}
