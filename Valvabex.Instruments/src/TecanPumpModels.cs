using System;

namespace Valvabex.Instruments
{

    /// <summary>
    /// TecanPumpModel_XE1000 - XE1000 commands profile.
    /// </summary>
    public class TecanPumpModel_XE1000
    {
        /// <summary>
        /// Command to initialize zero valve position
        /// </summary>
        /// <param name="ID">ID</param>
        /// <returns>The appropriate command</returns>
        public String GetInitializeCommand(int ID)
        {
            // The two initialize letters are swapped for ID 1 and for any other ID, and
            // GetReverseInitializeCommand mirrors this.
            if (ID == 1)
            {
                return "Z";
            }
            else
            {
                return "Y";
            }
        }
        /// <summary>
        /// Command to reverse initialize zero valve position
        /// </summary>
        /// <param name="ID">ID</param>
        /// <returns>The appropriate command</returns>
        public String GetReverseInitializeCommand(int ID)
        {
            if (ID == 1)
            {
                return "Y";
            }
            else
            {
                return "Z";
            }
        }


        /// <summary>
        /// Gets the status command.
        /// </summary>
        public String StatusCommand 
        { 
            
            get 
            { 
                return "Q"; 
            } 
        }


        /// <summary>
        /// Gets the valve input command.
        /// </summary>
        public String ValveInputCommand
        {
            get
            {
                return "I";
            }
        }


        /// <summary>
        /// Gets the valve output command.
        /// </summary>
        public String ValveOutputCommand
        {
            get
            {
                return "O";
            }
        }


        /// <summary>
        /// Gets the valve bypass command.
        /// </summary>
        public String ValveBypassCommand
        {
            get
            {
                return "B";
            }
        }

        /// <summary>
        /// Gets the absolute plunger movement.
        /// </summary>
        /// <param name="steps">The steps</param>
        public String GetAbsolutePlungerMovement(int steps)
        {
            // The step count is appended in decimal text, for example 3000 gives "A3000".
            return "A" + steps;
        }


        /// <summary>
        /// Gets the relative plunger down move command.
        /// </summary>
        /// <param name="steps">The steps</param>
        public string GetRelativePlungerDownMoveCommand(int steps)
        {
            return "P" + steps;
        }


        /// <summary>
        /// Gets the relative plunger up move command.
        /// </summary>
        /// <param name="steps">The steps</param>
        public string GetRelativePlungerUpMoveCommand(int steps)
        {
            return "D" + steps;
        }


        /// <summary>
        /// Gets the execute command.
        /// </summary>
        public String ExecuteCommand
        {
            get
            {
                return "R";
            }
        }


        /// <summary>
        /// Gets the speed command.
        /// </summary>
        /// <param name="speed">The speed</param>
        public String GetSpeedCommand(float speed)
        {
            // The speed is formatted with the current culture, so a fractional speed may come out
            // with a comma as the decimal mark.
            return "S" + speed;
        }

        /// <summary>
        /// Gets Get Current Location Command
        /// </summary>
        public String GetCurrentLocationCommand
        {
            get
            {
                return "?0";
            }
        }


        /// <summary>
        /// Gets Enable Extended Command.
        /// </summary>
        public String EnableExtendedCommand
        {
            get
            {
                return "h30001";
            }
        }


        /// <summary>
        /// Gets Clockwise Valve Move Command.
        /// </summary>
        /// <param name="valvePosition">The valve position</param>
        public String ValveMoveClockwiseCommand(int valvePosition)
        {
            // The position is appended straight after "h2400", so 3 gives "h24003", and a number
            // of two or more digits makes the text longer.
            return "h2400" + valvePosition;
        }
    }

    /// <summary>
    /// TecanPumpModel_XLP6000 - XLP6000 commands profile derived from XE1000 profile.
    /// </summary>
    public class TecanPumpModel_XLP6000 : TecanPumpModel_XE1000
    {
        /// <summary>
        /// Gets valve position clockwise command.
        /// </summary>
        /// <param name="portNumber">The port number</param>
        public String GetValvePositionClockwiseCommand(int portNumber)
        {
            return "I" + portNumber;
        }


        /// <summary>
        /// Gets valve position counterclockwise command.
        /// </summary>
        /// <param name="portNumber">The port number</param>
        public String GetValvePositionAnticlockwiseCommand(int portNumber)
        {
            return "O" + portNumber;
        }


        /// <summary>
        /// Gets the top speed command.
        /// </summary>
        /// <param name="speed">The speed</param>
        public String GetTopSpeedCommand(int speed)
        {
            return "V" + speed;
        }


        /// <summary>
        /// Gets the resolution mode command.
        /// </summary>
        /// <param name="resolutionMode">The resolution mode</param>
        public String GetResolutionModeCommand(PumpResolutionMode resolutionMode)
        {
            // Sends the number value of the enum, not its name.
            return "N" + (int)resolutionMode;
        }
    }


    public static class TecanPumps
    {
        /// <summary>
        /// The command profiles hold no state, so one shared instance of each model is enough.
        /// </summary>
        private static TecanPumpModel_XE1000 m_ModelXE1000 = new TecanPumpModel_XE1000();
        private static TecanPumpModel_XLP6000 m_ModelXLP6000 = new TecanPumpModel_XLP6000();

        public static TecanPumpModel_XE1000 Model_XE1000
        {
            get
            {
                return m_ModelXE1000;
            }
        }

        public static TecanPumpModel_XLP6000 Model_XLP6000
        {
            get
            {
                return m_ModelXLP6000;
            }
        }

    }

}
