/*
 * Holds a diagnostic message sink and DbRowPersistWrapper, a persistable row built from parallel
 * field-name and field-value arrays. The wrapper copies values between an IDbRow and its value
 * array position by position. Load also fills a lookup used by the name indexer, so Load must run
 * before any value can be read by name.
 */
using System.Collections.Generic;


namespace Ralrarix.Database
{
	public class DatabaseDebug
	{
		public static void ShowMessage(string message)
		{
		}
	}

    public class DbRowPersistWrapper : IDbRowPersist
    {
        private string[] _fieldNames;
        private object[] _fieldValues;
        private Kernel.Hashtable<string, object> _hashValue = new Kernel.Hashtable<string, object>();

        /// <summary>
        /// Keeps the given arrays themselves rather than copies, so Load writes the loaded values
        /// into the caller's fieldValues array.
        /// </summary>
        public DbRowPersistWrapper(string[] fieldNames, object[] fieldValues)
        {
            _fieldNames = fieldNames;
            _fieldValues = fieldValues;
        }

        /// <summary>
        /// Copies the lists with ToArray. A null list leaves its array null, and then both Load and
        /// Save return false.
        /// </summary>
        public DbRowPersistWrapper(List<string> fieldNames, List<object> fieldValues)
        {
            if (fieldNames != null)
            {
                _fieldNames = fieldNames.ToArray();
            }
            if (fieldValues != null)
            {
                _fieldValues = fieldValues.ToArray();
            }
        }

        /// <summary>
        /// Reads only from the lookup that Load fills, not from the values given to the
        /// constructor.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                return _hashValue[fieldName];
            }
        } 

        public object GetKeyValue()
        {
            if (_fieldValues.Length > 0)
            {
                return _fieldValues[0];
            }
            return "";
        }

        public bool Load(IDbRow dbRow)
        {
            if (!IsReady())
            {
                return false;
            }

            for (int i = 0; i < _fieldNames.Length; i++)
            {
                _fieldValues[i] = dbRow[_fieldNames[i]];
                _hashValue[_fieldNames[i]] = _fieldValues[i];
            }
            return true;
        }

        public bool Save(IDbRow dbRow)
        {
            if (!IsReady())
            {
                return false;
            }

            for (int i = 0; i < _fieldNames.Length; i++)
            {
                dbRow[_fieldNames[i]] = _fieldValues[i];
            }
            return true;
        }

        private bool IsReady()
        {
            if (_fieldNames == null || _fieldValues == null)
            {
                return false;
            }
            if (_fieldNames.Length != _fieldValues.Length)
            {
                return false;
            }
            return true;
        }
    }
}
