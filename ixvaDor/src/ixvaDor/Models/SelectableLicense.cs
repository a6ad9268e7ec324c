/*
 * Wraps a license as a checkable list entry. Setting IsChecked raises PropertyChanged for
 * IsChecked every time, even when the value does not change, while the other properties raise no
 * notifications.
 */
using System.ComponentModel;
using Calsaria.WyBus;

namespace ixvaDor.Models;

public class SelectableLicense : INotifyPropertyChanged
{
    private bool _isChecked;
    public string DisplayText { get; set; }
    public CalsariaLicense License { get; set; }
    public string EntryName { get; set; }

    public bool IsEnabled { get; set; } = true;

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            OnPropertyChanged("IsChecked");
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
