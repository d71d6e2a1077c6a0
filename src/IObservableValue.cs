/// <summary>
/// Denotes an observable value
/// </summary>
public interface IObservableValue
{
	/// <summary>
	/// Gets the value of the observable object
	/// </summary>
	object Value { get; }

	/// <summary>
	/// Gets a value indicating whether this <see cref="IObservableValue"/>
	/// is changed since it was last checked
	/// </summary>
	bool HasChanged { get; }
}
