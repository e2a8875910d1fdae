namespace Valvabex.ClientCore
{
    using System;
    using Valvabex.Generics;
    using Valvabex.Generics.Business;
    using Valvabex.Generics.Business.DataAcquisition;

    /// <summary>
    /// Represents progress event
    /// </summary>
    public class RunProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RunProgressEventArgs" /> class.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="timeRemaining">The time remaining.</param>
        /// <param name="timeRemainingText">The time remaining text.</param>
        public RunProgressEventArgs(int progress, TimeSpan timeRemaining, string timeRemainingText)
        {
            // Either the monitor's computed values or the script's reported values, depending on
            // whether the protocol has an estimated time.
            Progress = progress;
            TimeRemaining = timeRemaining;
            TimeRemainingText = timeRemainingText;
        }

        /// <summary>
        /// Gets the progress.
        /// </summary>
        /// <value>
        /// The progress.
        /// </value>
        public int Progress { get; private set; }

        /// <summary>
        /// Gets the time remaining.
        /// </summary>
        /// <value>
        /// The time remaining.
        /// </value>
        public TimeSpan TimeRemaining { get; private set; }

        /// <summary>
        /// Gets the time remaining text.
        /// </summary>
        /// <value>
        /// The time remaining text.
        /// </value>
        public string TimeRemainingText { get; private set; }
    }

    /// <summary>
    /// Represents received user message event.
    /// </summary>
    public class RunMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RunMessageEventArgs" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public RunMessageEventArgs(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; private set; }
    }

    /// <summary>
    /// Represents the run script status change event
    /// </summary>
    public class RunScriptStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RunScriptStatusEventArgs" /> class.
        /// </summary>
        public RunScriptStatusEventArgs(WorkflowStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        public WorkflowStatus Status { get; private set; }
    }

    /// <summary>
    /// Represents the RPC client created event
    /// </summary>
    public class RpcClientEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RpcClientEventArgs" /> class.
        /// </summary>
        public RpcClientEventArgs(object rpcClient)
        {
            // Passed on unchanged; its type is whatever the client raised.
            this.RpcClient = rpcClient;
        }

        /// <summary>
        /// Gets the RPC client.
        /// </summary>
        public object RpcClient { get; private set; }
    }

    /// <summary>
    /// Represents the data event
    /// </summary>
    public class RunDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RunDataReceivedEventArgs" /> class.
        /// </summary>
        public RunDataReceivedEventArgs(DataEventArgs data)
        {
            // Throws if data is null; the custom fields stay unset on this path.
            Type = data.DataEventType;
            DataParameter = data.DataParameter;
            DataReadingResult = data.DataReadingResult;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RunDataReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="custom">The custom.</param>
        public RunDataReceivedEventArgs(ITimeStamped custom)
        {
            // Used in raw data mode; Type keeps its default and the data fields stay null.
            this.Custom = custom;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public DataEventType Type  { get; private set; }

        /// <summary>
        /// Gets the data parameter.
        /// </summary>
        /// <value>
        /// The data parameter.
        /// </value>
        public Parameter DataParameter { get; private set; }

        /// <summary>
        /// Gets the data reading result.
        /// </summary>
        /// <value>
        /// The data reading result.
        /// </value>
        public DataReadingResult DataReadingResult { get; private set; }

        /// <summary>
        /// Gets the custom.
        /// </summary>
        /// <value>
        /// The custom.
        /// </value>
        public ITimeStamped Custom { get; private set; }

    }
}
