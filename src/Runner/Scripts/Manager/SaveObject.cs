using System.Collections.Generic;

/// <summary>
/// Named whole values of one saved object; a missing value reads as 0.
/// </summary>
public class SaveObject
{
	private readonly Dictionary<string, int> _values;

	public SaveObject(Dictionary<string, int> values)
	{
		_values = values;
	}

	public int this[string key]
	{
		get
		{
			int value;
			return _values.TryGetValue(key, out value) ? value : 0;
		}
		set { _values[key] = value; }
	}

	public IEnumerable<string> Keys { get { return _values.Keys; } }
}
