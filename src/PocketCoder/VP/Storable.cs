namespace PocketCoder.VP
{
	/// <summary>
	/// Basic interface for VP storables.
	/// </summary>
	public interface Storable
	{
		/// <summary>
		/// Returns the storage form used to persist this object.
		/// </summary>
		Storage getStorage();
	}
}
