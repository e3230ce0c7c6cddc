namespace Blues;

/// <summary>
/// Store the last ten values in a ring buffer.
/// Useful for tracking average flare energies in <see cref="ActionStats"/>.
/// </summary>
public class LastTen
{
	private readonly int[] _buffer = new int[10];
	private int _index = 0;
	private int _count = 0;

	public void Add(int value)
	{
		// The index keeps growing, and modulo keeps writes within the ten slots; after ten adds
		// the oldest slot is overwritten.
		_buffer[_index % 10] = value;
		_index++;
		if (_count < 10) _count++;
	}

	/// <summary>
	/// Unrolls the ring buffer and returns values.
	/// </summary>
	public int[] GetVals()
	{
		var result = new int[_count];
		for (int i = 0; i < _count; i++)
		{
			// Gives oldest to newest; e.g. after 12 adds, it reads indices 2..11 modulo 10,
			// starting at slot 2.
			int bufferIndex = (_index - _count + i) % 10;
			result[i] = _buffer[bufferIndex];
		}
		return result;
	}
}
