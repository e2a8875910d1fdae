/*
 * Defines the command-line switch names as string constants, shared by Program's syntax rules,
 * command dispatch and usage text. The class is abstract and holds nothing but these constants.
 */
namespace Valvabex.Utilities.IAdmin
{
    abstract class Switches
    {
        public const string PORT = "-port";
        public const string GET = "-get";
        public const string SET = "-set";
        public const string SN = "-sn";
        public const string NAME = "-name";
        public const string PARTNO = "-pn";
        public const string OP = "-op";
        public const string RES = "-res";
        public const string FW = "-fw";
        public const string DATA = "-data";
        public const string DATAPAGES = "-datapages";
        /// <summary>
        /// Two constants differ from their switch text: SERVICE is '-servicedate' and PARTNO is
        /// '-pn'.
        /// </summary>
        public const string SERVICE = "-servicedate";
        public const string RUNTIME = "-runtime";
        public const string RESET = "-reset";
        public const string ALL = "-all";
        public const string FPGA = "-fpga";
        public const string UI = "-ui";
        public const string EXPORT = "-export";
        public const string IMPORT = "-import";
        public const string TIMEOUT = "-timeout";
        public const string LIST = "-list";
    }
}
