/*
 * Gives derived view models change notification: SetField writes a value and raises
 * PropertyChanged only when the default equality comparer sees a difference. It returns whether
 * the value changed, so callers can skip follow-up work.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Resin3Calculator.ViewModels
{
    /// <summary>
    /// Lightweight observable base without third-party dependencies.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The caller's property name is filled in automatically unless a name is passed
            // explicitly.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
