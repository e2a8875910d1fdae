/*
 * Builds, caches and adjusts the instrument's system protocols. On first read,
 * DefaultSystemProtocols chooses a name filter and renamer from IsFSC and creates the protocols
 * from the AresSystemProtocols resources. It then adds required execution parameters to five named
 * protocols. The list is kept for the process's life, so IsFSC only matters if it is set before
 * that first read.
 */
using System.Linq;
using Valvabex.Generics;
using Valvabex.Generics.Business.Inventory;
using Valvabex.Instruments.Ares.Installables.Protocols;
using Valvabex.Protocols;
using Valvabex.Protocols.BackingObject;
using Valvabex.Protocols.Metadata;
using Valvabex.Results;
using Valvabex.Scripting;

namespace Valvabex.Instruments.Ares.Installables
{
	/// <summary>
	/// Static accessors for protocols
	/// </summary>
	public static class AresProtocols
	{

		public static bool IsFSC = false;

		private static IProtocolList m_DefaultSystemProtocols;

		public static IProtocolList DefaultSystemProtocols
		{
			get
			{
				if (m_DefaultSystemProtocols == null)
				{

					System.Predicate<string> predicateProtocol;
					System.Func<string, string> lambdaProtocol;

					// The filter drops ExtractionPreProcessing, and the renamer gives
					// ext_ExtractionPreProcessing_FSC that name, so the FSC variant stands in for
					// the standard one.
					if (IsFSC)
					{
						const string originalProtocolName = "ExtractionPreProcessing";
						const string newProtocolName = "ext_ExtractionPreProcessing_FSC";

						predicateProtocol = protocol => protocol != originalProtocolName;
						lambdaProtocol = protocol => protocol == newProtocolName ? originalProtocolName : protocol;

					}
					else
					{

						// Without FSC, every name starting with ext_ is dropped, and names are
						// left unchanged.
						predicateProtocol = protocol => !protocol.StartsWith("ext_");
						lambdaProtocol = null;

					}

					m_DefaultSystemProtocols = Common.CreateProtocolsFromResourceType<AresSystemProtocols>(
						ProtocolAttributes.System,
						"System",
						predicateProtocol,
						lambdaProtocol,
						"{0}",
						"Maxwell {0} Protocol: {1}",
						null);

					// These calls must follow the assignment because each looks up its protocol in
					// m_DefaultSystemProtocols. Single throws if the name is missing or appears
					// twice.
					SetupSelfTestProtocolParameters();
					SetupIsDoorOpenProtocolParameters();
					SetupPostProcessingProtocolParameters();
					SetupSanitizationProtocolParameters();
					SetupStartupInfoProtocolParameters();
				}
				return m_DefaultSystemProtocols;
			}
		}

		private static void SetupStartupInfoProtocolParameters()
		{
			var protocol = m_DefaultSystemProtocols.Single(p => p.Name == "StartupInfo");
			// Each of these required parameters starts as an empty ParameterList.
			protocol.MetaData.Execution.RequiredParameters.Add(new Parameter() { Name = "InstrumentInfoParam", Value = new ParameterList() });
			protocol.MetaData.Execution.RequiredParameters.Add(new Parameter() { Name = "FirmwareInfoParam", Value = new ParameterList() });
			protocol.MetaData.Execution.RequiredParameters.Add(new Parameter() { Name = "CalibrationInfoParam", Value = new ParameterList() });
		}

		private static void SetupSelfTestProtocolParameters()
		{
			var protocol = m_DefaultSystemProtocols.Single(p => p.Name == "SelfTest");
			protocol.MetaData.Execution.RequiredParameters.AddAsParameter("StatusParamsVar", new ParameterList());
		}

		private static void SetupIsDoorOpenProtocolParameters()
		{
			var protocol = m_DefaultSystemProtocols.Single(p => p.Name == "IsDoorOpen");
			protocol.MetaData.Execution.RequiredParameters.Add(
				new Parameter
				{
					Name = "IsDoorOpen",
					Value = false
				});
		}

		private static void SetupPostProcessingProtocolParameters()
		{
			var protocol = m_DefaultSystemProtocols.Single(p => p.Name == "ExtractionPostProcessing");
			// A user-editable flag labelled Eject Plungers, false by default.
			var closedDoor = new Parameter
			{
				DisplayName = "Eject Plungers",
				Name = "doEjectVar",
				Value = false,
				Attributes = ParameterAttributes.UserEditable
			};
			protocol.MetaData.Execution.RequiredParameters.Add(closedDoor);
		}

		private static void SetupSanitizationProtocolParameters()
		{
			var protocol = m_DefaultSystemProtocols.Single(p => p.Name == "Sanitization");
			// A user-editable value labelled Duration (min.), defaulting to 1.
			var closedDoor = new Parameter
			{
				DisplayName = "Duration (min.)",
				Name = "durationInMinutesVar",
				Value = 1,
				Attributes = ParameterAttributes.UserEditable
			};
			protocol.MetaData.Execution.RequiredParameters.Add(closedDoor);
		}
	}
}
