using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Linq;

using Valvabex.Generics;
using Valvabex.Instruments.Parameters;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments.Parameters
{
    /// <summary>
    /// Instrument state parameters, recalled from and persisted to a state file.
    /// </summary>
    public class InstrumentStateParameters : ParameterList
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InstrumentStateParameters(String StateFilename = null)
        {
            // File to retrieve from
            if (String.IsNullOrWhiteSpace(StateFilename))
            {
                // By default the state file sits next to this assembly, for example
                // "Lib.dll.state".
                Filename = Assembly.GetExecutingAssembly().Location + ".state";
            }
            else
            {
                // Combine with one argument returns the path unchanged.
                Filename = System.IO.Path.Combine(StateFilename);
            }
            // Loaded during construction, so a derived class's overrides run before its
            // constructor body.
            RetrieveSelf();
        }

        /// <summary>
        /// Alloted automatic recall filename
        /// </summary>
        virtual public String Filename { get; set;}

        /// <summary>
        /// Retrieve instrument state from the filesystem
        /// </summary>        
        virtual public void RetrieveSelf()
        {
            // A missing file is not an error; the list simply keeps its defaults.
            if (!System.IO.File.Exists(Filename))
                return;
            var Source = (InstrumentStateParameters)this;
            Serialization.FromINIFile(Filename, ref Source);
        }

        /// <summary>
        /// Persist persistent instrument parameters to the filesystem
        /// </summary>
        virtual public void PersistSelf()
        {
            // What the false argument does is decided by Serialization; the whole list is passed.
            Serialization.ToINIFile(Filename, this, false);
        }
    }
}
