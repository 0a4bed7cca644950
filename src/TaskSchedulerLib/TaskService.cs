using System.IO;
using TaskScheduler;

namespace TaskSchedulerLib
{
    /// <summary>
    /// The Windows Task Scheduler folder in which an application keeps its tasks: a folder of the given
    /// name under the root, or the root itself for an empty name.
    /// </summary>
    public class TaskService
    {
        private const string RootPath = "\\";

        private readonly string _folderName;

        public TaskService(string folderName)
        {
            _folderName = folderName;
        }

        private static ITaskFolder GetRootFolder()
        {
            ITaskService service = new TaskSchedulerClass();
            service.Connect(null, null, null, null);
            return service.GetFolder(RootPath);
        }

        /// <summary>
        /// The folder of the tasks; when it is absent, created if create is true, else null.
        /// </summary>
        public ITaskFolder GetFolderService(bool create)
        {
            ITaskFolder root = GetRootFolder();
            if (string.IsNullOrEmpty(_folderName))
            {
                return root;
            }
            try
            {
                return root.GetFolder(_folderName);
            }
            catch (FileNotFoundException)
            {
                return create ? root.CreateFolder(_folderName, null) : null;
            }
        }

        /// <summary>
        /// Deletes the folder once it holds no task any more; the root always stays.
        /// </summary>
        public void ClearIsMissing(ITaskFolder folder)
        {
            if (folder == null || folder.Path == RootPath)
            {
                return;
            }
            if (folder.GetTasks((int)_TASK_ENUM_FLAGS.TASK_ENUM_HIDDEN).Count == 0)
            {
                GetRootFolder().DeleteFolder(folder.Path, 0);
            }
        }
    }
}
