/*
 * Static helpers that create, find, change and delete Windows scheduled tasks through the
 * Microsoft.Win32.TaskScheduler library. Each call opens its own TaskService and disposes it
 * before returning. New tasks are registered in a fixed subfolder under the root folder. Creation
 * and change both go through UpdateTaskDefinition, so every task gets the same run level and the
 * same power and network settings. Task and Action here are that library's types, because System
 * and System.Threading.Tasks are not imported.
 */
namespace SureCheck.Controllers
{
    using Microsoft.Win32.TaskScheduler;
    using System.Collections.Generic;
    using System.Linq;

    public class TaskScheduler
    {
        /// <summary>
        /// CreateTask puts this in front of the name; the lookups in this class do not use it.
        /// </summary>
        static private string path = @"MellaDor\IXVEVO Diagnostics\";

        public static Task CreateTask(string name, string description, IEnumerable<Action> actions, IEnumerable<Trigger> triggers, bool enabled)
        {
            using (TaskService ts = new TaskService())
            {
                TaskDefinition td = ts.NewTask();
                UpdateTaskDefinition(td, description, actions, triggers, enabled);

                // Registers the task in the root folder under the path followed by the name.
                return ts.RootFolder.RegisterTaskDefinition(path + name, td);
            }
        }

        public static IEnumerable<Task> GetTasks(string namePrefix)
        {
            using (TaskService ts = new TaskService())
            {
                // Searches all folders for tasks whose names start with the prefix.
                return ts.FindAllTasks(NamePrefixPattern(namePrefix), true);
            }
        }

        /// <summary>
        /// The prefix is escaped, so only names that start with it literally match.
        /// </summary>
        private static System.Text.RegularExpressions.Regex NamePrefixPattern(string namePrefix)
        {
            return new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(namePrefix));
        }

        public static bool DeleteTasks(string namePrefix)
        {
            using (TaskService ts = new TaskService())
            {
                Task[] tasks = ts.FindAllTasks(NamePrefixPattern(namePrefix), true);

                // Returns false when nothing matches. Otherwise each match is deleted by its full
                // path and the method returns true.
                if (!tasks.Any())
                {
                    return false;
                }

                foreach (Task task in tasks)
                {
                    ts.RootFolder.DeleteTask(task.Path);
                }
                return true;
            }
        }

        public static Task GetTask(string name)
        {
            using (TaskService ts = new TaskService())
            {
                return ts.FindTask(name, true);
            }
        }

        public static bool ChangeTask(string name, string description, IEnumerable<Action> actions, IEnumerable<Trigger> triggers, bool enabled)
        {
            using (TaskService ts = new TaskService())
            {
                Task task = ts.FindTask(name);
                if (task == null)
                {
                    return false;
                }

                // Enabled is set on the registered task and, through UpdateTaskDefinition, in the
                // definition's settings. RegisterChanges then saves both.
                task.Enabled = enabled;
                UpdateTaskDefinition(task.Definition, description, actions, triggers, enabled);

                task.RegisterChanges();

                return true;
            }
        }

        public static bool DeleteTask(string name)
        {
            using (TaskService ts = new TaskService())
            {
                Task task = ts.FindTask(name);
                if (task == null)
                {
                    return false;
                }

                ts.RootFolder.DeleteTask(task.Path);

                return true;
            }
        }

        /// <summary>
        /// Clears the triggers and actions before adding the new ones, so the definition ends with
        /// exactly the given ones and none from before. Tasks run at the highest level, start late
        /// if a run was missed, keep running on battery or after idle ends, need no network and may
        /// wake the machine.
        /// </summary>
        private static void UpdateTaskDefinition(TaskDefinition td, string description, IEnumerable<Action> actions, IEnumerable<Trigger> triggers, bool enabled)
        {
            td.RegistrationInfo.Author = "IXVEVO Inc.";
            td.RegistrationInfo.Description = description;

            td.Triggers.Clear();
            td.Triggers.AddRange(triggers);

            td.Actions.Clear();
            td.Actions.AddRange(actions);

            td.Principal.RunLevel = TaskRunLevel.Highest;

            td.Settings.Enabled = enabled;
            td.Settings.StartWhenAvailable = true;
            td.Settings.IdleSettings.StopOnIdleEnd = false;
            td.Settings.DisallowStartIfOnBatteries = false;
            td.Settings.StopIfGoingOnBatteries = false;
            td.Settings.RunOnlyIfNetworkAvailable = false;
            td.Settings.WakeToRun = true;
        }
    }
}
