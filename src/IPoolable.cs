/// <summary>
/// Allows components attached to the gameObject to indicate that
/// the object is returning to a pool, etc so that anything that
/// references the object should just drop its reference and request
/// a new object.
/// </summary>
public interface IPoolable
{
	
	/// <summary>
	/// This method is called by the object pool when the pool is 
	/// done with the object
	/// </summary>
	void Release();
	
}
