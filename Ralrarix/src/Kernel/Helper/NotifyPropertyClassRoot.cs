/*
 * Base for bindable objects that raises PropertyChanged and records which property names were
 * reported, so callers can later collect either the changed properties or all public ones with
 * current values. LockNotify and UnlockNotify bracket updates that should neither raise events nor
 * count as modifications.
 */
using System.ComponentModel;
using System.Reflection;

namespace Ralrarix.Kernel.Helper
{
    public class NotifyPropertyClassRoot : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal void LockNotify()
        {
            this.IsLockNotify = true;
        }

        internal void UnlockNotify()
        {
            this.IsLockNotify = false;
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            // While locked, the change is also left out of the modified set, not just the event.
            if (this.IsLockNotify)
                return;

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            this.SetModifiedProperty(propertyName);
        }
        private void SetModifiedProperty(string propertyName)
        {
            if (this.modifiedProperties == null)
            {
                this.modifiedProperties = new Hashtable<string, object>();
            }
            // Only the key matters; repeated notifications for one property overwrite the same
            // entry.
            this.modifiedProperties[propertyName] = "1";
        }
        public Hashtable<string, object> EnumModifiedProperties()
        {
            Hashtable<string, object> retValue = new Hashtable<string, object>();
            if (this.modifiedProperties != null)
            {
                foreach (string property in this.modifiedProperties.Keys)
                {
                    // Values are read now, not at notification time, so the latest value is
                    // returned.
                    retValue[property] = DataSourceHelper.GetPropertyValue(this, property);
                }
            }
            return retValue;
        }
        public Hashtable<string, object> EnumAllProperties()
        {
            // Covers every public property reflection finds, notified or not.
            PropertyInfo[] propperties = this.GetType().GetProperties();
            Hashtable<string, object> retValue = new Hashtable<string, object>();
            if (propperties != null)
            {
                foreach (var propperty in propperties)
                {
                    retValue[propperty.Name] = propperty.GetValue(this, null);
                }
            }
            return retValue;
        }
        private Hashtable<string, object> modifiedProperties;
        private bool IsLockNotify;
    }
}
