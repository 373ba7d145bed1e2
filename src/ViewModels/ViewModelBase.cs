/*
 * Base for bindable objects. OnPropertyChanged raises PropertyChanged, fills in the caller's
 * member name when none is passed, and does nothing when there are no subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CPU_Benchmark.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
