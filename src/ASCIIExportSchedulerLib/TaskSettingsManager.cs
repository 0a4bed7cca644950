using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace ASCIIExportSсhedulerLib
{
    /// <summary>
    /// The current user's export tasks, kept in one file in the user's application data folder.
    /// </summary>
    public class TaskSettingsManager
    {
        /// <summary>
        /// Each of these characters becomes '_' in a key, so names that differ only in them share a
        /// key: "A:B" and "A/B" both give "A_B", and adding one replaces the other.
        /// </summary>
        private static readonly char[] InvalidNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(List<TaskSettings>));

        /// <summary>
        /// The tasks by KeyFromTaskName of their names.
        /// </summary>
        public Dictionary<string, TaskSettings> CurrentTasks { get; } = new Dictionary<string, TaskSettings>();

        public static string SerializationPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "ASCII Export Scheduler", "Tasks.xml");
            }
        }

        /// <summary>
        /// Reads the saved tasks; with no file there are none.
        /// </summary>
        /// <exception cref="IOException">The file is there but cannot be read: no later Save may overwrite it.</exception>
        public void Load()
        {
            string error;
            // A missing file is not an error here, and the current tasks stay as they were. A file
            // that exists but fails to read throws, so that a later Save cannot overwrite it with
            // the tasks in memory.
            if (!Load(SerializationPath, out error, true, true) && File.Exists(SerializationPath))
            {
                throw new IOException(error);
            }
        }

        /// <summary>
        /// Reads the tasks of a file into the current ones.
        /// </summary>
        /// <param name="isClear">Drop the current tasks first.</param>
        /// <param name="isChangeMatches">A read task replaces the current one of the same key; else that one stays.</param>
        /// <returns>False, with the reason in error, when the file is missing or cannot be read.</returns>
        public bool Load(string serializationPath, out string error, bool isClear, bool isChangeMatches)
        {
            List<TaskSettings> tasks;
            try
            {
                using (FileStream stream = File.OpenRead(serializationPath))
                {
                    tasks = (List<TaskSettings>)Serializer.ReadObject(stream);
                }
            }
            catch (Exception e)
            {
                // Every failure lands here, including a missing file, bad XML or a root of another
                // type, and the current tasks have not been touched yet.
                error = e.Message;
                return false;
            }
            // Clearing happens only after a successful read, so a bad file never empties the
            // current tasks.
            if (isClear)
            {
                CurrentTasks.Clear();
            }
            foreach (TaskSettings task in tasks)
            {
                // If two tasks in the file share a key, the last one wins with isChangeMatches;
                // without it, the first one read wins.
                string key = KeyFromTaskName(task.TaskName);
                if (isChangeMatches || !CurrentTasks.ContainsKey(key))
                {
                    CurrentTasks[key] = task;
                }
            }
            error = null;
            return true;
        }

        public void Save()
        {
            // Needed on first use, when the folder does not exist yet. It does nothing if the
            // folder is already there.
            Directory.CreateDirectory(Path.GetDirectoryName(SerializationPath));
            // File.Create truncates an existing file, so every Save rewrites the whole list.
            using (FileStream stream = File.Create(SerializationPath))
            {
                Serializer.WriteObject(stream, CurrentTasks.Values.ToList());
            }
        }

        public void AddTask(TaskSettings task)
        {
            // The indexer replaces a task with the same key instead of throwing, as Add would.
            CurrentTasks[KeyFromTaskName(task.TaskName)] = task;
        }

        /// <summary>
        /// Puts the edited task under the key of its name, which may be new.
        /// </summary>
        public void EditTask(string oldName, TaskSettings task)
        {
            // The old key is removed first so a rename leaves no entry behind. An unchanged name
            // removes and re-adds the same key, and an absent oldName is a no-op.
            CurrentTasks.Remove(KeyFromTaskName(oldName));
            AddTask(task);
        }

        public void RemoveTask(string name)
        {
            // An absent name is a no-op.
            CurrentTasks.Remove(KeyFromTaskName(name));
        }

        /// <returns>The task of that name, or null.</returns>
        public TaskSettings GetTask(string name)
        {
            TaskSettings task;
            return CurrentTasks.TryGetValue(KeyFromTaskName(name), out task) ? task : null;
        }

        /// <summary>
        /// The task's name made safe as a file name.
        /// </summary>
        public static string KeyFromTaskName(string taskName)
        {
            // Example: "Gold: \"daily\"" gives "Gold_ _daily_", and spaces are kept. A null name
            // throws ArgumentNullException from Select.
            return new string(taskName.Select(c => InvalidNameChars.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// The command line argument by which qmExportASCII.exe finds the task: its key, quoted.
        /// </summary>
        public static string KeyFromTask(TaskSettings task)
        {
            // The quotes keep a key with spaces as one argument. A key can never hold '"' itself,
            // because KeyFromTaskName replaces it.
            return "\"" + KeyFromTaskName(task.TaskName) + "\"";
        }
    }
}
