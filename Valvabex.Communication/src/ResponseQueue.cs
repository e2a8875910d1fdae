/*
 * Keeps the last 512 responses in a fixed ring, overwriting the oldest, and records when one was
 * last added. Add, Clear and Last lock the instance; AsList copies the array without locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Communication
{
    /// <summary>
    /// Maintains a round robin queue of the last responses. This is primarily for logging and troubleshooting purposes.
    /// </summary>
    public class ResponseQueue
    {
        private Response[] m_Responses = new Response[512];

        private int m_Index;

        private DateTime m_LastActivity = DateTime.MinValue;

        public void Clear()
        {
            lock (this)
            {
                for (int i = 0; i < m_Responses.Length; i++)
                {
                    m_Responses[i] = null;
                }

                m_Index = 0;
            }
        }

        public IList<Response> AsList
        {
            get
            {
                // Returns all 512 slots in storage order, nulls included, not oldest first.
                return m_Responses.ToList<Response>(); 
            }
        }

        public Response Last()
        {
            lock (this)
            {
                // Emptiness is judged by the activity time, which Clear does not reset.
                if (m_LastActivity == DateTime.MinValue)
                {
                    return null;
                }

                return m_Responses[m_Index];
            }
        }
 
        public DateTime LastActivity
        {
            get
            {
                return m_LastActivity;
            }
        }

        public void Add(Response item)
        {
            lock (this)
            {
                // The index advances before the write, so the first Add fills slot 1 and slot 0 is
                // filled only after a wrap from 511.
                m_Index = ++m_Index % m_Responses.Length;
                m_Responses[m_Index] = item;
                m_LastActivity = DateTime.Now;
            }
        }
    }
}
