/*
 * Runs posted tasks one at a time on a single worker thread, in order of their due time. PostTask
 * stamps each task with the current time plus its Delay and stores it in a sorted list guarded by
 * a lock. The thread polls that list every 500 ms, takes the earliest due entry and runs it
 * outside the lock. Tasks with equal What values count as duplicates and are cancelled by flagging
 * their executors, at post time, at run time or all at once, per the task's strategy. Terminate
 * makes the thread run every remaining task at once and then exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TallaTec.Models
{
    public class DatabaseService
    {
        public abstract class Task
        {
            public const int REMOVE_ON_POST_STRATEGY = 0;
            public const int REMOVE_ON_EXECUTE_STRATEGY = 1;
            public const int REMOVE_ALL_STRATEGY = 2;

            public abstract int What { get; }
            public abstract void Run();

            /// <summary>
            /// By default the earliest of several same-What tasks, when it runs, cancels the later
            /// pending ones.
            /// </summary>
            public virtual int RemoveDuplicatesStrategy => REMOVE_ON_EXECUTE_STRATEGY;
            public virtual int Delay => 0;
        }

        private static readonly Lazy<DatabaseService> lazy =
            new Lazy<DatabaseService>(() => new DatabaseService());

        public static DatabaseService Instance => lazy.Value;

        public bool IsTerminating { get; private set; }

        private Thread _thread;
        private SortedList<DateTime, Executor> _executors;

        private class Executor
        {
            public Task Task { get; private set; }
            /// <summary>
            /// Removal only sets this flag; the executor stays in the list and is skipped when its
            /// turn comes.
            /// </summary>
            private bool _isRemoved;

            public Executor(Task task)
            {
                Task = task;
                _isRemoved = false;

                switch (Task.RemoveDuplicatesStrategy)
                {
                    case Task.REMOVE_ON_POST_STRATEGY:
                        Instance.RemoveTaskDuplicates(Task);
                        break;
                    case Task.REMOVE_ALL_STRATEGY:
                        Instance.RemoveAllTasks();
                        break;
                }
            }

            public void Remove()
            {
                _isRemoved = true;
            }

            public bool IsTaskDuplicate(Task task)
            {
                // The reference check keeps a task from counting as its own duplicate.
                return Task != task && Task.What == task.What;
            }

            public void executeTask()
            {
                D.Func();
                if (_isRemoved) return;

                if (Task.RemoveDuplicatesStrategy == Task.REMOVE_ON_EXECUTE_STRATEGY)
                    Instance.RemoveTaskDuplicates(Task);
                Task.Run();
            }
        }

        private DatabaseService()
        {
            D.Func();
            _executors = new SortedList<DateTime, Executor>();
            StartThread();
        }

        public void Terminate()
        {
            D.Func();
            IsTerminating = true;
        }

        public void PostTask(Task task)
        {
            D.Func(task.What);
            var time = DateTime.Now.AddMilliseconds(task.Delay);
            Executor executor = new Executor(task);

            lock (_executors)
            {
                // Equal due times are bumped by 1 ms until unique, so tasks posted in the same
                // tick keep posting order.
                while (_executors.ContainsKey(time))
                    time = time.AddMilliseconds(1);
                _executors.Add(time, executor);
            }
        }

        private void RemoveTaskDuplicates(Task task)
        {
            D.Func(task.What);
            lock (_executors)
            {
                foreach (var executor in _executors.Values)
                    if (executor.IsTaskDuplicate(task))
                        executor.Remove();
            }
        }

        public void RemoveAllTasks()
        {
            D.Func();
            lock (_executors)
            {
                foreach (var executor in _executors.Values)
                    executor.Remove();
            }
        }

        private void StartThread()
        {
            D.Func();
            // IsBackground is left false, so this thread keeps the process alive until Terminate
            // lets the loop end.
            _thread = new Thread(ThreadFunc);
            _thread.Start();
        }

        private void ThreadFunc()
        {
            D.Func();
            while (true)
            {
                Executor executor = null;
                lock (_executors)
                {
                    // While terminating, entries are taken even if not yet due, draining the list
                    // before the loop breaks.
                    if (_executors.Count > 0 && (IsTerminating || _executors.ElementAt(0).Key <= DateTime.Now))
                    {
                        executor = _executors.ElementAt(0).Value;
                        _executors.RemoveAt(0);
                    }
                    else if (IsTerminating)
                    {
                        D.Print("Terminating service thread");
                        break;
                    }
                }

                if (executor != null)
                    try
                    {
                        executor.executeTask();
                        continue;
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                        continue;
                    }

                // Reached only when nothing was due, so a delayed task can start up to about 500
                // ms late.
                Thread.Sleep(500);
            }
        }
    }
}
