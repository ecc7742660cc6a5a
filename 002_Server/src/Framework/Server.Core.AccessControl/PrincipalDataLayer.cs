/*
 * Reads a principal's Ps_Id from SYSt_Principal by principal id, opening a new connection from the
 * manager that the service locator supplies on every call.
 */
using System;
using System.Data;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;
using Microsoft.Practices.ServiceLocation;

namespace Daltetec.Framework.Server.Core.AccessControl {

    public interface IPrincipalDataLayer {
        /// <summary>The legacy staff number (Ps_Id) of the principal, null if it has none.</summary>
        int? GetPsId(Guid principalId);
    }

    public class PrincipalDataLayer : IPrincipalDataLayer {
        private readonly IServiceLocator _ServiceLocator;

        public PrincipalDataLayer(IServiceLocator serviceLocator) {
            _ServiceLocator = serviceLocator;
        }

        public int? GetPsId(Guid principalId) {
            var sql = "SELECT [Ps_Id] FROM [dbo].[SYSt_Principal] WHERE [SYSt_Principal_Id] = @SYSt_Principal_Id";
            using (var connection = _ServiceLocator.GetInstance<IDatabaseConnectionsManager>().CreateConnection())
            using (var reader = connection.ExecuteReader(sql, CommandType.Text, CommandBehavior.Default,
                connection.CreateParameter("@SYSt_Principal_Id", () => principalId, DbType.Guid, 16))) {
                // No matching row gives null, just as a row whose Ps_Id is NULL does, so callers
                // cannot tell the two apart; the parameter's value is taken from the delegate when
                // the command runs.
                return reader.Read() ? reader.GetNullableInt32("Ps_Id") : null;
            }
        }
    }
}
