/*
 * Turns a query into a byte stream of serialised objects. Initialize and InitializeByTemplate
 * start the query on a thread-pool task that buffers the whole result in a MemoryStream. Read
 * blocks on that task and then copies bytes out of the buffer. Initialize only adapts plain SQL
 * and a parameter factory to InitializeByTemplate, which does the work. One of the two must be
 * called before the first Read.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;

namespace Daltetec.Framework.Server.Core.Infrastructure.DataAccess {

    /// <summary>
    /// A read-only stream of the result of a two-statement batch "SELECT COUNT_BIG(*) ...; SELECT cols ...": runs it on its own
    /// connection in the background and serialises, one after the other with a BinaryFormatter, the count (a long) and then
    /// each poco. A reader deserialises the count, then pocos until the end of the stream.
    /// </summary>
    public class AsyncSerializePocoStream : Stream {
        private readonly IDatabaseConnectionsManager _DatabaseConnectionsManager;
        /// <summary>
        /// Null until Initialize or InitializeByTemplate runs, so one of them must precede Read.
        /// </summary>
        private Task<MemoryStream> _Content;

        public AsyncSerializePocoStream(IDatabaseConnectionsManager databaseConnectionsManager) {
            _DatabaseConnectionsManager = databaseConnectionsManager;
        }

        public void Initialize(string sql, CommandType commandType, CommandBehavior commandBehavior, Func<IDatabaseConnection, DbParameter[]> parametersIn,
            Func<DbDataReader, object> pocoCreator, Action<object, object> extendedDataAction, object extendedDataContext) {
            // No filter template is passed and the creator ignores the template argument, so the
            // poco creator sees only the reader.
            InitializeByTemplate(connection => Tuple.Create(sql, parametersIn(connection)), commandType, commandBehavior,
                (reader, template) => pocoCreator(reader), extendedDataAction, extendedDataContext, null);
        }

        /// <param name="extendedDataAction">called with each poco and extendedDataContext before the poco is written</param>
        public void InitializeByTemplate(Func<IDatabaseConnection, Tuple<string, DbParameter[]>> sqlFactory, CommandType commandType, CommandBehavior commandBehavior,
            Func<DbDataReader, object, object> pocoCreator, Action<object, object> extendedDataAction, object extendedDataContext, object filterTemplate) {
            // The task starts at once. Because Read waits for it to finish, the complete result
            // sits in memory before the first byte is returned.
            _Content = Task.Run(() => {
                var content = new MemoryStream();
                var formatter = new BinaryFormatter();
                using (IDatabaseConnection connection = _DatabaseConnectionsManager.CreateConnection()) {
                    // The factory receives the open connection because the parameters are created
                    // through that connection.
                    Tuple<string, DbParameter[]> command = sqlFactory(connection);
                    using (DbDataReader reader = connection.ExecuteReader(command.Item1, commandType, commandBehavior, command.Item2)) {
                        // The count is the first column of the first result set; an empty first
                        // result set writes 0L. Convert.ToInt64 accepts a bigint or any other
                        // numeric column.
                        formatter.Serialize(content, reader.Read() ? Convert.ToInt64(reader.GetValue(0)) : 0L);
                        // NextResult moves past the count set to the rows; any further result sets
                        // are read the same way and their rows appended after the earlier ones.
                        while (reader.NextResult()) {
                            while (reader.Read()) {
                                object poco = pocoCreator(reader, filterTemplate);
                                extendedDataAction?.Invoke(poco, extendedDataContext);
                                formatter.Serialize(content, poco);
                            }
                        }
                    }
                }
                // Rewinds the buffer so the first Read starts at the serialised count.
                content.Position = 0;
                return content;
            });
        }

        public override bool CanRead {
            get { return true; }
        }

        public override bool CanSeek {
            get { return false; }
        }

        public override bool CanWrite {
            get { return false; }
        }

        public override long Length {
            get { throw new NotSupportedException(); }
        }

        public override long Position {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>Waits for the query; an exception of the query is thrown here.</summary>
        public override int Read(byte[] buffer, int offset, int count) {
            // After the first call the finished task returns the same buffer at once, so each Read
            // continues where the previous one stopped and gives 0 at the end; GetResult rethrows
            // the query's own exception, not an AggregateException.
            return _Content.GetAwaiter().GetResult().Read(buffer, offset, count);
        }

        public override void Flush() {
        }

        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotSupportedException();
        }

        public override void SetLength(long value) {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count) {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing) {
            // Only a task that finished successfully has a buffer to free; while the query is
            // running or after it failed, nothing is disposed here.
            if (disposing && _Content != null && _Content.Status == TaskStatus.RanToCompletion) {
                _Content.Result.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
