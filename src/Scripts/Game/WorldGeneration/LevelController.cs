/*
 * Builds an endless level as a tree of chunk instances placed at each other's connectors. Each
 * frame it finds the chunk that contains the player, adds children ahead within the look-ahead
 * distance and deletes ancestors behind past the look-behind distance. New prefabs come from one
 * of three places: an ordered list of sequences made of blocks, a random flying list in flying
 * mode, or a cycle over every prefab. Within a block, the pick is a weighted random choice damped
 * by recent history. Instances come from a shared GameObjectPool that is prepared in Start, so
 * Start must run before Update and before any insert call.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class LevelController : MonoBehaviour
{
    /// <summary>
    /// Length of the recent-pick queue used for bias; at 0 the queue is always emptied, so every
    /// bias stays 1.
    /// </summary>
    [SerializeField]
    [Range(0, 10)]
    private int _randomBiasHistory = 4;

    [SerializeField]
    private LevelChunk _initialChunkInstance;

    [SerializeField]
    private LevelChunk _emptyChunkPrefab;

    [SerializeField]
    private LevelChunk _landZoneChunkPrefab;

    [SerializeField]
    private List<LevelChunk> _flyingChunksPrefabs;
    
    /// <summary>
    /// Walked in order; the first one is treated as the tutorial and can be skipped.
    /// </summary>
    [SerializeField]
    private List<LevelChunkSequence> _chunkSequences;
    private IEnumerator<LevelChunkSequence> _chunkSequenceEnumerator;
    private IEnumerator<LevelChunkSequence.Block> _chunkSequenceBlockEnumerator;
    /// <summary>
    /// Distance still left before the current block ends; it is reduced by the longest child added
    /// at each expansion.
    /// </summary>
    private float _chunkSequenceBlockDistance;
    /// <summary>
    /// Expansions still left before the current block ends, used when the block sets a repetition
    /// range.
    /// </summary>
    private int _chunkSequenceBlockRepetitions;
    
    [SerializeField]
    [Range(0, 1000)]
    private float _lookAheadDistance;

    [SerializeField]
    [Range(0, 1000)]
    private float _lookBehindDistance;

    [SerializeField]
    private Transform _playerTransform;

    [SerializeField]
    private MovementController _movementController;

    [SerializeField]
    private List<PoolPrepareEntry> _initialPool;

    [SerializeField]
    private bool _debugDraw = false;

    /// <summary>
    /// This and _sequenceAllChunks are cleared in Awake, so their serialized values never reach
    /// Start.
    /// </summary>
    [SerializeField]
    private bool _forceSkipFirstSequence = false;

    [SerializeField]
    private bool _sequenceAllChunks = false;
    /// <summary>
    /// Only created when _sequenceAllChunks is set; it cycles every prefab in turn and restarts
    /// when used up.
    /// </summary>
    private IEnumerator<LevelChunk> _allChunks;

    /// <summary>
    /// Node in the chunk tree that contains the player; ahead and behind are measured from here.
    /// </summary>
    private Chunk _currentChunk = null;
    /// <summary>
    /// First chunk expanded after the sequence enumerator leaves the first sequence; reaching one
    /// of its children marks the tutorial done.
    /// </summary>
    private Chunk _lastTutorialChunk = null;
    
    private IUnityObjectManager _objManager;
    private GameObjectPool _chunkObjectPool;

    /// <summary>
    /// Parallel scratch lists reused by GetRandomSequencePrefab; index i of the bias list belongs
    /// to index i here.
    /// </summary>
    private List<LevelChunkSequence.BlockChunk> _tempBlocksChunks = new List<LevelChunkSequence.BlockChunk>();
    private List<float> _tempBlocksChunksRandomBias = new List<float>();
    /// <summary>
    /// Recent picks, oldest at the front, trimmed to _randomBiasHistory entries.
    /// </summary>
    private Queue<LevelChunk> _lastChosenPrefabs = new Queue<LevelChunk>();

    public string CurrentChunkId
    {
        get { return _currentChunk.LevelChunk.name; }
    }

    public Vector3 GetCurrentChunkPosition()
    {
        return _currentChunk.LevelChunk.transform.position;
    }

    /// <summary>
    /// Returns the current chunk first, then its descendants depth first, each child followed by
    /// its own subtree.
    /// </summary>
    public List<LevelChunk> NextVisibleChunks()
    {
        List<LevelChunk> chunks = new List<LevelChunk>();

        chunks.Add(_currentChunk.LevelChunk);
        _currentChunk.RecurseChildren(chunk => chunks.Add(chunk.LevelChunk));

        return chunks;
    }

    /// <summary>
    /// Splices an empty chunk after the current chunk on each connector and returns a point that
    /// lies _lookBehindDistance forward of the first new chunk.
    /// </summary>
    public Vector3 InsertEmptyChunk()
    {
        _currentChunk.InsertChunk(_emptyChunkPrefab);
        return _currentChunk.Children[0].LevelChunk.transform.position + Vector3.forward * _lookBehindDistance;
    }

    /// <summary>
    /// Splices the land zone chunk after the current chunk on each connector; the prefab must have
    /// exactly one connector.
    /// </summary>
    public void InsertLandZoneChunk()
    {
        _currentChunk.InsertChunk(_landZoneChunkPrefab);
    }

    public bool FlyingMode { get; set; }

    /// <summary>
    /// Forces both debug toggles off so that serialized values cannot turn them on.
    /// </summary>
    void Awake()
    {
        _forceSkipFirstSequence = false;
        _sequenceAllChunks = false;
    }

    /// <summary>
    /// Warms the pool with every distinct prefab, skipping the first sequence's prefabs when that
    /// sequence will be skipped, then the extra entries of _initialPool.
    /// </summary>
    void Start()
    {
        _chunkObjectPool = new GameObjectPool(this.gameObject, unscaledTime: true);


        foreach (var prefab in CollectAllChunksPrefabs(SkipFirstSequence))
        {
            _chunkObjectPool.PreparePool(prefab.gameObject);
        }

        _chunkObjectPool.PreparePool(_initialPool);


        _objManager = _chunkObjectPool;

        // The scene's starting chunk becomes the root; with no prefab it is hidden instead of
        // destroyed when deleted.
        _currentChunk = new Chunk(null, _initialChunkInstance.gameObject, _objManager);
        _chunkSequenceEnumerator = _chunkSequences.GetEnumerator();

        // Enters the first sequence, and the second one too when the tutorial is skipped, before
        // taking the first block that passes its chance roll.
        MoveNextChunkSequence();
        if (SkipFirstSequence)
        {
            MoveNextChunkSequence();
        }

        MoveNextChunkSequenceBlock();

        if (_sequenceAllChunks)
        {
            _allChunks = CollectAllChunksPrefabs(SkipFirstSequence).GetEnumerator();
        }
    }

    /// <summary>
    /// True when forced, or when the app instance exists and the player profile says the tutorial
    /// is done.
    /// </summary>
    public bool SkipFirstSequence 
    {
        get
        {
            if (_forceSkipFirstSequence)
            {
                return true;
            }

            return RunnerApp.Instance != null && RunnerApp.Instance.PlayerProfile.TutorialDone;
        } 
    }

    /// <summary>
    /// Chunks are updated before the pool processes its pending work in the same frame.
    /// </summary>
    void Update()
    {
        UpdateChunks();

        _chunkObjectPool.Process();
    }

    void OnDestroy()
    {
        if (_currentChunk != null)
        {
            // Deletes the whole tree from its root, since the current chunk may be deep inside it.
            _currentChunk.FindRoot().Delete();
        }
        _chunkObjectPool.Dispose();
    }

    /// <summary>
    /// Draws ancestors in dim green, descendants in white, the current chunk in green, and the
    /// look-ahead and look-behind ranges as frustums from the player.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!_debugDraw)
        {
            return;
        }
        if (_currentChunk == null)
        {
            return;
        }

        Gizmos.color = Color.gray * Color.green;
        _currentChunk.RecurseParents(c =>
        {
            Gizmos.matrix = c.LevelChunk.transform.localToWorldMatrix;
            Gizmos.DrawWireCube(c.LevelChunk.LocalBounds.center, c.LevelChunk.LocalBounds.size);
        });
        
        Gizmos.color = Color.white;
        _currentChunk.RecurseChildren(c =>
        {
            Gizmos.matrix = c.LevelChunk.transform.localToWorldMatrix;
            Gizmos.DrawWireCube(c.LevelChunk.LocalBounds.center, c.LevelChunk.LocalBounds.size);
        });

        Bounds bounds = _currentChunk.LevelChunk.LocalBounds;
        Gizmos.color = Color.green;
        Gizmos.matrix = _currentChunk.LevelChunk.transform.localToWorldMatrix;
        Gizmos.DrawWireCube(bounds.center, bounds.size);

        Gizmos.color = Color.green * Color.gray;
        Gizmos.matrix = _playerTransform.localToWorldMatrix;
        Gizmos.DrawFrustum(Vector3.zero, 45.0f, _lookAheadDistance, 0.0f, 2.0f);

        // Turns the frustum 180 degrees about Y so the look-behind range points backwards.
        Gizmos.matrix = Matrix4x4.TRS(
            _playerTransform.position, _playerTransform.rotation * Quaternion.Euler(0.0f, 180.0f, 0.0f), Vector3.one
        );
        Gizmos.DrawFrustum(Vector3.zero, 45.0f, _lookBehindDistance, 0.0f, 2.0f);
    }

    /// <summary>
    /// Finds the chunk containing the player, then grows the tree ahead and trims it behind.
    /// </summary>
    void UpdateChunks()
    {
        Vector3 playerPos = _playerTransform.position;
        Chunk playerChunk = _currentChunk;

        // Checks descendants and ancestors; the last chunk whose bounds contain the player wins,
        // and if none does the current chunk stays.
        _currentChunk.RecurseAll(chunk => 
        {
            Vector3 chunkPos = chunk.LevelChunk.transform.InverseTransformPoint(playerPos);
            // The player's height is replaced by the bounds centre so only the horizontal position
            // decides.
            chunkPos.y = chunk.LevelChunk.LocalBounds.center.y;
            if (chunk.LevelChunk.LocalBounds.Contains(chunkPos))
            {
                playerChunk = chunk;
            }
        });
        _currentChunk = playerChunk;
        // Leaving the last tutorial chunk into one of its children marks the tutorial done in the
        // profile.
        if (_lastTutorialChunk != null && _currentChunk.Parent == _lastTutorialChunk && RunnerApp.Instance != null)
        {
            RunnerApp.Instance.PlayerProfile.TutorialDone = true;
        }
        
        // World Z of the chunk's minimum bound edge; the code takes it as the chunk's end.
        float currentChunkAbsoluteEnd = _currentChunk.LevelChunk.transform.position.z + _currentChunk.LevelChunk.LocalBounds.min.z;
        float distToCurrentChunkEnd = Mathf.Abs(playerPos.z - currentChunkAbsoluteEnd);

        // Starts ahead at the chunk's Distance minus the part already covered, e.g. a Distance of
        // 30 with 10 left gives 20 before the children.
        ExpandChunks(_currentChunk, _currentChunk.LevelChunk.Distance - distToCurrentChunkEnd);
        // Behind uses the opposite sign; each step up to a parent adds the child's Distance.
        ClearChunks(_currentChunk, null, distToCurrentChunkEnd - _currentChunk.LevelChunk.Distance);
    }

    /// <summary>
    /// Grows the subtree while the accumulated distance stays within look-ahead; the current chunk
    /// is always expanded whatever its distance.
    /// </summary>
    void ExpandChunks(Chunk chunk, float distance)
    {
        // Children of a chunk that is too far are not visited either, so expansion stops along
        // that branch.
        if (distance > _lookAheadDistance && chunk != _currentChunk)
        {
            return;
        }

        if (chunk.ExpandChildren(GetSequenceChunkPrefab))
        {
            // The sequence advances once per expansion, by the longest child, even when there are
            // several connectors.
            float longestChunk = 0.0f;
            foreach (var childChunk in chunk.Children)
            {
                if (childChunk.LevelChunk.Distance > longestChunk)
                {
                    longestChunk = childChunk.LevelChunk.Distance;
                }
            }
            AdvanceChunkSequence(longestChunk);
            // Records the first expansion that happens after the sequence has moved past the first
            // one, but only when the tutorial is being played.
            if (_lastTutorialChunk == null && !SkipFirstSequence && _chunkSequenceEnumerator.Current != _chunkSequences[0])
            {
                _lastTutorialChunk = chunk.Children[0];
            }
        }

        // Already expanded chunks are still walked so deeper chunks can expand as the player
        // moves.
        if (chunk.Children != null)
        {
            foreach (var childChunk in chunk.Children)
            {
                ExpandChunks(childChunk, distance + childChunk.LevelChunk.Distance);
            }
        }
    }

    /// <summary>
    /// Walks up to the root first, then on the way back deletes each ancestor beyond look-behind
    /// while keeping the child on the path to the player.
    /// </summary>
    void ClearChunks(Chunk chunk, Chunk child, float distance)
    {
        if (chunk.Parent != null)
        {
            ClearChunks(chunk.Parent, chunk, distance + chunk.LevelChunk.Distance);
        }

        // The kept child is detached from its parent, so it becomes the new root.
        if (distance > _lookBehindDistance && chunk != _currentChunk)
        {
            chunk.Delete(child);
        }
    }
    
    /// <summary>
    /// Yields the fixed prefabs, then every block chunk prefab in sequence order; the flag works as
    /// a one-time skip of the first sequence and may yield duplicates.
    /// </summary>
    IEnumerable<LevelChunk> EnumerateAllChunksPrefabs(bool skipFirstSequence = false)
    {
        yield return _emptyChunkPrefab;
        yield return _landZoneChunkPrefab;
        foreach (var flyChunk in _flyingChunksPrefabs)
        {
            yield return flyChunk;
        }

        foreach (var sequence in _chunkSequences)
        {
            if (skipFirstSequence)
            {
                skipFirstSequence = false;
                continue;
            }

            foreach (var sequenceBlock in sequence.Blocks)
            {
                foreach (var chunkBlock in sequenceBlock.Chunks)
                {
                    yield return chunkBlock.Prefab;
                }
            }
        }
    }

    /// <summary>
    /// The HashSet removes the duplicates, so each prefab is prepared or cycled once.
    /// </summary>
    HashSet<LevelChunk> CollectAllChunksPrefabs(bool skipFirstSequence = false)
    {
        HashSet<LevelChunk> result = new HashSet<LevelChunk>();
        result.UnionWith(EnumerateAllChunksPrefabs(skipFirstSequence));
        return result;
    }

    /// <summary>
    /// Uses up the current block by one repetition or by the distance added, and moves on when it
    /// runs out.
    /// </summary>
    void AdvanceChunkSequence(float distance)
    {
        // Can't do special sequences in flying mode
        if (_sequenceAllChunks || FlyingMode)
        {
            return;
        }

        // Throws on inverted ranges in the block.
        var block = _chunkSequenceBlockEnumerator.Current;

        if (block.MinRepetitions > block.MaxRepetitions)
        {
            throw new UnityException("Min repetitions can't be great than max");
        }
        if (block.MinDistance > block.MaxDistance)
        {
            throw new UnityException("Min distance can't be great than max");
        }

        // A repetition range takes priority; a block with both ranges at zero never ends by
        // itself.
        if (block.MinRepetitions != 0 || block.MaxRepetitions != 0)
        {
            --_chunkSequenceBlockRepetitions;

            if (_chunkSequenceBlockRepetitions <= 0)
            {
                MoveNextChunkSequenceBlock();
            }
        }
        else if (block.MinDistance != 0.0f || block.MaxDistance != 0.0f)
        {
            // For example a rolled block distance of 50 with children of 20, 20 and 15 ends after
            // the third expansion (50, 30, 10, -5).
            _chunkSequenceBlockDistance -= distance;

            if (_chunkSequenceBlockDistance <= 0.0f)
            {
                MoveNextChunkSequenceBlock();
            }
        }
    }

    /// <summary>
    /// Loops until a block passes its chance roll and rolls nonzero limits; at the end of a
    /// sequence it enters the next one and starts again.
    /// </summary>
    void MoveNextChunkSequenceBlock()
    {
        while (true)
        {
            // Running out of sequences throws from MoveNextChunkSequence.
            if (!_chunkSequenceBlockEnumerator.MoveNext())
            {
                MoveNextChunkSequence();
                MoveNextChunkSequenceBlock();
                break;
            }

            var block = _chunkSequenceBlockEnumerator.Current;
            // A chance of 0.3 keeps the block only when the roll is 0.3 or below; a chance of 1
            // always keeps it.
            if (block.Chance < Random.value)
            {
                continue;
            }

            _chunkSequenceBlockDistance = Random.Range(block.MinDistance, block.MaxDistance);
            // The integer Range excludes its maximum, so +1 makes MaxRepetitions reachable; the
            // float Range includes both ends.
            _chunkSequenceBlockRepetitions = Random.Range(block.MinRepetitions, block.MaxRepetitions + 1);

            // A zero roll from nonzero bounds makes the loop go on to the next block instead.
            if (block.MinRepetitions != 0 && block.MaxRepetitions != 0 && _chunkSequenceBlockRepetitions == 0)
            {
                continue;
            }
            else if (block.MinDistance != 0.0f && block.MaxDistance != 0.0f && _chunkSequenceBlockDistance == 0.0f)
            {
                continue;
            }
            break;
        }
    }

    /// <summary>
    /// Moves to the next sequence and resets the block enumerator to its start, so
    /// MoveNextChunkSequenceBlock must follow before a block is read.
    /// </summary>
    void MoveNextChunkSequence()
    {
        if (_chunkSequenceEnumerator.MoveNext())
        {
            _chunkSequenceBlockEnumerator = _chunkSequenceEnumerator.Current.Blocks.GetEnumerator();
        }
        else
        {
            throw new UnityException("Level sequence is empty");
        }
    }

    /// <summary>
    /// Used as the Chunk prefab generator; the excluded prefabs only matter for sequence blocks.
    /// </summary>
    LevelChunk GetSequenceChunkPrefab(params LevelChunk[] excludedPrefabs)
    {
        if (_sequenceAllChunks)
        {
            // When the cycle ends it is rebuilt and restarted so the next prefab is the first one
            // again.
            if (!_allChunks.MoveNext())
            {
                _allChunks = CollectAllChunksPrefabs(SkipFirstSequence).GetEnumerator();
                _allChunks.MoveNext();
            }

            return _allChunks.Current;
        }

        // Flying picks are uniform and ignore exclusions and history.
        if (FlyingMode)
        {
            return _flyingChunksPrefabs[Random.Range(0, _flyingChunksPrefabs.Count)];
        }
        else
        {
            return GetRandomSequencePrefab(_chunkSequenceBlockEnumerator.Current, excludedPrefabs);
        }
    }

    /// <summary>
    /// Each time the prefab appears in the history, the bias is multiplied by one minus its
    /// position over the queue length, so newer repeats cost more.
    /// </summary>
    float GetRandomBias(LevelChunkSequence.BlockChunk blockChunk)
    {
        float randomBias = 1.0f;
        int history = 0;
        foreach (var prefab in _lastChosenPrefabs)
        {
            if (prefab == blockChunk.Prefab)
            {
                // With four remembered picks, a match at position 0 gives 1, at 3 gives 0.25, and
                // matches at 1 and 3 give 0.75 × 0.25 = 0.1875.
                randomBias *= 1.0f - history / (float) _lastChosenPrefabs.Count;
            }

            ++history;
        }

        return randomBias;
    }

    /// <summary>
    /// Filters the block's chunks, then makes a weighted pick where each weight is RandomWeight
    /// times the history bias.
    /// </summary>
    LevelChunk GetRandomSequencePrefab(LevelChunkSequence.Block block, params LevelChunk[] excludedPrefabs)
    {
        float totalState = 0.0f;

        // Will be left over when gets back an invalid prefab from excludedPrefabs or GameObjectPool
        _tempBlocksChunks.Clear();
        _tempBlocksChunksRandomBias.Clear();

        foreach (var chunkBlock in block.Chunks)
        {
            // Drops any prefab in the excluded list, such as the parent's own prefab when it
            // cannot repeat.
            if (excludedPrefabs != null && System.Array.Find(excludedPrefabs, e => e == chunkBlock.Prefab) != null)
            {
                continue;
            }

            if (chunkBlock.Prefab.MinPlayerSpeed > chunkBlock.Prefab.MaxPlayerSpeed)
            {
                throw new UnityException("Min player speed can't be great than max");
            }

            // Both speed limits at zero mean no limit; otherwise the controller's MaxSpeed must
            // lie within the range.
            if (chunkBlock.Prefab.MinPlayerSpeed != 0.0f || chunkBlock.Prefab.MaxPlayerSpeed != 0.0f)
            {
                if (_movementController.MaxSpeed > chunkBlock.Prefab.MaxPlayerSpeed || _movementController.MaxSpeed < chunkBlock.Prefab.MinPlayerSpeed)
                {
                    continue; 
                }
            }
            
            // Only prefabs the pool was prepared with can be picked.
            if (!_chunkObjectPool.Contains(chunkBlock.Prefab.gameObject))
            {
                continue;
            }

            float bias = GetRandomBias(chunkBlock);
            totalState += chunkBlock.RandomWeight * bias;

            // Add all blocks that survived the filter above
            _tempBlocksChunks.Add(chunkBlock);
            _tempBlocksChunksRandomBias.Add(bias);
        }

        // Throws when every entry was filtered out or all surviving weights times biases are zero.
        if (totalState == 0.0f)
        {
            throw new UnityException("At least one chunk block should have a sum greater than zero");
        }

        // This should not happen, just in case to avoid a crash
        if (_tempBlocksChunks == null || _tempBlocksChunks.Count == 0)
        {
            throw new UnityException("No valid entries");
        }

        // Weights 2 and 1 with a roll of 2.5: the first fails (2.5 ≥ 2), 0.5 remains, the second
        // is picked.
        float cumulative = Random.Range(0, totalState);
        // The float roll can equal totalState; then no entry matches and this first entry is kept.
        LevelChunk chosenPrefab = _tempBlocksChunks[0].Prefab;

        for (int i = 0; i < _tempBlocksChunks.Count; i++)
        {
            var chunkBlock = _tempBlocksChunks[i];

            float chunkBlockWeight = chunkBlock.RandomWeight * _tempBlocksChunksRandomBias[i];
            if (cumulative < chunkBlockWeight)
            {
                chosenPrefab = chunkBlock.Prefab;
                break;
            }

            cumulative -= chunkBlockWeight;
        }

        // Remember what we get to determine next bias
        _lastChosenPrefabs.Enqueue(chosenPrefab);
        // Keeps only the newest _randomBiasHistory picks.
        while (_lastChosenPrefabs.Count > _randomBiasHistory)
        {
            _lastChosenPrefabs.Dequeue();
        }

        return chosenPrefab;
    }

    /// <summary>
    /// One node of the level tree that owns a LevelChunk instance, its parent link and one child
    /// per connector.
    /// </summary>
    private class Chunk
    {
        /// <summary>
        /// Receives the prefabs to avoid and returns the prefab to place.
        /// </summary>
        public delegate LevelChunk PrefabGenerator(params LevelChunk[] excludedPrefabs);

        private IUnityObjectManager _objManager;
        private LevelChunk _prefab;

        /// <summary>
        /// Gets a new instance of the prefab from the object manager; Delete returns it through
        /// Destroy.
        /// </summary>
        public Chunk(Chunk parent, LevelChunk prefab, IUnityObjectManager objManager)
        {
            Parent = parent;
            _objManager = objManager;
            _prefab = prefab;
            
            LevelChunk = _objManager.Instantiate(_prefab) as LevelChunk;
        }


        /// <summary>
        /// Wraps a scene instance and activates it; the null prefab makes Delete only deactivate
        /// it.
        /// </summary>
        public Chunk(Chunk parent, GameObject instance, IUnityObjectManager objManager)
        {
            Parent = parent;
            _objManager = objManager;
            _prefab = null;

            LevelChunk = instance.GetComponent<LevelChunk>();
            instance.SetActive(true);
        }

        /// <summary>
        /// Same as the first constructor but places the instance at the given connector pose.
        /// </summary>
        public Chunk(Chunk parent, LevelChunk prefab, IUnityObjectManager objManager, Vector3 position, Quaternion rotation)
        {
            Parent = parent;
            _objManager = objManager;
            _prefab = prefab;

            LevelChunk = _objManager.Instantiate(_prefab, position, rotation) as LevelChunk;
        }

        /// <summary>
        /// Creates the children only once; it returns true only on the call that created them.
        /// </summary>
        public bool ExpandChildren(PrefabGenerator prefabGenerator)
        {
            if (Children != null)
            {
                return false;
            }

            int connectorNum = LevelChunk.Connectors.Length;
            Chunk[] children = new Chunk[connectorNum];
            for (int j = 0; j < connectorNum; j++)
            {
                // Not always pass the same prefab if they can't repeat
                LevelChunk prefab = LevelChunk.CanRepeat ? prefabGenerator(new LevelChunk[] { }) : prefabGenerator(new[] { _prefab });
                // Each child is placed at its connector's world position and rotation.
                children[j] = new Chunk(this, prefab, _objManager, LevelChunk.Connectors[j].position, LevelChunk.Connectors[j].rotation);
            }

            Children = children;
            return true;
        }

        public LevelChunk LevelChunk { get; private set; }
        public Chunk Parent { get; private set; }

        public Chunk[] Children { get; private set; }

        /// <summary>
        /// Deletes the whole subtree except preserveChild, which is detached and kept with its own
        /// children.
        /// </summary>
        public void Delete(Chunk preserveChild = null)
        {
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child == preserveChild)
                    {
                        child.Parent = null;
                        continue;
                    }
                    child.Delete();
                }
            }

            if (LevelChunk)
            {
                // Scene-owned chunks are hidden; pooled ones are handed back to the object
                // manager.
                if (_prefab == null)
                {
                    LevelChunk.gameObject.SetActive(false);
                }
                else
                {
                    _objManager.Destroy(LevelChunk.gameObject);
                }
            }

            Children = null;
            Parent = null;
            LevelChunk = null;
        }

        /// <summary>
        /// Depth first and pre-order: each child is passed before its own children.
        /// </summary>
        public void RecurseChildren(System.Action<Chunk> callback)
        {
            if (Children == null)
            {
                return;
            }

            foreach (var child in Children)
            {
                callback(child);
                child.RecurseChildren(callback);
            }
        }

        /// <summary>
        /// Passes the parent, then the grandparent, up to the root; the chunk itself is not
        /// included.
        /// </summary>
        public void RecurseParents(System.Action<Chunk> callback)
        {
            if (Parent == null)
            {
                return;
            }

            callback(Parent);
            Parent.RecurseParents(callback);
        }

        /// <summary>
        /// Passes descendants and ancestors but not this chunk or its siblings.
        /// </summary>
        public void RecurseAll(System.Action<Chunk> callback)
        {
            RecurseChildren(callback);
            RecurseParents(callback);
        }

        /// <summary>
        /// Follows parent links up to the node that has none.
        /// </summary>
        public Chunk FindRoot()
        {
            if (Parent != null)
            {
                return Parent.FindRoot();
            }

            return this;
        }

        /// <summary>
        /// A single connector keeps the spliced chunk in a simple line, so the old child can hang
        /// from connector 0.
        /// </summary>
        public void InsertChunk(LevelChunk chunkPrefab)
        {
            if (chunkPrefab.Connectors.Length != 1)
            {
                throw new UnityException("Only prefabs with one connector are allowed to be inserted");
            }

            // With no children yet, every connector simply gets the inserted prefab.
            if (Children == null)
            {
                ExpandChildren((e) => { return chunkPrefab; });
                return;
            }

            // For each connector a new chunk goes between this chunk and the old child, whose
            // subtree is then moved to the new chunk's end.
            for (int i = 0; i < Children.Length; ++i)
            {
                var fromChunk = Children[i];
                var toChunk = new Chunk(this, chunkPrefab, _objManager, this.LevelChunk.Connectors[i].transform.position, this.LevelChunk.Connectors[i].transform.rotation);
                toChunk.Children = new Chunk[1];
                toChunk.Children[0] = fromChunk;
                toChunk.EnableAllColliders();

                // The old child moves to the inserted chunk's only connector, and then every
                // descendant is moved after it.
                fromChunk.Parent = toChunk;
                fromChunk.LevelChunk.transform.position = toChunk.LevelChunk.Connectors[0].position;
                fromChunk.LevelChunk.transform.rotation = toChunk.LevelChunk.Connectors[0].rotation;
                fromChunk.AdjustChildrenTransforms();

                Children[i] = toChunk;
            }
        }

        /// <summary>
        /// Passing true also finds colliders on inactive objects.
        /// </summary>
        public void EnableAllColliders()
        {
            var colliders = this.LevelChunk.gameObject.GetComponentsInChildren<Collider>(true);
            foreach (var collider in colliders)
            {
                collider.enabled = true;
            }
        }

        /// <summary>
        /// Puts each child on its parent's matching connector, recursively, so moving a chunk moves
        /// its whole subtree.
        /// </summary>
        public void AdjustChildrenTransforms()
        {
            if (Children == null)
            {
                return;
            }

            for (int i = 0; i < Children.Length; ++i)
            {
                Children[i].LevelChunk.transform.position = this.LevelChunk.Connectors[i].position;
                Children[i].LevelChunk.transform.rotation = this.LevelChunk.Connectors[i].rotation;
                Children[i].AdjustChildrenTransforms();
            }
        }
    }
}
