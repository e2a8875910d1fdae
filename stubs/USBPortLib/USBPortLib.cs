// Stands in for USBPortLib, the fluorometer's USB library (MeasurementParser, IParserClient,
// DataEntry). No device here: Open() reads the readings from the text file named by the app setting
// "QuantusReadingsFile" (or the environment variable QUANTUS_READINGS_FILE), one reading a line:
//   Protocol,Concentration,Unit[,Status,RawData,LowStandard,HighStandard,Volume]   (invariant culture)
// A missing file is reported as a connection error (ChangeConnectionStatus(false), ShowConnectionError);
// otherwise the client gets one DataParsed call per reading, on the calling thread, and is then told it is connected.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace USBPortLib
{
	public interface IParserClient
	{
		void DataParsed(DataEntry entry);
		void ShowConnectionError();
		void ShowAnotherSoftwareConnectedError();
		void ChangeConnectionStatus(bool connected);
	}

	public class DataEntry
	{
		public string SampleID { get; set; }
		public string Protocol { get; set; }
		public double? Concentration { get; set; }
		public string Unit { get; set; }
		public string Status { get; set; }
		public DateTime Time { get; set; }
		public string RawData { get; set; }
		public string LowStandard { get; set; }
		public string HighStandard { get; set; }
		public string Volume { get; set; }
	}

	public class MeasurementParser
	{
		private readonly IParserClient m_client;
		private bool m_open;

		public MeasurementParser(IParserClient client)
		{
			m_client = client;
		}

		private static string ReadingsFile =>
			ConfigurationManager.AppSettings["QuantusReadingsFile"] ?? Environment.GetEnvironmentVariable("QUANTUS_READINGS_FILE");

		public void Open()
		{
			if (m_open)
			{
				return;
			}
			var file = ReadingsFile;
			if (string.IsNullOrEmpty(file) || !File.Exists(file))
			{
				m_client.ChangeConnectionStatus(false);
				m_client.ShowConnectionError();
				return;
			}
			m_open = true;
			foreach (var line in File.ReadAllLines(file))
			{
				if (string.IsNullOrWhiteSpace(line))
				{
					continue;
				}
				var f = line.Split(',');
				string Field(int i) => i < f.Length ? f[i].Trim() : null;
				m_client.DataParsed(new DataEntry
				{
					Protocol = Field(0),
					Concentration = double.TryParse(Field(1), NumberStyles.Float, CultureInfo.InvariantCulture, out var c) ? c : (double?)null,
					Unit = Field(2),
					Status = Field(3),
					RawData = Field(4) ?? line,
					LowStandard = Field(5),
					HighStandard = Field(6),
					Volume = Field(7),
					Time = DateTime.Now
				});
			}
			m_client.ChangeConnectionStatus(true);
		}

		public void Close()
		{
			m_open = false;
		}
	}
}
