/*
 * Timings live in a Session held in an AsyncLocal, so awaits and tasks started after Start in the
 * same flow add to the same session, while concurrent requests keep their own. Each Step adds an
 * Entry in start order and raises the session depth. The entry's Dispose records the duration and
 * lowers the depth again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;

namespace uServe.Utils
{
    /// <summary>
    /// Step timer for one request (or start-up): Start() opens a session for the current async flow,
    /// Step(name) times a block until disposed (steps nest), Print() logs the timings and ends the
    /// session. Everything is a no-op while Disabled (the default); Step then returns an empty disposable.
    /// </summary>
    public static class Profiler
    {
        private sealed class Session
        {
            public readonly Stopwatch Clock = Stopwatch.StartNew();
            public readonly List<Entry> Entries = new List<Entry>();
            public int Depth;
        }

        private sealed class Entry : IDisposable
        {
            public Session Session;
            public string Name;
            public int Depth;
            public long StartMs;
            public long Ms = -1;

            public void Dispose()
            {
                if (Session == null) return;
                lock (Session)
                {
                    // A second Dispose returns here, so Depth is lowered only once per step.
                    if (Ms >= 0) return;
                    Ms = Session.Clock.ElapsedMilliseconds - StartMs;
                    Session.Depth--;
                }
            }
        }

        private sealed class Nothing : IDisposable { public void Dispose() { } }

        private static readonly IDisposable nothing = new Nothing();
        private static readonly AsyncLocal<Session> current = new AsyncLocal<Session>();

        public static bool Disabled { get; set; } = true;

        public static void Start()
        {
            // Calling Start again replaces the flow's session; with Disabled set it clears the
            // slot, so later Steps return the shared no-op.
            current.Value = Disabled ? null : new Session();
        }

        public static IDisposable Step(string name)
        {
            var session = current.Value;
            if (Disabled || session == null) return nothing;
            lock (session)
            {
                // Depth++ hands out the current level and then raises it, so a Step started inside
                // a still open step gets one more level.
                var entry = new Entry { Session = session, Name = name, Depth = session.Depth++, StartMs = session.Clock.ElapsedMilliseconds };
                session.Entries.Add(entry);
                return entry;
            }
        }

        public static IDisposable Step(HttpListenerRequest request)
        {
            // AbsolutePath leaves out the query string, e.g. "GET /v1/orders".
            return Step(request == null ? "request" : $"{request.HttpMethod} {request.Url?.AbsolutePath}");
        }

        public static void Print()
        {
            var session = current.Value;
            // The slot is cleared before the Disabled check, so Print always ends the flow's
            // session.
            current.Value = null;
            if (Disabled || session == null) return;
            var text = new StringBuilder();
            lock (session)
            {
                text.Append($"Profiler: {session.Clock.ElapsedMilliseconds}ms total");
                // Each entry is indented 2 + 2×Depth spaces, e.g. a step at depth 1 gets 4; a step
                // never disposed shows "(open)".
                foreach (var e in session.Entries)
                    text.Append('\n').Append(' ', 2 + e.Depth * 2).Append(e.Name).Append(": ")
                        .Append(e.Ms >= 0 ? e.Ms + "ms" : "(open)");
            }
            Logger.Info(text.ToString());
        }
    }
}
