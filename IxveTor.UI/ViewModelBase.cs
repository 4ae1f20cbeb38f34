namespace IxveTor.UI
{
    /// <summary>
    /// Base class of the view models.
    /// </summary>
    public abstract class ViewModelBase : NotifyPropertyChanged
    {
    }
}
