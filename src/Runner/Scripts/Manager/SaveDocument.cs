/*
 * Holds named save objects as maps from key to int and converts the whole set to and from JSON
 * with System.Text.Json. GetObject creates any name it does not find, so even a read adds an empty
 * object that ToString then writes out.
 */
using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// The save game: saved objects by name, kept as one JSON text.
/// </summary>
public class SaveDocument
{
	private readonly Dictionary<string, Dictionary<string, int>> _objects;

	public SaveDocument(string json = null)
	{
		_objects = string.IsNullOrEmpty(json) ? new Dictionary<string, Dictionary<string, int>>()
			: JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, int>>>(json);
	}

	public SaveObject GetObject(string name)
	{
		Dictionary<string, int> values;
		if (!_objects.TryGetValue(name, out values))
			_objects[name] = values = new Dictionary<string, int>();
		// The SaveObject wraps this same dictionary, so writes through it change the document
		// directly.
		return new SaveObject(values);
	}

	public override string ToString()
	{
		return JsonSerializer.Serialize(_objects);
	}
}
