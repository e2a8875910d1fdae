/*
 * Groups MotionSetupCommands into launch batches in which no axis appears twice. Each batch
 * becomes a Commands list holding its setups followed by one MotionLaunchCommand for their axes.
 * Each command goes into the first existing batch that lacks its axis, otherwise into a new batch,
 * so input order decides the grouping. The batches are kept in a field that LaunchSequences clears
 * and refills on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public class MotionLaunchSequenceGenerator
    {
        private readonly List<List<MotionSetupCommand>> m_listOfSequences = new List<List<MotionSetupCommand>>();

        public MotionLaunchSequenceGenerator()
        {
        }

        public MotionLaunchSequenceGenerator(IEnumerable<ICommand> commands)
        {
            // Non-setup commands are dropped. OfType is lazy, so the source is read again each
            // time LaunchSequences runs.
            this.Commands = commands.OfType<MotionSetupCommand>();
        }

        /// <summary>
        /// Must be assigned before LaunchSequences when the parameterless constructor is used.
        /// </summary>
        public IEnumerable<Valvabex.Communication.Structures.MotionSetupCommand> Commands { get; set; }

        public IEnumerable<Commands> LaunchSequences()
        {
            m_listOfSequences.Clear();

            foreach (var command in Commands)
            {
                Add(command);
            }

            // Select is deferred as well: the Commands lists are built only when the result is
            // enumerated, anew each time, from whatever the batches hold at that moment, so a
            // second LaunchSequences call before enumeration changes the first result.
            return m_listOfSequences.Select(ToLaunchSequence);
        }

        private void Add(MotionSetupCommand command)
        {
            var added = false;
            foreach (var listofSequence in m_listOfSequences)
            {               
                // SingleOrDefault would throw if a batch held an axis twice, which this method
                // never allows. Setups for axes 1, 2, 1 give batches [1, 2] and [1].
                if (listofSequence.SingleOrDefault(c => c.Axis == command.Axis) == null)
                {
                    listofSequence.Add(command);
                    added = true;
                    break;
                }
            }

            if (added)
            {
                return;
            }

            //Create
            var newSequenceList = new List<MotionSetupCommand> { command };
            m_listOfSequences.Add(newSequenceList);
        }

        /// <summary>
        /// The launch command goes last, after every setup in the batch, and names every axis in
        /// it.
        /// </summary>
        private static Commands ToLaunchSequence(IEnumerable<Valvabex.Communication.Structures.MotionSetupCommand> sequence)
        {
            var commands = new Commands();
            var launchCommand = new MotionLaunchCommand();
            
            foreach (var cmd in sequence)
            {
                launchCommand.Axes.Add(cmd.Axis);
            }

            commands.AddRange(sequence);
            commands.Add(launchCommand);

            return commands;
        }
    }
}
