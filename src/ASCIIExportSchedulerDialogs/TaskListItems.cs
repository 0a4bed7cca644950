using System.Collections.Generic;
using System.Collections.ObjectModel;
using ASCIIExportSсhedulerLib;

namespace ASCIIExportSchedulerDialogs
{
    /// <summary>
    /// A row of the task list. Its property names are the ones the list is sorted by.
    /// </summary>
    public class TaskItem
    {
        public TaskItem(TaskSettings task)
        {
            TaskName = task.TaskName;
            // Disabled takes precedence: a disabled task reads as Disabled whatever its Active
            // flag says.
            State = !task.IsEnabled ? "Disabled" : task.Active ? "Active" : "Inactive";
            Path = task.SaveASCIIPath;
        }

        public string TaskName { get; }

        public string State { get; }

        /// <summary>
        /// The folder the task exports to.
        /// </summary>
        public string Path { get; }

        // A row stands for its task: the same task in a rebuilt list is an equal row.
        public override bool Equals(object obj) => obj is TaskItem && ((TaskItem)obj).TaskName == TaskName;

        /// <summary>
        /// Hashes the name only, matching Equals, so rows for the same task land in the same
        /// bucket.
        /// </summary>
        public override int GetHashCode() => TaskName.GetHashCode();
    }

    /// <summary>
    /// The tasks the list window shows.
    /// </summary>
    public class TaskListItems : ObservableCollection<TaskItem>
    {
        /// <param name="tasks">The tasks to show; null for an empty list.</param>
        /// <param name="owner">The list window's view model.</param>
        public TaskListItems(Dictionary<string, TaskSettings> tasks, SchedulerModelView owner)
        {
            // A null dictionary leaves the list empty; rows follow the dictionary's enumeration
            // order.
            if (tasks != null)
            {
                foreach (TaskSettings task in tasks.Values)
                {
                    Add(new TaskItem(task));
                }
            }
        }
    }
}
