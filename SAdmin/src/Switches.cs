/*
 * Holds the fixed hyphen-prefixed switch strings and a small enum of error codes with set integer
 * values. The file contains only constants, with no state or behaviour.
 */
namespace SAdmin
{
    class Switches
    {
        public const string PRODUCT = "-product";
        public const string PROTOCOL = "-protocol";
        public const string RESULT = "-result";
        public const string RAW = "-raw";
        public const string IMPORT = "-import";
        public const string EXPORT = "-export";
        public const string PATH = "-path";
        public const string PASS = "-pass";
        public const string LIST = "-list";
        public const string NAME = "-name";
        public const string DATE = "-date";
        /// <summary>
        /// The constant's name is REMOVE, but its text is "-del", so only "-del" matches it.
        /// </summary>
        public const string REMOVE = "-del";
        public const string PARENT = "-parent";
        public const string REPARENT = "-reparent";
        public const string CHILD = "-child";
        public const string OWNER = "-owner";
        public const string DUP = "-dup";
        public const string COPIES = "-copies";
        public const string VOLUME = "-vol";
        public const string VOLUMEREG = "-reg";
        public const string VOLUMEUNREG = "-unreg";
        public const string PATCH = "-patch";
        public const string MIGRATE = "-migrate";
        public const string FORCE = "-force";
        public const string RECACHE = "-recache";
    }

    enum ErrorCodes
    {
        /// <summary>
        /// None has no initializer and comes first, so its value is 0. The three codes are
        /// therefore 0, -1 and 1, and all differ.
        /// </summary>
        None,
        BadSyntax = -1,
        FailedImport = 1
    }
}
