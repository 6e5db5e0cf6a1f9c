/*
 * Adapts an OLE DB connection to IDbSystem. Every SQL text is first rewritten by ConvertSqlFormat,
 * then turned into a command or a data adapter on the shared connection. At most one transaction
 * is held, in a field. While it is open, the commands created here are enlisted in it, and commit
 * or rollback clears it so the next begin starts a new one. All methods lock on the instance, so
 * preparing commands and changing the transaction never interleave.
 */
namespace Ralrarix.Database
{
    using System;
    using System.Data.Common;
    using System.Data.OleDb;

    public class OleDbDbSystem : IDbSystem, ITransaction
    {
        private OleDbConnection connection;
        /// <summary>
        /// Null when no transaction is open.
        /// </summary>
        private OleDbTransaction transaction;

        public OleDbDbSystem(OleDbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Removes square brackets and replaces nvarchar with varchar and datetime with date
        /// anywhere in the text, case-sensitively. For example, "[Age] datetime, [Name]
        /// nvarchar(20)" becomes "Age date, Name varchar(20)".
        /// </summary>
        public string ConvertSqlFormat(string str)
        {
            return str.Replace("[", "").Replace("]", "").Replace("nvarchar", "varchar").Replace("datetime", "date");
        }

        public bool PrepareCommand(string sql, out DbCommand command)
        {
            lock (this)
            {
                sql = ConvertSqlFormat(sql);
                command = new OleDbCommand(sql, this.connection);
                // Enlists the command in the open transaction, if there is one.
                if (this.transaction != null)
                {
                    command.Transaction = this.transaction;
                }
                return true;
            }
        }

        /// <summary>
        /// Builds an adapter and a command builder for the rewritten sql, then sets the insert,
        /// update and delete commands that the builder generates. Exceptions while generating them
        /// are caught and ignored, and the method returns true regardless.
        /// </summary>
        public bool PrepareAdapter(string sql, out DataAdapter adapter, out DbCommandBuilder commandBuilder)
        {
            lock (this)
            {
                sql = ConvertSqlFormat(sql);
                adapter = new OleDbDataAdapter(sql, this.connection);
                commandBuilder = new OleDbCommandBuilder((OleDbDataAdapter) adapter);
                try
                {
                    // When a transaction is open, the select command is recreated with that
                    // transaction before the builder supplies the other commands.
                    if (this.transaction != null)
                    {
                        ((OleDbDataAdapter) adapter).SelectCommand = new OleDbCommand(sql, this.connection, this.transaction);
                        ((OleDbDataAdapter) adapter).InsertCommand = new OleDbCommand(sql, this.connection, this.transaction);
                        ((OleDbDataAdapter) adapter).UpdateCommand = new OleDbCommand(sql, this.connection, this.transaction);
                        ((OleDbDataAdapter) adapter).DeleteCommand = new OleDbCommand(sql, this.connection, this.transaction);
                        ((OleDbDataAdapter) adapter).InsertCommand = (OleDbCommand) commandBuilder.GetInsertCommand();
                        ((OleDbDataAdapter) adapter).UpdateCommand = (OleDbCommand) commandBuilder.GetUpdateCommand();
                        ((OleDbDataAdapter) adapter).DeleteCommand = (OleDbCommand) commandBuilder.GetDeleteCommand();
                    }
                    else
                    {
                        ((OleDbDataAdapter) adapter).InsertCommand = (OleDbCommand) commandBuilder.GetInsertCommand();
                        ((OleDbDataAdapter) adapter).UpdateCommand = (OleDbCommand) commandBuilder.GetUpdateCommand();
                        ((OleDbDataAdapter) adapter).DeleteCommand = (OleDbCommand) commandBuilder.GetDeleteCommand();
                    }
                }
                catch (Exception)
                {
                }
                return true;
            }
        }

        /// <summary>
        /// The name is ignored. If a transaction is already open the call does nothing, so begins
        /// never nest.
        /// </summary>
        public void BeginTransaction(string transactionName)
        {
            lock (this)
            {
                if (this.transaction == null)
                {
                    this.transaction = this.connection.BeginTransaction();
                }
            }
        }

        /// <summary>
        /// Commit and rollback do nothing when no transaction is open.
        /// </summary>
        public void CommitTransaction(string transactionName)
        {
            lock (this)
            {
                if (this.transaction != null)
                {
                    this.transaction.Commit();
                    this.transaction = null;
                }
            }
        }

        public void RollbackTransaction(string transactionName)
        {
            lock (this)
            {
                if (this.transaction != null)
                {
                    this.transaction.Rollback();
                    this.transaction = null;
                }
            }
        }
    }
}
