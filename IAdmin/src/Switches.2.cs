namespace Valvabex.Utilities.IAdmin 
{
/// <summary>
/// Arguments switches
/// </summary>
abstract class Switches
{
    /// <summary>
    /// e.g. "-port <USB|COMx>"
    /// </summary>
    public const string PORT = "-port";

    /// <summary>
    /// Read NVS
    /// </summary>
    public const string GET = "-get";

    /// <summary>
    /// Write NVS
    /// </summary>
    public const string SET = "-set";

    /// <summary>
    /// Serial Number
    /// </summary>
    public const string SN = "-sn";

    /// <summary>
    /// Instrument name
    /// </summary>
    public const string NAME = "-name";

    /// <summary>
    /// Instrument part number, PN
    /// </summary>
    public const string PARTNO = "-pn";

    /// <summary>
    /// Command dispatcher
    /// </summary>
    public const string OP = "-op";

    /// <summary>
    /// Print result queue
    /// </summary>
    public const string RES = "-res";
    
    /// <summary>
    /// Firmware program/version
    /// </summary>
    public const string FW = "-fw";

    /// <summary>
    /// Data
    /// </summary>
    public const string DATA = "-data";

    /// <summary>
    /// Data pages
    /// </summary>
    public const string DATAPAGES = "-datapages";

    /// <summary>
    /// Service date
    /// </summary>
    public const string SERVICE = "-servicedate";

    /// <summary>
    /// Run time
    /// </summary>
    public const string RUNTIME = "-runtime";

    /// <summary>
    /// Reset all
    /// </summary>
    public const string RESET = "-reset";

    /// <summary>
    /// All
    /// </summary>
    public const string ALL = "-all";

    /// <summary>
    /// FPGA program
    /// </summary>
    public const string FPGA = "-fpga";

    /// <summary>
    /// Start interactive user interface mode
    /// </summary>
    public const string UI = "-ui";

    /// <summary>
    /// Export file
    /// </summary>
    public const string EXPORT = "-export";

    /// <summary>
    /// Import file
    /// </summary>
    public const string IMPORT = "-import";

    /// <summary>
    /// Timeout
    /// </summary>
    public const string TIMEOUT = "-timeout";
}
}
