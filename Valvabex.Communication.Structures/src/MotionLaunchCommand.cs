/*
 * Command that starts motion on a set of axes, sent as mC followed by a bit mask in which bit n
 * stands for axis n. ToString folds the Axes list into that mask, and TryParse unfolds it by
 * reading the mask's binary digits from the lowest bit up. Axes 0 and 2 give mC5.
 */
using Valvabex.Generics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Valvabex.Communication.Structures
{
    public class MotionLaunchCommand : Command
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MotionLaunchCommand()
        {
            // Init Axis List
            Axes = new List<int>();
        }

        /// <summary>
        /// The lis of axes to sequence. (Zero based).
        /// </summary>
        public List<int> Axes { get; set; }

        public override string ToString()
        {
            int axesWord = 0;
            foreach (var axis in Axes)
            {
                // Duplicate axes set the same bit once, so [1, 1] gives mC2; C# masks an int shift
                // count to 5 bits, so axis 33 sets the same bit as axis 1.
                axesWord |= 1 << axis;
            }

            return string.Format("mC{0}", axesWord);
        }

        public override string RegularExpressionPattern
        {
            // Trailing letter-number pairs are accepted by the pattern but never read.
            get { return @"^mC(\d+)([A-Z]\d+)*$"; }
        }

        public override bool TryParse(string ToParse)
        {
            Match matchAttempt;
            if (!TryMatch(ToParse, out matchAttempt))
            {
                return false;
            }

            // A digit run beyond int.MaxValue makes Int32.Parse throw OverflowException.
            int axesWord = Int32.Parse(matchAttempt.Groups[1].Value);
            
            // A fresh list replaces the old one, so a reused instance does not keep axes from an
            // earlier parse.
            Axes = new List<int> { };
            
            // The full 32-bit mask is converted, so every axis bit that ToString can set is kept.
            string binaryWord = Convert.ToString(axesWord, 2);
            // Convert.ToString writes the highest bit first, so reversing puts bit 0 at index 0: 6
            // is 110, reversed 011, which gives axes 1 and 2.
            binaryWord = ReverseString(binaryWord);

            int index = 0;
            foreach (char c in binaryWord)
            {
                if (c == '1')
                {
                    Axes.Add(index);
                }
                index ++;
            }

            return true;
        }

        public string ReverseString(string str)
        {
            char[] charArray = str.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }



        public override void Validate()
        {
            throw new NotImplementedException();
        }
    }
}
