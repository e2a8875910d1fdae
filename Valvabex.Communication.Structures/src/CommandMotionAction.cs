using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class CommandMotionAction
    {

        // Accumulate pending axis info, clears upon execution.
        public Dictionary<int, Dictionary<string, int>> pendingAxisInfo = new Dictionary<int, Dictionary<string, int>>();
        // Accumulate executed axis info, never clears.
        public Dictionary<int, Dictionary<string, int>> processedAxisInfo = new Dictionary<int, Dictionary<string, int>>();

        // Store param setting commands in pendingAxisInfo
        public void ProcessMotionSegmentCommand(MotionSegmentCommand motionSegmentCommand)
        {
            Dictionary<string, int> newAxisInfo = motionSegmentCommand.Param;
            if (0 == newAxisInfo.Count)
            {
                return;
            }

            Dictionary<string, int> axisInfo;
            if (pendingAxisInfo.ContainsKey(motionSegmentCommand.Axis))
            {
                // Get current pending param for the axis
                axisInfo = pendingAxisInfo[motionSegmentCommand.Axis];
            }
            else
            {
                // No pending param exist for the axis, create one
                axisInfo = new Dictionary<string, int>();
            }

            // Update pending param for the axis, by overwritting or adding new param
            foreach (KeyValuePair<string, int> item in newAxisInfo)
            {
                if (axisInfo.ContainsKey(item.Key))
                {
                    axisInfo[item.Key] = item.Value;
                }
                else
                {
                    axisInfo.Add(item.Key, item.Value);
                }
            }

            // Update pending param
            if (pendingAxisInfo.ContainsKey(motionSegmentCommand.Axis))
            {
                pendingAxisInfo[motionSegmentCommand.Axis] = axisInfo;
            }
            else
            {
                pendingAxisInfo.Add(motionSegmentCommand.Axis, axisInfo);
            }
        }

        // Move pending axis info over to the processed axis info for each launched axis.
        public void ProcessMotionLaunchCommand(MotionLaunchCommand motionCommand, ref StringBuilder Results)
        {
            foreach (int axis in motionCommand.Axes)
            {
                if (pendingAxisInfo.ContainsKey(axis))
                {
                    Dictionary<string, int> axisInfo = pendingAxisInfo[axis];

                    // Merge the info into processed dictionary for this axis
                    if (processedAxisInfo.ContainsKey(axis))
                    {
                        processedAxisInfo[axis] = MergeDictionary(processedAxisInfo[axis], axisInfo);
                    }
                    else
                    {
                        processedAxisInfo.Add(axis, axisInfo);
                    }

                    // Remove the pending axis info
                    pendingAxisInfo.Remove(axis);

                    // Running at specified speed: update motor position(reset H using C if present)
                    if (processedAxisInfo[axis].ContainsKey("H") &&
                        processedAxisInfo[axis].ContainsKey("C"))
                    {
                       processedAxisInfo[axis]["H"] = processedAxisInfo[axis]["C"];
                    }

                    // Axis 6 answers with a fixed reply
                    if (axis == 6)
                    {
                        Results.AppendSafe("mB6G10/20;");
                    }

                    // Set Enc Flags if moved X-Axis  (3) to Column 12 (15000)
                    if (axis == 3 &&
                        processedAxisInfo[axis].ContainsKey("H") &&
                        processedAxisInfo[axis]["H"] >= 15000)
                    {
                        CommandGPIOAction.portData[4] = 1;
                    }

                    // Clear Enc Flags
                    if (axis == 3 &&
                        processedAxisInfo[axis].ContainsKey("H") &&
                        processedAxisInfo[axis]["H"] <= 7185)
                    {
                        CommandGPIOAction.portData[4] = 0;
                    }
                }
            }
        }

        // Merge two dictionary, existing key will be updated using parameter from MergeDictionary, 
        // new key will be added into MergedDictionary
        private Dictionary<string, int> MergeDictionary(Dictionary<string, int> MergedDictionary, Dictionary<string, int> FromMergeDictionary)
        {
            foreach (KeyValuePair<string, int> pair in FromMergeDictionary)
            {
                if (MergedDictionary.ContainsKey(pair.Key))
                {
                    MergedDictionary[pair.Key] = FromMergeDictionary[pair.Key];
                }
                else
                {
                    MergedDictionary.Add(pair.Key, pair.Value);
                }
            }
            return MergedDictionary;
        }

        // Extract paramerter in getaxisinfocommand from pending info or executed info, and compose a result string
        public void ProcessGetAxisInfoCommand(GetAxisInfoCommand getAxisInfoCommand, ref StringBuilder Results)
        {
            int axis = getAxisInfoCommand.Axis;
            Dictionary<string, int> paramTable = getAxisInfoCommand.Param;
            Dictionary<string, int> axisInfo;
            Dictionary<string, int> resultInfo = new Dictionary<string, int>();

            axisInfo = GetAvailableAxisInfo(axis);
            foreach (KeyValuePair<string, int> item in paramTable)
            {
                if (axisInfo.ContainsKey(item.Key))
                {
                    resultInfo.Add(item.Key, axisInfo[item.Key]);
                }
                else
                {
                    resultInfo.Add(item.Key, 0);
                }
            }
            BuildResultString(axis, resultInfo, ref Results);
        }

        // Use priority: pending_info > executed_info to get avaliable axis info
        private Dictionary<string, int> GetAvailableAxisInfo(int axisId)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            if (pendingAxisInfo.ContainsKey(axisId))
            {
                result = pendingAxisInfo[axisId];
                if (processedAxisInfo.ContainsKey(axisId))
                {
                    foreach (KeyValuePair<string, int> item in processedAxisInfo[axisId])
                    {
                        if (!result.ContainsKey(item.Key))
                        {
                            result.Add(item.Key, item.Value);
                        }
                    }
                }
            }
            else if (processedAxisInfo.ContainsKey(axisId))
            {
                result = processedAxisInfo[axisId];
            }
            else
            {
                result = new Dictionary<string, int>();
            }
            return result;
        }

        // Build result string
        private void BuildResultString(int axisId, Dictionary<string, int> axisInfo, ref StringBuilder Results)
        {
            string resultStr = "";
            string firstPart = "mA" + axisId.ToString();

            // Compose result string
            foreach (KeyValuePair<string, int> item in axisInfo)
            {
                resultStr = resultStr + firstPart + "/" + item.Key + item.Value.ToString() + ";";
            }
            Results.AppendSafe(resultStr);
        }
    }
}
