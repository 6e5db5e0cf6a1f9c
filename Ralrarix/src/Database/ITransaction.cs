/*
 * Declares begin, commit and rollback calls, each identifying its transaction by a name string.
 */
namespace Ralrarix.Database
{
    /// <summary>
    /// 数据库事务
    /// </summary>
    public interface ITransaction
    {
        void BeginTransaction(string transactionName);
        void RollbackTransaction(string transactionName);
        void CommitTransaction(string transactionName);
    }


}
