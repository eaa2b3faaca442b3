// Stand-in for Microsoft.UI.Xaml.DependencyObject (XAML object with property values and change callbacks).
namespace Microsoft.UI.Xaml;

public class DependencyObject
{
    readonly Dictionary<DependencyProperty, object> _values = new();
    readonly Dictionary<long, (DependencyProperty Property, DependencyPropertyChangedCallback Callback)> _callbacks = new();
    long _nextToken;

    public object GetValue(DependencyProperty dp)
        => _values.TryGetValue(dp, out var value) ? value : dp.DefaultValue;

    /// <summary>Stores the value and, when it differs from the old one, runs the property's callbacks.</summary>
    public void SetValue(DependencyProperty dp, object value)
    {
        if (Equals(GetValue(dp), value))
            return;
        _values[dp] = value;
        foreach (var (property, callback) in _callbacks.Values.ToList())
            if (property == dp)
                callback(this, dp);
    }

    public long RegisterPropertyChangedCallback(DependencyProperty dp, DependencyPropertyChangedCallback callback)
    {
        var token = ++_nextToken;
        _callbacks[token] = (dp, callback);
        return token;
    }
}
