/*
 * Edits a protocol held in a stored item through bindable string properties. The constructor does
 * not load the payload, so the Protocol setter must run first; it also rebuilds the
 * required-parameter list. Each editable setter changes the protocol, writes the whole protocol
 * back with UpdateData, and raises a change notification. Invalid Base64 or version text is
 * reported in a message box instead of propagating.
 */
namespace StorageBrowser
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Valvabex.Generics;
    using Valvabex.Generics.Attributes;
    using Valvabex.Protocols;
    using Valvabex.Protocols.Sequencer;
    using Valvabex.StorageManager.Contracts;
    using Misc;

    public class ProtocolViewModel : ItemViewModel
    {
        /// <summary>
        /// Null until Protocol is set, and every other property getter dereferences it.
        /// </summary>
        private Protocol m_protocol;

        public ProtocolViewModel(StoredItem item) : base(item)
        {
        }

        public Protocol Protocol
        {
            get
            {
                return m_protocol;
            }

            set
            {
                m_protocol = value;

                // Required parameters are captured only when a protocol is assigned, so later
                // edits do not refresh them.
                RequiredParameters = ItemBase.FromParameters(m_protocol.MetaData.Execution.RequiredParameters.Values);
            }
        }

        public IEnumerable<ItemBase> RequiredParameters { get; set; }

        public string Name
        {
            get
            {
                return m_protocol.Name;
            }

            set
            {
                m_protocol.Name = value;

                StoredItem.UpdateData(m_protocol);

                RaiseEvent(nameof(Name));
            }
        }

        public string Code
        {
            get
            {
                return m_protocol.Code;
            }

            set
            {
                m_protocol.Code = value;

                StoredItem.UpdateData(m_protocol);

                RaiseEvent(nameof(Code));
            }
        }

        public string DisplayName
        {
            get
            {
                return m_protocol.DisplayName;
            }

            set
            {
                m_protocol.DisplayName = value;

                StoredItem.UpdateData(m_protocol);

                RaiseEvent(nameof(DisplayName));
            }
        }

        public string Description
        {
            get
            {
                return m_protocol.MetaData.Description;
            }

            set
            {
                m_protocol.MetaData.Description = value;

                StoredItem.UpdateData(m_protocol);

                RaiseEvent(nameof(Description));
            }
        }

        /// <summary>
        /// Read-only in practice, because the setter discards its input.
        /// </summary>
        public string Attributes
        {
            get
            {
                return m_protocol.Attributes.ToString();
            }

            set
            {
                // No supported yet.
            }
        }

        public bool IsStyledProtocol
        {
            get
            {
                return m_protocol is StyledProtocol;
            }
        }

        public string SourceSteps
        {
            get
            {
                // Plain protocols show "NA" and ignore writes, since only styled protocols carry
                // source steps.
                if (!(m_protocol is StyledProtocol styledProtocol))
                {
                    return "NA";
                }

                return Convert.ToBase64String(styledProtocol.SourceSteps);
            }

            set
            {
                if (!(m_protocol is StyledProtocol styledProtocol))
                {
                    return;
                }

                try
                {
                    // Bad Base64 throws before the assignment, so the protocol and stored item
                    // stay unchanged.
                    styledProtocol.SourceSteps = Convert.FromBase64String(value);

                    StoredItem.UpdateData(m_protocol);
                }
                catch (FormatException fex)
                {
                    MessageBox.Show(fex.Message, "Invalid Base64 Format", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Raised even after a failed decode, so bindings re-read the unchanged value.
                RaiseEvent(nameof(SourceSteps));
            }
        }

        public string Version
        {
            get
            {
                return m_protocol.MetaData.Versioning.SupportedBaselineVersion.ToLongString();
            }

            set
            {
                try
                {
                    // Removes every "v" before parsing, so "v1.2.3" becomes 1.2.3. Text with fewer
                    // than two numeric parts, such as "1", throws and is reported below.
                    var version = new Version(value.Replace("v", ""));

                    m_protocol.MetaData.Versioning.SupportedBaselineVersion = new SupportedVersion(version);

                    StoredItem.UpdateData(m_protocol);

                    // Unlike SourceSteps, no notification is raised when parsing fails.
                    RaiseEvent(nameof(Version));
                }
                catch (Exception ex)
                {
                    // Catches every exception, including the one from Replace when the value is
                    // null.
                    MessageBox.Show(ex.Message, "Invalid Version Format", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
