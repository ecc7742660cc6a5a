/*
 * Polls a query on a timer and reports changes. Start schedules Poll at once and then at every
 * interval on thread-pool threads. Each Poll opens a new connection, maps the rows with the
 * subclass's Fill, serialises them with BinaryFormatter and compares the bytes with those of the
 * last reported run. Changed is raised on the timer thread with the new list. Rows that cannot be
 * serialised make every poll fail and get logged, so Changed never fires.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Microsoft.Practices.ServiceLocation;

namespace Daltetec.Framework.Server.Core.Infrastructure.DataAccess {

    /// <summary>
    /// Watches the rows of a query: once started, it runs Sql at each interval and raises Changed with the rows
    /// whenever they differ from those of the run before (the first run counts as a change).
    /// </summary>
    public abstract class WatcherBase<T> : IDisposable {
        private readonly IServiceLocator _ServiceLocator;
        private readonly object _Lock = new object();
        private Timer _Timer;
        /// <summary>
        /// Serialised rows of the last reported run; null until the first successful poll, which
        /// therefore always counts as a change.
        /// </summary>
        private byte[] _Last;

        protected WatcherBase(IServiceLocator serviceLocator) {
            _ServiceLocator = serviceLocator;
        }

        public event Action<List<T>> Changed;

        protected abstract string Sql { get; }

        protected abstract IEnumerable<T> Fill(DbDataReader dbDataReader);

        public void Start(TimeSpan interval) {
            // A due time of zero starts the first poll immediately, not after one interval.
            _Timer = new Timer(state => Poll(), null, TimeSpan.Zero, interval);
        }

        public void Dispose() {
            if (_Timer != null) {
                _Timer.Dispose();
            }
        }

        private void Poll() {
            // A tick that arrives while a poll is still running is dropped, not queued, so polls
            // never overlap and a slow query simply thins out the runs.
            if (!Monitor.TryEnter(_Lock)) {
                return;
            }
            try {
                List<T> rows;
                using (IDatabaseConnection connection = _ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
                using (DbDataReader reader = connection.ExecuteReader(Sql, CommandType.Text)) {
                    rows = Fill(reader).ToList();
                }
                var content = new MemoryStream();
                new BinaryFormatter().Serialize(content, rows);
                byte[] current = content.ToArray();
                // The comparison is byte-wise, so the same rows in a different order also count as
                // a change.
                if (_Last == null || !_Last.SequenceEqual(current)) {
                    _Last = current;
                    Changed?.Invoke(rows);
                }
            } catch (Exception ex) {
                // Any failure is logged and leaves _Last unchanged, so the next successful poll
                // compares against the last reported rows.
                LoggingHelper.Write(TraceEventType.Error, ex);
            } finally {
                Monitor.Exit(_Lock);
            }
        }
    }
}
