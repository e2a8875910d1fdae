/*
 * Lazily builds and caches the instrument's system protocols from a resource type, then tunes
 * specific protocols by name: adding required execution parameters with default values and setting
 * estimated run times. The getter builds the list once, runs every setup step on it, and returns
 * that same instance on later reads. Each setup step finds its protocol with Single, so the built
 * list must hold exactly one protocol with each name looked up, or the first read throws.
 */
using System;
using System.Linq;

using Valvabex.Protocols;
using Valvabex.Generics;

using Valvabex.Instruments.Ares.Installables.Protocols;

namespace Valvabex.Instruments.Ares.Installables
{
    public static class AresProtocols
    {
        /// <summary>
        /// Cache for the built list; null until the first read of DefaultSystemProtocols.
        /// </summary>
        private static IProtocolList m_DefaultSystemProtocols;
        public static IProtocolList DefaultSystemProtocols
        {
            get 
            {
                // Once the list is cached it is returned unchanged, so the setup steps below run
                // only when a list is built.
                if (m_DefaultSystemProtocols != null) 
                {
                    return m_DefaultSystemProtocols;
                }

                // Resource entries whose names start with "ext_" never become system protocols, so
                // no setup step can look one of them up.
                m_DefaultSystemProtocols = Common.CreateProtocolsFromResourceType<AresSystemProtocols>(ProtocolAttributes.SystemProtocol,
                                                                                        "System",
                                                                                        nameFilter: p => !p.StartsWith("ext_"),
                                                                                        displayFormat: "{0}",
                                                                                        displayDescription: "Maxwell {0} Protocol: {1}");
                
                // These run after the field is assigned because each reads
                // m_DefaultSystemProtocols directly; their order does not matter, since each looks
                // up a different protocol name.
                SetupSelfTestProtocolParameters();
                SetupIsDoorOpenProtocolParameters();
                SetupPostProcessingProtocolParameters();
                SetupSanitizationProtocolParameters();
                SetupStartupInfoProtocolParameters();
                SetupMachineVisionInspection();
                SetupMachineVisionPlungersInspection();
                SetupIndicatorLEDControl();

                return m_DefaultSystemProtocols; 
            }
        }

        /// <summary>
        /// Adds three required parameters to StartupInfo, each starting as an empty ParameterList.
        /// </summary>
        private static void SetupStartupInfoProtocolParameters() 
        {
            // Parameters are appended to the protocol's existing required list, so running this
            // twice on the same list would add each one twice.
            var startupInfoProtocol = m_DefaultSystemProtocols.Single(p => p.Name == "StartupInfo");
            startupInfoProtocol.MetaData.Execution.RequiredParameters.Add(new Parameter() 
                                                                        {
                                                                            Name = "InstrumentInfoParam",
                                                                            Value = new ParameterList()
                                                                        });

            startupInfoProtocol.MetaData.Execution.RequiredParameters.Add(new Parameter()
                                                                        {
                                                                            Name = "FirmwareInfoParam",
                                                                            Value = new ParameterList()
                                                                        });

            startupInfoProtocol.MetaData.Execution.RequiredParameters.Add(new Parameter()
                                                                        {
                                                                            Name = "CalibrationInfoParam",
                                                                            Value = new ParameterList()
                                                                        });
        }

        /// <summary>
        /// Gives SelfTest one required parameter, StatusParamsVar, holding an empty ParameterList,
        /// through the AddAsParameter shortcut instead of a hand-built Parameter.
        /// </summary>
        private static void SetupSelfTestProtocolParameters() 
        {
            var selfTestProtocol = m_DefaultSystemProtocols.Single(p => p.Name == "SelfTest");

            selfTestProtocol.MetaData.Execution.RequiredParameters.AddAsParameter("StatusParamsVar", new ParameterList());
        }

        /// <summary>
        /// IsDoorOpen gets a required parameter of the same name that defaults to false.
        /// </summary>
        private static void SetupIsDoorOpenProtocolParameters() 
        {
            var isDoorOpenProtocol = m_DefaultSystemProtocols.Single(p => p.Name == "IsDoorOpen");

            isDoorOpenProtocol.MetaData.Execution.RequiredParameters.Add(new Parameter()
                                                                         {
                                                                            Name = "IsDoorOpen",
                                                                            Value = false
                                                                         });
        } 

        /// <summary>
        /// ExtractionPostProcessing gets a hidden flag, shown as "Eject Plungers", that defaults to
        /// false.
        /// </summary>
        private static void SetupPostProcessingProtocolParameters() 
        {
            var postProcessingProtocol = m_DefaultSystemProtocols.Single(p => p.Name == "ExtractionPostProcessing");

            postProcessingProtocol.MetaData.Execution.RequiredParameters.Add(new Parameter()
                                                                             {
                                                                                DisplayName = "Eject Plungers",
                                                                                Name = "doEjectVar",
                                                                                Value = false,
                                                                                Attributes = ParameterAttributes.Hidden
                                                                             });
        } 

        /// <summary>
        /// Sanitization gets a hidden duration parameter whose default is 1, in minutes as its
        /// display name says.
        /// </summary>
        private static void SetupSanitizationProtocolParameters() 
        {
            var sanitizationProtocol = m_DefaultSystemProtocols.Single(p => p.Name == "Sanitization");

            sanitizationProtocol.MetaData.Execution.RequiredParameters.Add(new Parameter()
                                                                           {
                                                                              DisplayName = "Duration (min.)",
                                                                              Name = "durationInMinutesVar",
                                                                              Value = 1,
                                                                              Attributes = ParameterAttributes.Hidden
                                                                           });
        }

        /// <summary>
        /// Only sets the estimated run time of MachineVisionInspection to 31 seconds; no parameters
        /// are added.
        /// </summary>
        private static void SetupMachineVisionInspection() 
        {
            var inspectionProtocol = m_DefaultSystemProtocols.Single(p => p.Name == "MachineVisionInspection");
            inspectionProtocol.MetaData.Execution.EstimatedTime = TimeSpan.FromSeconds(31);
        }

        /// <summary>
        /// MachineVisionPlungersInspection gets two hidden flags for front and back deck presence,
        /// both false by default, and an estimated time of 15 seconds.
        /// </summary>
        private static void SetupMachineVisionPlungersInspection() 
        {
            var inspectionProtocol = m_DefaultSystemProtocols.Single(p => p.Name == "MachineVisionPlungersInspection");
            inspectionProtocol.MetaData.Execution.RequiredParameters.Add(new Parameter()
                                                                        {
                                                                            DisplayName = "Is front deck present",
                                                                            Name = "IsFrontDeckPresent",
                                                                            Value = false,
                                                                            Attributes = ParameterAttributes.Hidden
                                                                        });

            inspectionProtocol.MetaData.Execution.RequiredParameters.Add(new Parameter()
                                                                        {
                                                                            DisplayName = "Is back deck present",
                                                                            Name = "IsBackDeckPresent",
                                                                            Value = false,
                                                                            Attributes = ParameterAttributes.Hidden
                                                                        });
            inspectionProtocol.MetaData.Execution.EstimatedTime = TimeSpan.FromSeconds(15);
        }

        /// <summary>
        /// IndicatorLEDControl gets a hidden LED number parameter that starts at 0.
        /// </summary>
        private static void SetupIndicatorLEDControl() 
        {
            var ledControlProtocol = m_DefaultSystemProtocols.Single(p => p.Name == "IndicatorLEDControl");

            ledControlProtocol.MetaData.Execution.RequiredParameters.Add(new Parameter()
            {
                DisplayName = "Indicator LED number",
                Name = "IndicatorLEDNumber",
                Value = 0,
                Attributes = ParameterAttributes.Hidden
            });
        }
    }
}
