/*
 * Provides the common base for image filters. Source and Processed are Bitmaps queues created on
 * first access, and each subclass's Execute reads Source and fills Processed. Initialize empties
 * Processed before a run. Only Name, ID and Properties are data members, so the queues are not
 * serialized. The base never assigns Properties, so a subclass that reads it has to create it
 * first.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.Serialization;
using Valvabex.Generics.Imaging.Interfaces;

#region Using

using Valvabex.Generics;

#endregion

namespace Valvabex.Generics.Imaging
{
    [DataContractAttribute(Namespace = "")]
    [KnownType(typeof(ParameterList))]
    public abstract class Filter : IFilter
    {
        public abstract void Execute();

        private Bitmaps m_Source;
        private Bitmaps m_Processed;

        /// <summary>
        /// Each instance gets a fresh Guid, so two filters built the same way still differ by ID.
        /// </summary>
        protected Filter()
        {
            Name = "Anonymous";
            ID = Guid.NewGuid();
        }

        #region Messy stuff

        [DataMember]
        public IParameters Properties
        {
            get;
            set;
        }

        public virtual Bitmaps Source
        {
            get
            {
                if (m_Source == null)
                {
                    m_Source = new Bitmaps();
                }
                return m_Source;
            }
            set
            {
                m_Source = value;
            }
        }

        public virtual Bitmaps Processed
        {
            get
            {
                if (m_Processed == null)
                {
                    m_Processed = new Bitmaps();
                }
                return m_Processed;
            }
            protected set
            {
                m_Processed = value;
            }
        }

        [DataMember]
        public virtual Guid ID
        {
            get;

            set;
        }

        [DataMember]
        public virtual string Name
        {
            get;

            set;
        }

        /// <summary>
        /// Subclasses call this at the start of Execute so that output from an earlier run does not
        /// stay queued in Processed.
        /// </summary>
        public virtual void Initialize()
        {
            lock (this)
            {
                Processed.Clear();
            }
        }

        public virtual void Refresh()
        {
            Execute();
        }
        #endregion
    }
}
