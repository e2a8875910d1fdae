/*
 * Expands repeat blocks in a firmware command string. Text between { and a closing } followed by A
 * and a count is replaced by that text repeated count times. Characters go onto a stack, and each
 * closing brace pops back to its opening brace, so inner blocks are expanded first. Example:
 * x{ab}A3y becomes xabababy, and {a{b}A2}A2 becomes abbabb.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Valvabex.Communication.Structures
{
    public class CommandParser
    {
        public string ProcessCommand(string toProcess)
        {
            Stack<char> stack = new Stack<char>();
            int i = 0;
            string strBuilt = "";
         
            for(i = 0; i < toProcess.Length; i++)
            {
                char c = toProcess[i];
                if(c != '}') // If the character is not the anchor, add to the stack.
                {
                    stack.Push(c);
                } // If it is the anchor, we have a Block command to process
                else 
                {
                    // A closing brace not followed by A throws ArgumentException.
                    if (toProcess[i + 1] != 'A') //case toASSEMBLE
                    {
                        throw new System.ArgumentException("Not a valid firmware command");
                    }
                   
                    int j = i + 2;
                    string strCounter = "";
                    int number;
                    while (j != toProcess.Length &&  int.TryParse(toProcess[j].ToString(), out number))
                    {
                        strCounter += toProcess[j].ToString();
                        j++;
                    }
                    // Leaves i on the last digit, so the loop resumes right after the count.
                    i = j - 1;

                    string strToBuild = "";
                    // A closing brace with no open brace below it empties the stack, and Peek then
                    // throws InvalidOperationException.
                    while (stack.Peek() != '{')
                    {
                        strToBuild += stack.Pop().ToString();
                    }
                    stack.Pop();
                    strToBuild = ReverseString(strToBuild); //Gets reverted.
                    // The count goes through Convert.ToInt16, so it must be present and at most
                    // 32767. A count of 0 removes the block.
                    strBuilt = BuildString(strToBuild, Convert.ToInt16(strCounter));
                    for (int k = 0; k < strBuilt.Length; k++)
                        stack.Push(strBuilt[k]);
                }
            }
            strBuilt = "";
            while (stack.Count > 0)
            {
                strBuilt += stack.Pop().ToString();
            }
            strBuilt = ReverseString(strBuilt);
            return strBuilt;
        }

       
        public string ReverseString( string str)
        {
            char[] c = str.ToCharArray();
            Array.Reverse(c);
            return new String(c);
        }

        /// <summary>
        /// Builds the string based off of the command
        /// </summary>
        private string BuildString(string toBuild, int counter)
        {
            StringBuilder sb = new StringBuilder(); 
            for (int i = 0; i < counter; i++ )
            {
                sb.Append(toBuild);
            }
            return sb.ToString();
        }
        
    }
}
