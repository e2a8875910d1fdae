/*
 * Sends GPIO commands to the instrument over the proxy's communication channel and reads port
 * values back from the shared result queue. Each operation first runs Validate, logs entry and
 * exit both to the proxy logger and the context event stream, builds a command string into an
 * Operation's sq0 and sends it with SendAndWaitForCompletion. Reads then lock the GPIO result
 * queue, take entries until one matches the requested port (and output id), put the skipped ones
 * back and unlock. Failures get port metadata attached and go to InstrumentExtensions.Handle; if
 * that returns, reads yield 0.
 */
using System;
using System.Collections.Generic;
using log4net;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Scripting;
using Valvabex.Instruments;
using Valvabex.Generics.Extensions;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Handles all of the IO data (press and release actions, inputs)
	/// </summary>
	public class IOController : IIOController
	{
		/// <summary>
		/// Hosting instrument proxy
		/// </summary>
		internal InstrumentProxy Proxy = null;
		/// <summary>
		/// Default ctor
		/// </summary>
		internal IOController()
		{
		}
		/// <summary>
		/// Construction by tagging instrument proxy
		/// </summary>
		/// <param name="HostProxy"></param>
		internal IOController(InstrumentProxy HostProxy)
		{
			// The value returned by the null check is stored; the default constructor leaves Proxy
			// null, so Validate throws until a proxy is set.
			Proxy = Validations.NotNull(HostProxy,"Proxy");
		}

		#region IIOController Members

		/// <summary>
		/// SetPortData
		/// </summary>
		public virtual void SetPortData(int PortNumber,int PortData)
		{
			// Navigate tree
			Validate();
			// Operation
			try
			{
				Proxy.Logger.DebugFormat("SetPortData(): {0} = {1}",PortNumber,PortData);
				Proxy.Context.Events.Debug(this,string.Format("SetPortData(): {0} = {1}",PortNumber,PortData));
				// Ports 1 to 84 are accepted; the throw is inside the try, so a bad port also
				// reaches Handle with its port number attached. For example, port 3 with data 5
				// sends "cA3A5".
				if (PortNumber < 1 || PortNumber > 84)
					throw new ArgumentOutOfRangeException("PortNumber");
				// Operate
				Operation Operation = new Operation {sq0="cA"+PortNumber.ToString()+"A"+PortData.ToString(),go=1};
				// Blocks until the channel reports the operation complete.
				Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(Operation);
			}
			catch (Exception ex)
			{
				// The port number travels with the exception so the handler can report which port
				// failed.
				ex.AttachData(new ExceptionMetaData {IOPortNumber = PortNumber});
				InstrumentExtensions.Handle(ex,this,Proxy);
			}
			finally
			{
				// Runs after success or failure, so every entry log line has a matching exit line.
				Proxy.Logger.DebugFormat("/SetPortData(): {0}",PortNumber);
				Proxy.Context.Events.Debug(this,string.Format("/SetPortData(): {0}",PortNumber));
			}
		}

		/// <summary>
		/// SetPortData, with output id.
		/// </summary>
		public virtual void SetPortData(int portNumber, int outputId, int outputValue)
		{
			// Navigate tree
			Validate();
			// Operation
			try
			{
				Proxy.Logger.DebugFormat("SetPortData(): Port {0}, OutputId {1}, Output {2}", portNumber, outputId, outputValue);
				Proxy.Context.Events.Debug(this, string.Format("SetPortData(): Port {0}, OutputId {1}, Output {2}", portNumber, outputId, outputValue));
				// Validate arguments
				if (portNumber < 1 || portNumber > 84)
				{
					throw new ArgumentOutOfRangeException("PortNumber");
				}
				// build the command structure
				GPIOSetDataCommand command = new GPIOSetDataCommand { PortNo = portNumber, OutputMask = outputValue, OutputID = outputId };
				// Operate
				Operation operation = new Operation { sq0 = command.ToString(), go = 1 };
				// The command text comes from GPIOSetDataCommand.ToString rather than being built
				// inline as in the two-argument overload.
				Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(operation);
			}
			catch (Exception ex)
			{
				// Both port and output id are attached, unlike the read overload, which attaches
				// only the port.
				ex.AttachData(new ExceptionMetaData { IOPortNumber = portNumber, IOPortOutputID = outputId });
				InstrumentExtensions.Handle(ex, this, Proxy);
			}
			finally
			{
				Proxy.Logger.DebugFormat("/SetPortData(): {0}", portNumber);
				Proxy.Context.Events.Debug(this, string.Format("/SetPortData(): {0}", portNumber));
			}
		}

		/// <summary>
		/// Set Negative Edge Enable Mask (for Port 1-32)
		/// </summary>
		/// <param name="PortNumber"></param>
		/// <param name="Mask"></param>
		public void SetPortNegativeEdgeEnableMask(int PortNumber,int Mask)
		{
			// Navigate tree
			Validate();
			// Operation
			try
			{
				Proxy.Logger.DebugFormat("SetPortNegativeEdgeEnableMask(): {0} = {1}",PortNumber,Mask);
				Proxy.Context.Events.Debug(this,string.Format("SetPortNegativeEdgeEnableMask(): {0} = {1}",PortNumber,Mask));
				// Edge masks accept only ports 1 to 32, a narrower range than SetPortData. Port 2
				// with mask 255 sends "cA2B255".
				if (PortNumber < 1 || PortNumber > 32)
					throw new ArgumentOutOfRangeException("PortNumber");
				// Operate
				Operation Operation = new Operation {sq0="cA"+PortNumber.ToString()+"B"+Mask.ToString(),go=1};
				Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(Operation);
			}
			catch (Exception ex)
			{
				ex.AttachData(new ExceptionMetaData {IOPortNumber = PortNumber});
				InstrumentExtensions.Handle(ex,this,Proxy);
			}
			finally
			{
				Proxy.Logger.DebugFormat("/SetPortNegativeEdgeEnableMask(): {0}",PortNumber);
				Proxy.Context.Events.Debug(this,string.Format("/SetPortNegativeEdgeEnableMask(): {0}",PortNumber));
			}
		}

		/// <summary>
		/// Set Positive Edge Enable Mask (for Port 1-32)
		/// </summary>
		/// <param name="PortNumber"></param>
		/// <param name="Mask"></param>
		public void SetPortPositiveEdgeEnableMask(int PortNumber,int Mask)
		{
			// Navigate tree
			Validate();
			// Operation
			try
			{
				Proxy.Logger.DebugFormat("SetPortPositiveEdgeEnableMask(): {0} = {1}",PortNumber,Mask);
				Proxy.Context.Events.Debug(this,string.Format("SetPortPositiveEdgeEnableMask(): {0} = {1}",PortNumber,Mask));
				if (PortNumber < 1 || PortNumber > 32)
					throw new ArgumentOutOfRangeException("PortNumber");
				// Operate
				Operation Operation = new Operation {sq0="cA"+PortNumber.ToString()+"C"+Mask.ToString(),go=1};
				// Same format as the negative-edge command but with "C" in place of "B".
				Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(Operation);
			}
			catch (Exception ex)
			{
				ex.AttachData(new ExceptionMetaData {IOPortNumber = PortNumber});
				InstrumentExtensions.Handle(ex,this,Proxy);
			}
			finally
			{
				Proxy.Logger.DebugFormat("/SetPortPositiveEdgeEnableMask(): {0}",PortNumber);
				Proxy.Context.Events.Debug(this,string.Format("/SetPortPositiveEdgeEnableMask(): {0}",PortNumber));
			}
		}

		/// <summary>
		/// GetPortData
		/// </summary>
		virtual public int GetPortData(int PortNumber)
		{
			// Stays 0 if the exception handler returns instead of rethrowing.
			int result = 0;
			// Navigate tree
			Validate();
			// Operation
			try
			{
				Proxy.Logger.DebugFormat("GetPortData(): {0}",PortNumber);
				Proxy.Context.Events.Debug(this,string.Format("GetPortData(): {0}",PortNumber));
				// Only the lower bound is checked here; reads have no upper port limit.
				if (PortNumber < 1)
					throw new ArgumentOutOfRangeException("PortNumber");
				// Operate
				Operation Operation = new Operation {sq0="cB"+PortNumber,go=1};
				Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(Operation);
				// Returns the GPIO result queue locked; it must be unlocked once the search is
				// done so other readers can use it.
				ResultBufferParsedParameters ResultBufferParsedParameters = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.NoneButGPIO);
				#region Seek GPIO Data
				ResultBufferGPIOParser ResultBufferGPIOParser;
				List<string> ResultBufferParsedParametersToAdd = new List<string>();
				// int.MinValue marks "not found" until a matching entry supplies a value.
				int SeekingResult = int.MinValue;
				// The loop stops at the first dequeued item that is null or not a
				// ResultBufferGPIOParser.
				while (null != (ResultBufferGPIOParser = ResultBufferParsedParameters.Dequeue() as ResultBufferGPIOParser))
				{
					if (ResultBufferGPIOParser.PortNumber == PortNumber)
					{
						SeekingResult = ResultBufferGPIOParser.Value;
						// The matching entry is consumed; entries still behind it are left in the
						// queue untouched.
						break; // Right back of the queue is returned as is.
					}
					else // Requeue any port parsing not matching the port.
						ResultBufferParsedParametersToAdd.Add(ResultBufferGPIOParser.ToParse);
				}
				// Entries skipped before the match are added back as their raw text, so a later
				// read for another port can still find them.
				ResultBufferParsedParameters.Add(ResultBufferParsedParametersToAdd);
				// Releases the queue lock taken by GetAndLockQueueByType.
				ResultBufferParsedParameters.Unlock();
				#endregion
				#region Error uppon not seek GPIO data of the port asked
				// If port 7 was requested and only port 3 entries were queued, SeekingResult stays
				// int.MinValue and the throw below is taken.
				if (SeekingResult != int.MinValue)
					result = SeekingResult;
				else
					throw new InvalidOperationException(string.Format("Port {0} data not found",PortNumber));
				#endregion
			}
			catch (Exception ex)
			{
				ex.AttachData(new ExceptionMetaData {IOPortNumber = PortNumber});
				InstrumentExtensions.Handle(ex,this,Proxy);
			}
			finally
			{
				Proxy.Logger.DebugFormat("/GetPortData(): {0}",PortNumber);
				Proxy.Context.Events.Debug(this,string.Format("/GetPortData(): {0}",PortNumber));
			}
			return result;
		}

		/// <summary>
		/// GetPortData
		/// </summary>
		public virtual int GetPortData(int PortNumber, int OutputID)
		{
			int result = 0;
			// Navigate tree
			Validate();
			// Operation
			try
			{
				Proxy.Logger.DebugFormat("GetPortData(): Port {0}, OutputID {1}", PortNumber, OutputID);
				Proxy.Context.Events.Debug(this, string.Format("GetPortData(): Port {0}, OutputID {1}", PortNumber, OutputID));
				if (PortNumber < 1)
					throw new ArgumentOutOfRangeException("PortNumber");
				// Operate
				Operation operation = new Operation { sq0 = "cB" + PortNumber + "E" + OutputID, go = 1 };
				Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(operation);
				ResultBufferParsedParameters resultBuffer = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.NoneButGPIO);
				#region Seek GPIO Data
				ResultBufferGPIOParser resultBufferGPIO;
				List<string> ResultBufferParsedParametersToAdd = new List<string>();
				int SeekingResult = int.MinValue;
				// Same search as the single-port read, but an entry must match both port and
				// output id.
				while (null != (resultBufferGPIO = resultBuffer.Dequeue() as ResultBufferGPIOParser))
				{
					// Any GPIO: check port and output id
					if (resultBufferGPIO.PortNumber == PortNumber && resultBufferGPIO.OutputID == OutputID)
					{
						// Record value
						SeekingResult = resultBufferGPIO.Value;
						break; // Right back of the queue is returned as is.
					}
					else // Requeue any port parsing not matching the port or output id.
					{
						// Entries for the same port but another output id are requeued too.
						ResultBufferParsedParametersToAdd.Add(resultBufferGPIO.ToParse);
					}
				}
				// Puts the skipped entries back before unlocking, as in the single-port read.
				resultBuffer.Add(ResultBufferParsedParametersToAdd);
				resultBuffer.Unlock();
				#endregion
				#region Error uppon not seek GPIO data of the port asked
				if (SeekingResult != int.MinValue)
				{
					result = SeekingResult;
				}
				else
				{
					throw new InvalidOperationException(string.Format("Port {0} data not found", PortNumber));
				}
				#endregion
			}
			catch (Exception ex)
			{
				// Only the port number is attached here, not the output id.
				ex.AttachData(new ExceptionMetaData { IOPortNumber = PortNumber });
				InstrumentExtensions.Handle(ex, this, Proxy);
			}
			finally
			{
				Proxy.Logger.DebugFormat("/GetPortData(): Port {0}, OutputID {1}", PortNumber, OutputID);
				Proxy.Context.Events.Debug(this, string.Format("/GetPortData(): Port {0}, OutputID {1}", PortNumber, OutputID));
			}
			return result;
		}

		#endregion

		#region IInitializable Members

		/// <summary>
		/// Initialize
		/// </summary>
		virtual public void Initialize()
		{
		}

		/// <summary>
		/// Sleep
		/// </summary>
		public void Sleep(params object[] Parameters)
		{
		}

		/// <summary>
		/// Shutdown
		/// </summary>
		public virtual void Shutdown()
		{
		}
		#endregion

		#region IComponent Members

		/// <summary>
		/// Required by the component interface; nothing in this class reads or sets it.
		/// </summary>
		public ComponentErrorHandling ErrorHandling
		{
			get;
			set;
		}

		#endregion

		#region IValidate Members

		/// <summary>
		/// Validate
		/// </summary>
		virtual public void Validate()
		{
			// Checks this controller's own link first, then delegates to the proxy's own
			// validation.
			if (Proxy == null)
				throw new ArgumentException("Missing active instrument proxy","Proxy");
			Proxy.Validate();
		}
		#endregion
	}
}
