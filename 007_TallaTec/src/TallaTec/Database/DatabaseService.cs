/*
 * Runs queued database tasks on background threads, one per database name, each pulling its own
 * tasks from a single shared time-ordered queue. PostTask wraps a task in an Executor, stamps it
 * with a due time of now plus the task's delay, inserts it under a lock and makes sure a worker
 * thread exists for that database. Each worker runs due tasks outside the lock and sleeps between
 * polls. Duplicate handling only marks executors as removed; marked executors stay queued until
 * their worker dequeues them and then skips them. After Terminate, workers run everything left for
 * their database immediately and then exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TallaTec.Support;

namespace TallaTec.Database
{
    public class DatabaseService
    {
        /// <summary>
        /// Created on first access through the lazy holder, so every caller shares one queue and
        /// one thread map.
        /// </summary>
        public static DatabaseService Instance => LAZY.Value;

        /// <summary>
        /// Once set, workers stop waiting for due times and exit when their database has no queued
        /// tasks left; nothing resets it.
        /// </summary>
        public bool IsTerminating { get; private set; }

        private DatabaseService()
        {
            D.Func();

            _threads = new Dictionary<string, Thread>();
            _executors = new SortedList<DateTime, Executor>();
        }

        public void Terminate()
        {
            D.Func();

            IsTerminating = true;
        }

        public void PostTask(Task task)
        {
            D.Func(task.What);

            // The due time is the key of the sorted list, so the queue is ordered by when tasks
            // should run, not by when they were posted.
            var time = DateTime.Now.AddMilliseconds(task.Delay);
            // Building the executor before taking the lock matters: a task with the remove-all
            // strategy makes its constructor lock the queue to mark every queued task, and the new
            // executor is not in the queue yet, so it is not marked itself.
            var executor = new Executor(task);
            lock(_executors)
            {
                // Keys must be unique, so a clashing time is moved forward in 1 ms steps: three
                // tasks posted for the same instant end up at T, T+1 ms and T+2 ms, keeping their
                // posting order.
                while(_executors.ContainsKey(time))
                {
                    time = time.AddMilliseconds(1);
                }
                _executors.Add(time, executor);
            }
            // Called after the task is queued, so a newly started worker finds it on its first
            // pass.
            StartThread(task.DatabaseName);
        }

        /// <summary>
        /// Marks other queued tasks with the same What and database name; the executing task is
        /// excluded because IsTaskDuplicate compares by reference.
        /// </summary>
        private void RemoveTaskDuplicates(Task task)
        {
            D.Func(task.What);

            lock(_executors)
            {
                foreach(var executor in _executors.Values)
                {
                    if (executor.IsTaskDuplicate(task))
                    {
                        executor.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Marks every queued executor across all databases, not only the poster's; marked ones are
        /// dropped only when a worker reaches them.
        /// </summary>
        public void RemoveAllTasks()
        {
            D.Func();

            lock(_executors)
            {
                foreach(var executor in _executors.Values)
                {
                    executor.Remove();
                }
            }
        }

        private void StartThread(string databaseName)
        {
            D.Func();

            lock(_threads)
            {
                // Only one worker is started per database name.
                if (!_threads.ContainsKey(databaseName))
                {
                    var thread = new Thread(() => ThreadFunc(databaseName));
                    _threads.Add(databaseName, thread);
                    thread.Start();
                }
            }
        }

        /// <summary>
        /// Worker loop for one database: it polls the shared queue, taking at most one executor per
        /// pass.
        /// </summary>
        private void ThreadFunc(string databaseName)
        {
            D.Func(databaseName);

            while (true)
            {
                Executor executor = null;

                lock (_executors)
                {
                    // Find a matching executor
                    var index = -1;
                    // The list is sorted by due time, so the first match is this database's
                    // earliest task.
                    for (var i = 0; i < _executors.Count; i++)
                    {
                        if (_executors.ElementAt(i).Value.Task.DatabaseName == databaseName)
                        {
                            index = i;
                            break;
                        }
                    }

                    if (index != -1)
                    {
                        // Does it need to be executed now?
                        if (IsTerminating || _executors.ElementAt(index).Key <= DateTime.Now)
                        {
                            // Remove from the queue
                            executor = _executors.ElementAt(index).Value;
                            _executors.RemoveAt(index);
                        }
                    }
                    else
                    {
                        // Nothing to execute => exit
                        if (IsTerminating)
                        {
                            D.Print("Terminating service thread");
                            break;
                        }
                    }
                }

                // The task runs after the lock is released, so it may post or remove tasks without
                // blocking other workers; an exception is reported and the loop carries on.
                if (executor != null)
                {
                    try
                    {
                        executor.executeTask();
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                }
                else
                {
                    // Reached both when nothing is queued and when the earliest task is not yet
                    // due, so a due task can start up to about half a second late.
                    Thread.Sleep(500);
                }
            }
        }

        public abstract class Task
        {
            public string DatabaseName { get; protected set; }
            public int What { get; protected set; }

            /// <summary>
            /// Strategy values read by Executor: 1 drops same-kind queued tasks when this one runs,
            /// 2 marks all queued tasks as soon as this one is posted.
            /// </summary>
            public const int REMOVE_ON_EXECUTE_STRATEGY = 1;
            public const int REMOVE_ALL_STRATEGY = 2;
            
            public virtual int RemoveDuplicatesStrategy => REMOVE_ON_EXECUTE_STRATEGY;
            
            /// <summary>
            /// Milliseconds added to the posting time to get the due time.
            /// </summary>
            public virtual int Delay => 0;

            public abstract void Run();

            protected Task()
            {
                // Tasks that never set a name all share the empty-string name and hence one
                // worker.
                DatabaseName = "";
            }
        }

        private class Executor
        {
            public Task Task { get; }

            public Executor(Task task)
            {
                Task = task;
                _isRemoved = false;

                if (Task.RemoveDuplicatesStrategy == Task.REMOVE_ALL_STRATEGY)
                {
                    Instance.RemoveAllTasks();
                }
            }

            public void Remove()
            {
                _isRemoved = true;
            }

            public bool IsTaskDuplicate(Task task)
            {
                return Task != task && Task.What == task.What && Task.DatabaseName == task.DatabaseName;
            }

            /// <summary>
            /// Skips tasks that were marked removed; otherwise, with the remove-on-execute
            /// strategy, marks queued duplicates before running, so a burst of same-kind tasks
            /// results in this one run.
            /// </summary>
            public void executeTask()
            {
                D.Func();

                if (!_isRemoved)
                {
                    if (Task.RemoveDuplicatesStrategy == Task.REMOVE_ON_EXECUTE_STRATEGY)
                    {
                        Instance.RemoveTaskDuplicates(Task);
                    }

                    Task.Run();
                }
            }

            private bool _isRemoved;
        }
        
        private Dictionary<string, Thread> _threads;

        private SortedList<DateTime, Executor> _executors;

        private static readonly Lazy<DatabaseService> LAZY
            = new Lazy<DatabaseService>(() => new DatabaseService());
    }
}
