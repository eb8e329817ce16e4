/*
 * Keeps per-property validation messages for a bindable object and reports them through
 * INotifyDataErrorInfo. Subclasses fill or prune Errors inside ValidateProperty, then call
 * RaiseErrorsChanged so bound views ask GetErrors again; HasErrors just reflects whether Errors
 * holds any key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// View model with bindable properties and validation errors; each subclass fills Errors in
    /// ValidateProperty.
    /// </summary>
    public abstract class BindableViewModel : BindableObject, INotifyDataErrorInfo
    {
        public Dictionary<string, List<string>> Errors { get; } = new Dictionary<string, List<string>>();

        bool isValid;
        public bool IsValid
        {
            get { return isValid; }
            // Raises a change on every set, even when the value is unchanged; BindableObject fills
            // in the name IsValid.
            protected set
            {
                isValid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Any key counts, even one whose list is empty.
        /// </summary>
        public bool HasErrors => Errors.Any();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name returns an empty sequence, so errors for the whole object are never
            // reported.
            if (propertyName != null && Errors.TryGetValue(propertyName, out var errors))
            {
                return errors;
            }
            return Enumerable.Empty<string>();
        }

        public abstract void ValidateProperty([CallerMemberName] string propertyName = null);

        protected void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
