// Stand-in for System.Printing (WPF's print spooler API) on Linux. The local print server's queues are
// the folders under <AppContext.BaseDirectory>/PrintQueues/<queue name>/; a job sent to a queue is one
// file written into its folder, holding the bytes exactly as sent (raw ESC/POS from the printer engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Printing
{
    public enum EnumeratedPrintQueueTypes { Connections = 4, Local = 10 }

    public class LocalPrintServer
    {
        public static string QueuesDirectory => Path.Combine(AppContext.BaseDirectory, "PrintQueues");

        /// <summary>Every queue folder, by name; the requested types do not matter (all queues are local).</summary>
        public PrintQueueCollection GetPrintQueues(EnumeratedPrintQueueTypes[] enumerationFlag)
        {
            var names = Directory.Exists(QueuesDirectory)
                ? Directory.GetDirectories(QueuesDirectory).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
            return new PrintQueueCollection(names.Select(n => new PrintQueue(this, n)).ToList());
        }

        public PrintQueue GetPrintQueue(string printQueueName)
        {
            if (!Directory.Exists(Path.Combine(QueuesDirectory, printQueueName)))
                throw new ArgumentException("No print queue named " + printQueueName, nameof(printQueueName));
            return new PrintQueue(this, printQueueName);
        }
    }

    public class PrintQueueCollection : IEnumerable<PrintQueue>
    {
        private readonly List<PrintQueue> queues;

        internal PrintQueueCollection(List<PrintQueue> queues) { this.queues = queues; }

        public IEnumerator<PrintQueue> GetEnumerator() => queues.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PrintQueue
    {
        private static int jobCount;

        public PrintQueue(LocalPrintServer printServer, string printQueueName) { Name = printQueueName; }

        public string Name { get; }

        /// <summary>
        /// Starts a job: what is written to JobStream lands in <c>&lt;queue folder&gt;/&lt;time&gt;-&lt;n&gt;-&lt;jobName&gt;.prn</c>,
        /// which appears under that name once the job (or its stream) is closed.
        /// </summary>
        public PrintSystemJobInfo AddJob(string jobName)
        {
            string safe = string.Concat((jobName ?? "job").Select(c => Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 ? '_' : c));
            string file = Path.Combine(LocalPrintServer.QueuesDirectory, Name,
                $"{DateTime.Now:yyyyMMddHHmmssfff}-{Interlocked.Increment(ref jobCount):D6}-{safe}.prn");
            return new PrintSystemJobInfo(jobName, new JobFileStream(file));
        }

        private sealed class JobFileStream : FileStream
        {
            private readonly string file;

            public JobFileStream(string file) : base(file + ".part", FileMode.CreateNew) { this.file = file; }

            protected override void Dispose(bool disposing)
            {
                bool open = CanWrite;
                base.Dispose(disposing);
                if (open && disposing) File.Move(file + ".part", file);
            }
        }
    }

    public class PrintSystemJobInfo : IDisposable
    {
        internal PrintSystemJobInfo(string name, Stream jobStream) { Name = name; JobStream = jobStream; }

        public string Name { get; }

        public Stream JobStream { get; }

        /// <summary>Closes the stream, which writes the job file.</summary>
        public void Commit() => JobStream.Dispose();

        public void Dispose() => JobStream.Dispose();
    }
}
