/// <summary>
/// Denotes a Component that can be bound to a source of runtime data
/// </summary>
public interface IDataBindingComponent
{
	/// <summary>
	/// Gets a value indicating whether this data bind is bound
	/// </summary>
	bool IsBound { get; }
	
	/// <summary>
	/// Bind the component to the data source. Data synchronization will begin
	/// immediately once this method is called
	/// </summary>
	void Bind();
	
	/// <summary>
	/// Unbind the component from the data source. Data synchronization will no
	/// longer be performed
	/// </summary>
	void Unbind();
}
