/*
 * Holds a serializable queue of command strings together with a Guid signature derived from the
 * XML serialization of those commands. Each of Queue, Dequeue and Clear replaces the Commands
 * array and then re-signs. Validate therefore passes only while Signature still matches the
 * current commands, for example after an unaltered script is deserialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Installers
{
    /// <summary>
    /// An installation script.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class InstallScript : IValidate
    {
        #region Helper fucntion(s)

        private Guid GetSignature()
        {
            return GuidFactory.FromString(GetType(), Serialization.ToXML(Commands));
        }

        private void Sign()
        {
            if (null == Commands)
            {
                // A null command list is signed as Guid.Empty instead of from its serialization.
                Signature = Guid.Empty;
                return;
            }
            Signature = GetSignature();
        }
        #endregion

        #region Member(s) extension.

        /// <summary>
        /// Queues the specified collection of commands.
        /// </summary>
        /// <param name="Commands"></param>
        /// <param name="Prefix"></param>
        public void Queue(IEnumerable<string> Commands, string Prefix = @"cmd /c ")
        {
            foreach (string cmd in Commands)
            {
                if (!string.IsNullOrWhiteSpace(cmd))
                {
                    // Blank lines and lines starting with ';' are dropped. An empty Prefix leaves
                    // the command unchanged.
                    if (cmd[0] != ';') //Comment
                        Queue(string.IsNullOrWhiteSpace(Prefix) ? cmd : Prefix + cmd);
                }
            }
        }

        /// <summary>
        /// Pushes the Command into the script.
        /// </summary>
        public void Queue(string Command)
        {
            // The array is rebuilt instead of changed in place, so each call leaves a new Commands
            // array.
            var list = null == Commands ? new List<string>() : Commands.ToList();
            list.Add(Command);
            Commands = list.ToArray();

            Sign();
        }

        /// <summary>
        /// Removes the next Command from the script.
        /// </summary>
        public bool Dequeue(out string Command)
        {
            Command = null;

            if (null != Commands)
            {
                var list = Commands.ToList();
                Command = list.FirstOrDefault();
                // A null first entry is not removed, so Dequeue returns false even if later
                // commands remain.
                if (null != Command)
                {
                    list.RemoveAt(0);
                    Commands = list.ToArray();
                }
            }

            Sign();
            return (null != Command);
        }

        public void Clear()
        {
            Commands = null;

            Sign();
        }
        #endregion

        #region Member(s)

        /// <summary>
        /// Gets the script instructions.
        /// </summary>
        [DataMember]
        public string[] Commands { get; internal set; }

        /// <summary>
        /// Gets the script signature.
        /// </summary>
        [DataMember]
        public Guid Signature { get; internal set; }

        #endregion

        #region IValidate Members

        /// <summary>
        /// Installer runs this check before parsing a script, so a script whose commands no longer
        /// match its signature is rejected.
        /// </summary>
        public void Validate()
        {
            //WC: Signed properly?
            Validations.IsTrue(GetSignature() == Signature, "Script Corrupt or Incomplete", true);
        }
        #endregion
    }
}
