/*
 * Typed value with a readable actual value, a settable pending value, a state and change
 * notifications.
 */
using System.ComponentModel;

namespace BelveTor.Model.Values
{
    public interface IDataValue<T> : INotifyPropertyChanged
    {
        DataValueState DataValueState { get; }
        T ActualValue { get; }
        T PendingValue { get; set; }
    }
}
