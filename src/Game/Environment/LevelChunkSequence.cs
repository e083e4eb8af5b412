/*
 * Asset describing a level chunk sequence as an ordered list of blocks. Each block carries a
 * chance, repetition and distance limits, and a list of chunk prefabs, each with its own random
 * weight in the 0 to 1 range. The types only hold inspector-edited data and expose it through
 * read-only properties.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelChunkSequence : ScriptableObject {
	
	/// <summary>
	/// One candidate chunk for a block: a prefab paired with a weight that the inspector limits to
	/// the 0 to 1 range.
	/// </summary>
	[System.Serializable]
	public class BlockChunk {
		
		[SerializeField]
		private LevelChunk _prefab;

		[SerializeField]
		[Range(0f, 1f)]
		private float _randomWeight = 1f;
		
		public LevelChunk Prefab {
            get {
                return _prefab;
            }
        }
		
		public float RandomWeight {
			get {
				return _randomWeight;
			}
		}
	}
	
	/// <summary>
	/// Named group of candidate chunks together with its chance in 0 to 1, repetition counts in 0
	/// to 100 and distances in 0 to 10000, all set in the inspector.
	/// </summary>
	[System.Serializable]
	public class Block {
		
		[SerializeField]
		private string _name;

		[SerializeField]
		[Range(0f, 1f)]
		private float _chance = 0f;

		[SerializeField]
		[Range(0, 100)]
		private int _minRepetitions;
		[SerializeField]
		[Range(0, 100)]
		private int _maxRepetitions;

		[SerializeField]
		[Range(0, 10000)]
		private float _minDistance;
		[SerializeField]
		[Range(0, 10000)]
		private float _maxDistance;

		/// <summary>
		/// Candidate chunks for this block; the list is returned as is, so callers share the
		/// serialized instance.
		/// </summary>
		[SerializeField]
		private List<BlockChunk> _chunks;
		
		public List<BlockChunk> Chunks {
            get {
                return _chunks;
            }
        }
		
		public float MinDistance {
			get {
				return _minDistance;
			}
		}
		
		public float MaxDistance {
			get {
				return _maxDistance;
			}
		}
		
		public int MinRepetitions {
			get {
				return _minRepetitions;
			}
		}
		
		public int MaxRepetitions {
			get {
				return _maxRepetitions;
			}
		}

		public float Chance {
			get {
				return _chance;
			}
		}
		
	}
	
	public List<Block> Blocks {
        get {
            return _blocks;
        }
    }
	
	[SerializeField]
	private List<Block> _blocks;
}
