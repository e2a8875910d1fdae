/*
 * Builds a motion command string for one axis from a MotionParameters set, and can append a start
 * command after it.
 */
using System;
using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public class Motion : Operation
    {
        public Motion()
        { }

        public Motion(MotionParameters MotionParams, int AxisID, bool MoveNow)
        {
            Validations.NotNull<ParameterList>(MotionParams, "MoveParams");
            if (MoveNow)
                MotionParams.Validate();

            try
            {
                go = 1;
                sq0 = "mB" + AxisID.ToString();
                // Each parameter that has a firmware letter adds that letter plus its integer
                // value, in the order Values yields them; names without a letter are skipped.
                foreach (Parameter param in MotionParams.Values)
                {
                    char key;
                    if (MotionParameters.ParamMaptoFW.TryGetValue(param.Name, out key))
                    {
                        sq0 += key;
                        sq0 += param.AsInt;
                    }
                }

                // The start mask has one bit per axis: AxisID 2 gives 1 << 2 = 4, so "mC4" is
                // appended.
                if (MoveNow)
                    sq0 = sq0 + "mC" + (1 << AxisID).ToString();
            }
            catch (Exception ex)
            {
                throw new ArgumentException(string.Format("Invalid motion parameter collection: {0}", MotionParams.ToString()), ex);
            }
        }
    }
}
