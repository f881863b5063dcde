/*
 * Wraps the generated resource class so that one shared instance, Current, serves localized
 * strings and switches culture. ChangeCulture sets the static Culture that GetString reads, then
 * raises PropertyChanged for "Resources" so that bindings through Current.Resources read their
 * values again.
 */
using System.Globalization;

namespace SYMETROCustomControls;

public class ResourceService : System.ComponentModel.INotifyPropertyChanged
{
    private readonly SYMETROCustomControls.Properties.Resources _resources;

    public ResourceService()
    {
        _resources = new SYMETROCustomControls.Properties.Resources();
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(string name)
    {
        if (this.PropertyChanged == null)
        {
            return;
        }

        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }

    private static readonly ResourceService _current = new();

    public static ResourceService Current => _current;

    public SYMETROCustomControls.Properties.Resources Resources => _resources;

    public string GetString(string key)
    {
        // ResourceManager returns null when the key is not found in any culture it can fall back
        // to.
        return SYMETROCustomControls.Properties.Resources.ResourceManager.GetString(key, SYMETROCustomControls.Properties.Resources.Culture);
    }

    public void ChangeCulture(string name)
    {
        // An unknown name throws CultureNotFoundException before Culture is assigned, so nothing
        // changes and no notification is raised.
        SYMETROCustomControls.Properties.Resources.Culture = CultureInfo.GetCultureInfo(name);
        this.OnPropertyChanged("Resources");
    }
}
