// Stand-in for the Windows Task Scheduler, which the TaskScheduler package reaches through COM and
// which Mono lacks. It holds only what QuavezoConfig calls, and keeps the registered tasks in
// memory for the life of the process, so a later TaskService sees them. Nothing is ever run.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Win32.TaskScheduler
{
    /// <summary>
    /// Dispose does nothing here; the library's TaskService releases its connection to the Task
    /// Scheduler service.
    /// </summary>
    public sealed class TaskService : IDisposable
    {
        private static readonly TaskFolder Root = new TaskFolder();

        public TaskFolder RootFolder => Root;

        public TaskDefinition NewTask() => new TaskDefinition();

        public void Dispose()
        {
        }
    }

    public sealed class TaskFolder
    {
        private readonly Dictionary<string, Task> tasks = new Dictionary<string, Task>(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<Task> Tasks
        {
            get
            {
                lock (tasks)
                    return new List<Task>(tasks.Values);
            }
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            lock (tasks)
            {
                if (!tasks.Remove(name) && exceptionOnNotExists)
                    throw new System.IO.FileNotFoundException("The task does not exist.", name);
            }
        }

        /// <summary>
        /// Only the name is kept and the definition is ignored; the library registers the
        /// definition with the Task Scheduler.
        /// </summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            var task = new Task(path);
            lock (tasks)
                tasks[path] = task;
            return task;
        }
    }

    public sealed class Task
    {
        internal Task(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();

        public TaskSettings Settings { get; } = new TaskSettings();

        public TaskCollection<Trigger> Triggers { get; } = new TaskCollection<Trigger>();

        public TaskPrincipal Principal { get; } = new TaskPrincipal();

        public TaskCollection<Action> Actions { get; } = new TaskCollection<Action>();
    }

    public sealed class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public sealed class TaskSettings
    {
        public TimeSpan ExecutionTimeLimit { get; set; }
    }

    public sealed class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
    }

    public enum TaskRunLevel
    {
        LUA,
        Highest
    }

    public sealed class TaskCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public void Add(T item) => items.Add(item);

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public abstract class Trigger
    {
    }

    public sealed class LogonTrigger : Trigger
    {
    }

    public abstract class Action
    {
    }

    public sealed class ExecAction : Action
    {
        /// <summary>
        /// The arguments are dropped; the library's ExecAction keeps them as Path, Arguments and
        /// WorkingDirectory.
        /// </summary>
        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
        }
    }
}
