/*
 * Defines the database contracts: an IDbSystem that prepares commands and adapters, table access
 * keyed by raw SQL, a string key or an integer key, and a reader that runs one query and then
 * yields rows. Every operation reports success as a bool, and rows pass in and out through
 * IDbRowPersist.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Ralrarix.Database
{
	public interface IDbSystem : ITransaction
	{
		/// <summary>
		/// The command is an out parameter, so the method must assign it even when it returns
		/// false; callers should check the return value before using it.
		/// </summary>
		bool PrepareCommand(string sql, out DbCommand command);
		bool PrepareAdapter(string sql, out DataAdapter adapter, out DbCommandBuilder commandBuilder);
	}


	/// <summary>
	/// only provide some common db specify intends..
	///  validate fully!
	/// use the like key words to define...
	/// </summary>
	public interface IDbTableCommon
	{
		bool LoadRow(string sql, IDbRowPersist dbRowPersist);

		bool ModifyRow(string sql, IDbRowPersist dbRowPersist);

		/// <summary>
		/// Takes no SQL or key, so the row to insert is fully described by the IDbRowPersist
		/// object.
		/// </summary>
		bool AddRow(IDbRowPersist dbRowPersist);

		bool RemoveRow(string sql);
	}

	public interface IDbTableKey
	{
		string TableName
		{
			get;
		}

		/// <summary>
		/// make sure the index is integer!
		/// </summary>
		string KeyField
		{
			get;
		}

		/// <summary>
		/// use the key field to query
		///  error flag was set when error occurs...
		/// </summary>
		bool IsExist(object keyValue);
	}

	/// <summary>
	/// it's not need for the user...
	/// </summary>
	public interface IDbTableStringKey : IDbTableKey
	{
		bool LoadRow(string key, IDbRowPersist dbRowPersist);

		bool ModifyRow(string key, IDbRowPersist dbRowPersist);

		bool AddRow(IDbRowPersist dbRowPersist);

		/// <summary>
		/// Only the string-key table has a bulk insert; the int-key and SQL-based contracts add one
		/// row at a time.
		/// </summary>
		bool AddRows(List<IDbRowPersist> dbRowPersists);

		bool RemoveRow(string key);
	}

	public interface IDbTableIntKey : IDbTableKey
	{
		bool LoadRow(int key, IDbRowPersist dbRowPersist);

		bool ModifyRow(int key, IDbRowPersist dbRowPersist);

		bool AddRow(IDbRowPersist dbRowPersist);

		bool RemoveRow(int key);
	}

	/// <summary>
	/// Query must run before NextRow has anything to read, and Close ends that run.
	/// </summary>
	public interface IDbTableReader
	{
		/// <summary>
		/// any length row possible
		/// </summary>
		/// <param name="sqlSelect"></param>
		bool Query(string sqlSelect);

		/// <summary>
		/// get the next if possible
		/// </summary>
		/// <param name="dbRowPersist"></param>
		bool NextRow(IDbRowPersist dbRowPersist);

		/// <summary>
		/// close this possible
		/// </summary>
		void Close();
	}
}
