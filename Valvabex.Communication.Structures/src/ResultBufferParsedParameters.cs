/*
 * Queues raw reply strings of one parser type and parses them again on read through the shared
 * ResultBufferParsers registry. Changes to the list take a monitor lock on it. The separate Lock
 * event is the gate that ResultBuffer closes when it hands the queue out, and Unlock reopens it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// List of parsed result strings.
    /// </summary>
    public class ResultBufferParsedParameters
    {
        private ResultBufferParserType m_ParserType;
        private ResultBufferParsers m_Parsers;

        private List<string> m_ParameterList = new List<string>();
        /// <summary>
        /// Starts signaled so the first GetAndLockQueueByType call passes at once.
        /// </summary>
        internal ManualResetEvent Lock = new ManualResetEvent(true);

        public ResultBufferParsedParameters(ResultBufferParsers Parsers, ResultBufferParserType ParserType)
        {
            this.m_Parsers = Parsers;
            this.m_ParserType = ParserType;
        }

        public void Add(String Parameter)
        {
            lock (this.m_ParameterList)
                this.m_ParameterList.Add(Parameter);
        }

        public void Add(ICollection<String> Parameters)
        {
            lock (this.m_ParameterList)
                foreach (String Parameter in Parameters)
                    this.m_ParameterList.Add(Parameter);
        }

        public void RemoveAt(Int32 Index)
        {
            lock (this.m_ParameterList)
                this.m_ParameterList.RemoveAt(Index);
        }

        public void Clear()
        {
            lock (this.m_ParameterList)
                this.m_ParameterList.Clear();
        }

        public ResultBufferParser this[Int32 Index]
        {
            get
            {
                lock (this.m_ParameterList)
                    return this.m_Parsers.TryParse(this.m_ParameterList[Index]);
            }
        }

        public ResultBufferParser Dequeue()
        {
            ResultBufferParser RetVal;

            // An empty queue gives null rather than throwing.
            if (this.Count == 0)
                return null;

            RetVal = this[0];
            this.RemoveAt(0);

            return RetVal;
        }

        public Int32 Count
        {
            get { return this.m_ParameterList.Count; }
        }

        public void Unlock()
        {
            this.Lock.Set();
        }
    }
}
