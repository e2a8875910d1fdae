/*
 * String constants that tie the element factory to the Python stylers. Each Name is given to
 * elements by ProtocolElementFactory and is set as the Name of the matching Python styler. Value,
 * Dependents, Reply, Prompt, Op1 and Op2 are keys into an element's parameter list. The factory
 * writes elements with these names and keys and each styler reads them back, so both sides must
 * change together.
 */
namespace Valvabex.Protocols.Sequencer
{
    public static class ProtocolStylerDefaults
    {
        /// <summary>
        /// Each Python styler derives its ID from its Name through GuidFactory.FromString, so
        /// renaming a Name also changes that styler's ID.
        /// </summary>
        public static class Execute
        {
            public static class Dependency
            {
                public const string Name = "Execute.Dependency";
                public const string Value = "Protocol";
                public const string Dependents = "Protocols";
            }
            public static class Rawcode
            {
                public const string Name = "Execute.RawCode";
                public const string Value = "Code";
            }
        }
        public static class Workflow
        {
            public static class Pause
            {
                public const string Name = "Workflow.Pause";
                public const string Value = "Duration";
            }
            public static class Wait
            {
                public const string Name = "Workflow.WaitForMessages";
                /// <summary>
                /// A wait element holds three values under separate keys: the messages, the reply
                /// and the prompt.
                /// </summary>
                public const string Value = "WaitOn";
                public const string Reply = "WaitReply";
                public const string Prompt = "WaitPrompt";
            }
            public static class Abort
            {
                public const string Name = "Workflow.Abort";
            }
        }
        public static class Events
        {
            public static class Message
            {
                public const string Name = "Events.Message";
                public const string Value = "Text";
            }
        }
        public static class Sequence
        {
            public static class ForLoop
            {
                /// <summary>
                /// Shared by counted, foreach and variable loops; ForLoopStyler tells them apart by
                /// the element's type.
                /// </summary>
                public const string Name = "Sequence.ForLoop";
            }
            public static class WhileLoop
            {
                public const string Name = "Sequence.WhileLoop";
            }
        }
        public static class Logic
        {
            public static class Conditional
            {
                public const string Name = "Logic.Conditional";
                public const string Op1 = "Op1";
                public const string Op2 = "Op2";
            }
            public static class Boolean
            {
                public const string Name = "Logic.Boolean";
            }
            public static class If
            {
                public const string Name = "Logic.If";
            }
        }
        public static class Misc
        {
            public static class Comment
            {
                public const string Name = "Misc.Comment";
                /// <summary>
                /// Same key text as Events.Message.Value; the two do not collide because each
                /// element has its own parameter list.
                /// </summary>
                public const string Value = "Text";
            }
        }
    }
}
