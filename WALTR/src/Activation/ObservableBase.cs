/*
 * Lets subclasses notify bindings of property changes by name; nothing is raised when there are no
 * subscribers.
 */
using System.ComponentModel;

namespace Activation;

public abstract class ObservableBase : INotifyPropertyChanged
{
    protected ObservableBase()
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void RaisePropertyChanged( string propertyName )
    {
        // Copying to a local keeps the null check and the call on the same delegate.
        var handler = PropertyChanged;
        if ( handler == null ) return;

        handler( this, new PropertyChangedEventArgs( propertyName ) );
    }
}
