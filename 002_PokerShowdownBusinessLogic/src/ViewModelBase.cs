/*
 * Supplies a value-and-description pair for view modes and an abstract base for view models that
 * raises PropertyChanged on request, with a debug-only helper that looks a property name up on the
 * instance.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace PokerShowdown_BusinessLogic
{
    public class ViewMode
    {
        public ViewMode(int value, string description)
        {
            this.Value = value;
            this.Description = description;
        }

        public int Value { get; set; }
        public string Description { get; set; }
    }

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private string displayName;
        public string DisplayName
        {
            get
            {
                return (this.displayName);
            }
            set
            {
                // The setter raises no PropertyChanged event; a subclass must call
                // OnPropertyChanged itself if changes to DisplayName should be announced.
                this.displayName = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, so this check keeps the call from
            // throwing.
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Conditional("DEBUG") drops every call to this method from builds where DEBUG is not
        /// defined; the TypeDescriptor lookup searches this instance's properties by name.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                String message = "Invalid property name: " + propertyName;
            }
        }

    }
}
