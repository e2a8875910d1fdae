using System;

using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Products;
using Valvabex.Instruments;
using Valvabex.Instruments.Logic;

namespace Valvabex.Instruments.Parameters
{
    /// <summary>
    /// Keeps the information and the definition for an instrument
    /// to work properly
    /// </summary>
    [Contains( Key = "SerialNumber", Type = typeof( string ))]
    [Contains( Key = "UpdateInterval", Type = typeof( TimeSpan ))]
    [Contains( Key = "PersistedStatePath", Type = typeof( string ), Optional = true )]
    public class InstrumentParameters: ParameterList
    {
        /// <summary>
        /// Creates a default parameter file for an instrument class
        /// </summary>
        public InstrumentParameters()
        {
            // "*" is the serial number used until a real one is configured.
            this.Add( new Parameter() { Name = "SerialNumber", Value = "*" });
            // Default polling interval of two seconds; setting it to TimeSpan.Zero disables
            // polling in PollableComponent.
            this.Add( new Parameter() { Name = "UpdateInterval", Value = TimeSpan.FromSeconds( 2 )});
        }

        #region Public API

        /// <summary>
        /// A serial number (for NVS identification)
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // Returns null rather than throwing when the key was removed from the list.
                if( this.ContainsKey( "SerialNumber" ) == false )
                { return null; }

                return this[ "SerialNumber" ].AsString;
            }
        }

        /// <summary>
        /// The time span between automatic component
        /// update. Components can be polled and will
        /// not be polled if the call is done before
        /// elapsing the time
        /// </summary>
        public TimeSpan UpdateInterval
        {
            // Throws if the UpdateInterval key is missing, unlike SerialNumber.
            get { return this[ "UpdateInterval" ].AsValueTypeOf<TimeSpan>(); }
            set { this.AddAsParameter( "UpdateInterval", value ); }
        }

        /// <summary>
        /// Allows an instrument to persist its last state.
        /// <see cref="Valvabex.Generics.ParametersFactory"/>
        /// </summary>
        public string PersistedStatePath
        {
            get
            {
                // Reading the path goes through PersistedState, which may create the state object
                // and add the PersistedStatePath key as a side effect.
                return PersistedState.Filename;
            }
            set
            {
                this.AddAsParameter( "PersistedStatePath", value );
                // Dropping the cached state forces PersistedState to rebuild it from the new path
                // on next access.
                m_PersistedState = null;
            }
        }

        /// <summary>
        /// A parameter structure to persist an instrument
        /// state.
        /// </summary>
        public InstrumentStateParameters PersistedState
        {
            get
            {
                // The state object is built lazily once and cached until PersistedStatePath is set
                // again.
                if( m_PersistedState == null )
                {
                    IParameter file;

                    if( this.TryGetValue( "PersistedStatePath", out file ) == true )
                    {
                        m_PersistedState = new InstrumentStateParameters( file.AsString );
                    }
                    else
                    {
                        // With no path configured, InstrumentStateParameters picks its own file
                        // name, which is then stored back so later reads see the same path.
                        m_PersistedState = new InstrumentStateParameters( null );
                        file = new Parameter() {
                            Name = "PersistedStatePath",
                            Value = m_PersistedState.Filename };
                        this.Add( file );
                    }
                }

                return m_PersistedState;
            }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Stores the persisted state management
        /// object.
        /// <see cref="PersistedState"/>
        /// </summary>
        private InstrumentStateParameters m_PersistedState = null;

        #endregion
    }

    /// <summary>
    /// Extension helpers that save and reload the members of an object marked with Persisted into
    /// the instrument's persisted state.
    /// </summary>
    public static class InstrumentParametersExtensions
    {
        /// <summary>
        /// Will persist the content of ToPersist using the Context name, only for
        /// attributes declared with <see cref="Persisted"/>
        /// </summary>
        /// <param name="ToExtend">The InstrumentParameter to extend.</param>
        /// <param name="ToPersist">The object to persist.</param>
        /// <param name="Context">The context name to be used. Defaults to the
        /// type name of ToPersist.</param>
        public static void Persist( 
            this InstrumentParameters ToExtend,
            object ToPersist,
            string Context = null )
        {
            // The type name is the default context, so two instances of one type share the same
            // persisted entries unless a Context is given.
            if( Context == null )
            { Context = ToPersist.GetType().Name; }

            IParameters list = ParametersFactory.CreateFrom( ToPersist, Context, typeof( Persisted ));

            InstrumentStateParameters p = ToExtend.PersistedState;

            // Merge happens before PersistSelf so the written file holds the union of earlier
            // contexts and this one.
            p.Merge( list, donotReport: true );
            p.PersistSelf();
        }

        /// <summary>
        /// Will refresh the attributes tagged with Context name
        /// </summary>
        /// <param name="ToExtend">The InstrumentParameter to extend.</param>
        /// <param name="ToRefresh">The object to refresh.</param>
        /// <param name="Context">The context name to be used. Defaults to the
        /// type name of ToRefresh.</param>
        public static void Refresh( 
            this InstrumentParameters ToExtend,
            object ToRefresh,
            string Context = null )
        {
            if( Context == null )
            { Context = ToRefresh.GetType().Name; }

            InstrumentStateParameters p = ToExtend.PersistedState;

            // The state is reloaded from storage before merging, so values written by another
            // process or session are picked up.
            p.RetrieveSelf();

            // Only members marked Persisted and stored under Context are copied back into
            // ToRefresh.
            ParametersFactory.MergeFrom( p, ref ToRefresh, Context, typeof( Persisted ));
        }
    }
}
