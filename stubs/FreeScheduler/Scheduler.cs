// Stand-in for the FreeScheduler library: in-memory interval tasks. Each AddTask runs the OnExecuting
// callback every `seconds` seconds (the first run one interval after AddTask) for `round` runs, or
// without end when round is -1, until the Scheduler is disposed. Runs of one task never overlap.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FreeScheduler
{
    public class TaskInfo
    {
        public string Id { get; set; }
        public string Topic { get; set; }
        public string Body { get; set; }
        public int Round { get; set; }
        public int IntervalSeconds { get; set; }
        public int CurrentRound { get; set; }
    }

    public class FreeSchedulerBuilder
    {
        private Func<TaskInfo, Task> executing;

        public FreeSchedulerBuilder OnExecuting(Func<TaskInfo, Task> executing)
        {
            this.executing = executing;
            return this;
        }

        /// <summary>Kept for the API; interval tasks do not depend on the time zone.</summary>
        public FreeSchedulerBuilder UseTimeZone(TimeSpan offset) => this;

        public Scheduler Build() => new Scheduler(executing);
    }

    public class Scheduler : IDisposable
    {
        private readonly Func<TaskInfo, Task> executing;
        private readonly CancellationTokenSource stop = new();

        internal Scheduler(Func<TaskInfo, Task> executing)
        {
            this.executing = executing;
        }

        public string AddTask(string topic, string body, int round, int seconds)
        {
            var task = new TaskInfo { Id = Guid.NewGuid().ToString("N"), Topic = topic, Body = body, Round = round, IntervalSeconds = seconds };
            _ = RunAsync(task, stop.Token);
            return task.Id;
        }

        private async Task RunAsync(TaskInfo task, CancellationToken token)
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(Math.Max(1, task.IntervalSeconds)));
            try
            {
                while ((task.Round < 0 || task.CurrentRound < task.Round) && await timer.WaitForNextTickAsync(token))
                {
                    task.CurrentRound++;
                    try
                    {
                        if (executing != null) await executing(task);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine($"Scheduled task {task.Topic} failed: {ex}");
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        public void Dispose() => stop.Cancel();
    }
}
