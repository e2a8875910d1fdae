using System;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;


namespace Valvabex.ProtocolManager.Impl
{
    /// <summary>
    /// Wraps configuration into a parameter list object. 
    /// Default Configuration values may be overridden in the specified configuration file, or manually via AddAsParameter()
    /// </summary>

    [Contains(Key = "MaximumConcurrentTasks", Type = typeof(int))]
    [Contains(Key = "TerminationIntervalMSec", Type = typeof(int))]
    [Contains(Key = "IdleTaskIntervalMSec", Type = typeof(int))]
    [Contains(Key = "ExecTimeoutSec", Type = typeof(int))]
    [Contains(Key = "ExecTimeoutIdleSec", Type = typeof(int))]
    [Contains(Key = "RuntimeTracing", Type = typeof(bool), Optional = true)]   
    public class ProtocolManagerConfig : ParameterList
    {
        /// <summary>
        /// constructs a new instance of configuration
        /// </summary>
        public ProtocolManagerConfig( )
        {
            // Defaults are added before Configuration.Retrieve so the configuration file can
            // override them; keys without a default here must come from the file unless marked
            // Optional.
            AddAsParameter( "IdleTaskIntervalMSec", 5000 );
            AddAsParameter( "ExecTimeoutSec", 5 );
            AddAsParameter( "ExecTimeoutIdleSec", 0 );

            // Runs last so stored values replace the defaults above.
            Configuration.Retrieve( this );
        }
    }
}
