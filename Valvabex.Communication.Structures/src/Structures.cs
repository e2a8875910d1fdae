/*
 * Declares abstract bases that hold only public fields and protected constructors; these fields
 * form the message layouts. The Description and MaxLength attributes on the fields are read back
 * by the reflection helpers in DescriptionAttribute and MaxLengthAttribute. Operation and
 * IOException derive from OPMODE and EXCP respectively.
 */
namespace Valvabex.Communication.Structures
{
    public abstract class Axis
    {
        [Description("sync divider 83 - determines motion controller sampling frequency")]
        public char A;
        [Description("Target speed (0 to 2^16 - 1)")]
        public ushort B;
        [Description("Target position")]
        public ushort C;
        [Description("Position of the speed change")]
        public ushort D;
        [Description("Speed after change")]
        public short E;
        [Description("Acceleration (nst/sync^2)")]
        public char F;
        [Description("Correction type")]
        public char G;
        [Description("Current position")]
        public ushort H;
        [Description("Correction type (home OI)")]
        public ushort I;

        protected Axis()
        { }
    }

    public abstract class EXCP
    {
        [Description("exception code")]
        public short code;
        [Description("diagnostic string")]
        public string s;
        [Description("status")]
        [MaxLength(24)]
        public short sts;

        protected EXCP()
        { }
    }

    public abstract class OPMODE
    {
        [Description("protocol sequence")]
        [MaxLength(520)]
        public string sq;
        [Description("protocol sequence 0")]
        [MaxLength(520)]
        public string sq0;
        /// <summary>
        /// Abort sets 0, and the request builders set 1.
        /// </summary>
        [Description("Controls execution: start: go=1, break: go=-1")]
        public short go;

        protected OPMODE()
        { }
    }

    public abstract class PLATE_COORD
    {
        [Description("column steps from Home")]
        public int col;
        [Description("row steps from Home")]
        public int row;
        [Description("status")]
        public short sts;

        protected PLATE_COORD()
        { }
    }

    public abstract class RES
    {
        public string r;

        protected RES()
        { }
    }

    public abstract class SESSION
    {
        protected SESSION()
        { }
    }
}
