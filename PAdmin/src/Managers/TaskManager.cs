/*
 * Wraps the same kind of client to control tasks within a session: abort, continue, pause, remove,
 * send a message and list. Each control method turns its task argument into a GUID through GetID,
 * passes that GUID to the matching client call, and then logs the result. GetID accepts GUID text
 * or the word active in any letter case. The active task is found by listing tasks and taking the
 * first one whose TaskInfo is not complete.
 */
using Valvabex.Generics;
using Valvabex.ProtocolManager;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.Utilities.Common;
using System;
using System.Linq;

namespace Valvabex.Utilities.PAdmin.Managers
{
    internal class TaskManager
    {
        #region Construction

        readonly Client client;

        internal TaskManager(Client client)
        {
            Validations.NotNull(client, "Invalid Protocol Manager client");

            this.client = client;
        }

        #endregion Construction

        #region Operations

        internal void Abort(string task)
        {
            // Passing "active" acts on the first incomplete task, or on Guid.Empty when there is
            // none.
            var id = GetID(task);

            client.Abort(id);

            LogManager.DebugConsole(LogManager.Log, string.Format("Task '{0}' has been aborted", id), "- ", ConsoleColor.White, ConsoleColor.Black);
        }

        internal void Continue(string task)
        {
            var id = GetID(task);

            client.Continue(id);

            LogManager.DebugConsole(LogManager.Log, string.Format("Task '{0}' has resumed", id), "- ", ConsoleColor.White, ConsoleColor.Black);
        }

        Guid GetActiveTaskID()
        {
            TaskList tasks;
            client.EnumerateTasks(out tasks);

            try
            {
                // Keys and values are cast with as, so a value that is not a TaskInfo becomes null
                // and throws here, which lands in the catch.
                var activeTask = tasks.FirstOrDefault(t => !(t.Value as TaskInfo).Complete);

                // With no incomplete task, FirstOrDefault returns a default pair whose Key is
                // null, so reading ID throws and the catch returns Guid.Empty.
                return (activeTask.Key as TaskID).ID;
            }
            catch
            {
                //no task found
                return Guid.Empty;
            }
        }

        /// <summary>
        /// "Active", "ACTIVE" and "active" all match after ToLower. Any other text must be GUID
        /// text, or the Guid constructor throws FormatException; names are not looked up here. A
        /// null name throws at ToLower.
        /// </summary>
        internal Guid GetID(string name)
        {
            var find = name.ToLower();

            //determine if the request is for the currently running task
            if (find == "active")
            {
                // The result may be Guid.Empty, and callers pass it to the client unchanged.
                return GetActiveTaskID();
            }

            //otherwise, parse the id
            return new Guid(name);
        }

        internal void Pause(string task)
        {
            var id = GetID(task);

            client.Pause(id);

            LogManager.DebugConsole(LogManager.Log, string.Format("Task '{0}' is paused", id), "- ", ConsoleColor.White, ConsoleColor.Black);
        }

        internal void PrintTasks()
        {
            TaskList tasks;
            client.EnumerateTasks(out tasks);

            LogManager.DebugConsole(LogManager.Log, string.Format("Session has {0} active tasks", tasks.Count), "- ", ConsoleColor.White, ConsoleColor.Black);

            foreach (var task in tasks)
            {
                var id = task.Key as TaskID;
                var info = task.Value as TaskInfo;

                // Each row shows the GUID, "running" or "completed" from the key's IsActive flag,
                // the display name and the progress percent.
                LogManager.DebugConsole(LogManager.Log,
                    string.Format("{0} {1} '{2}' {3}% =", id.ID.ToString(), id.IsActive ? "running" : "completed", info.DisplayName, info.Progress),
                    "= ", ConsoleColor.Cyan, ConsoleColor.Black);
            }
        }

        internal void Remove(string task)
        {
            var id = GetID(task);

            client.Remove(id);

            LogManager.DebugConsole(LogManager.Log, string.Format("Removing task '{0}'", id), "- ", ConsoleColor.White, ConsoleColor.Black);
        }

        internal void SendMessage(string task, string message)
        {
            var id = GetID(task);

            // The message text is handed to the client exactly as given.
            client.Message(id, message);

            LogManager.DebugConsole(LogManager.Log, string.Format("Message '{0}' has been queued for task '{1}'", message, id), "- ", ConsoleColor.White, ConsoleColor.Black);
        }

        #endregion Operations
    }
}
