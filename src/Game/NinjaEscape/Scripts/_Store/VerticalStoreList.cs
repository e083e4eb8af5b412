/*
 * Turns horizontal drags into page-by-page scrolling of a holder object that store items are
 * parented to, while vertical drags are left to the UIDragPanelContents on this object.
 * AddObjectPos records one snap point per item. OnDrag locks each gesture to one axis on its first
 * delta. On release, FindClosestPosition picks a snap point and SpringPosition eases the holder
 * there. StartAutoScroll makes Update sweep back and forth across all points until the next press,
 * and the first horizontal drag switches that sweep off for good through PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class VerticalStoreList : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs flag: 1, the default when unset, lets StartAutoScroll run; DisableAutoScroll
    /// sets it to 0.
    /// </summary>
    private static readonly string StartAutoScrollSaveKey = "StartAutoScroll2";

    [SerializeField]
    private UISprite _leftArrow;

    [SerializeField]
    private UISprite _rightArrow;

    private GameObject _listObject;

    /// <summary>
    /// Snap points in list units, stored negated, so moving the holder to -pos brings the item at
    /// pos to the origin.
    /// </summary>
    private List<float> _scrollPositions;

    private UIDragPanelContents _dragPanel;

    /// <summary>
    /// Axis chosen for the current gesture; None until the first drag delta and again after
    /// release.
    /// </summary>
    private ScrollMode _scrollMode;

    private bool _pageNotChanged;

    /// <summary>
    /// Page last snapped to; FindClosestPosition compares against it to decide whether a short drag
    /// turns a page.
    /// </summary>
    private int _selectedIndex;

    private SpringPosition _springPosition;

    private bool _autoScroll;

    /// <summary>
    /// Interpolation factor from 0 to 1 between the two auto-scroll endpoints.
    /// </summary>
    private float _time;

    private float _targetPos;

    private int _initialPosIndex;

    private int _finalPosIndex;

    public Transform ListTransform
    {
        get { return _listObject.transform; }
    }

    void Awake()
    {
        // create a listObject to store the items behind the UIDragPanelContents
        _listObject = InstantiateEmptyListItem(transform);
        // Kept disabled until SpringPosition.Begin starts a snap.
        _springPosition = _listObject.AddComponent<SpringPosition>();
        _springPosition.enabled = false;

        _dragPanel = GetComponent<UIDragPanelContents>();
        _scrollPositions = new List<float>();
        _scrollMode = ScrollMode.None;        
    }

    /// <summary>
    /// The end index is read from the current count, so positions should be added before this is
    /// called.
    /// </summary>
    public void StartAutoScroll()
    {
        bool auto = PlayerPrefs.GetInt(StartAutoScrollSaveKey, 1) == 1;
        if (auto)
        {
            _initialPosIndex = 0;
            _finalPosIndex = _scrollPositions.Count - 1;
            _time = 0f;
            _autoScroll = true;
        }
    }

    public void StopAutoScroll()
    {
        _autoScroll = false;
    }

    /// <summary>
    /// Writes and saves only while the flag is still 1.
    /// </summary>
    public void DisableAutoScroll()
    {
        bool auto = PlayerPrefs.GetInt(StartAutoScrollSaveKey, 1) == 1;
        if (auto)
        {
            PlayerPrefs.SetInt(StartAutoScrollSaveKey, 0);
            PlayerPrefs.Save();
        }
    }

    void Update()
    {        
        if(_autoScroll)
        {
            float targetPos = Mathf.Lerp(_scrollPositions[_initialPosIndex], _scrollPositions[_finalPosIndex], _time);            
            // List units are multiplied by lossyScale.x to get world x; at _time 0.5 between 0 and
            // -600 this is -300 units.
            _listObject.transform.position = new Vector3(targetPos * _listObject.transform.lossyScale.x, _listObject.transform.position.y, _listObject.transform.position.z);

            // At 0.1 per unit of GameTime.DeltaTime, one sweep takes ten units of it.
            _time = Mathf.Clamp01(_time + GameTime.DeltaTime * 0.1f);
            if(_time >= 1)
            {
                // Reverses direction at each end, so the list ping-pongs between the first and
                // last position.
                if(_initialPosIndex == 0)
                {
                    _initialPosIndex = _scrollPositions.Count - 1;
                    _finalPosIndex = 0;
                }
                else
                {
                    _initialPosIndex = 0;
                    _finalPosIndex = _scrollPositions.Count - 1;
                }

                _time = 0;
            }
        }
    }

    void OnPress(bool pressed)
    {
        // Any press stops auto-scroll.
        bool autoScroll = _autoScroll;
        _autoScroll = false;
        
        if(pressed)
        {
            // While auto-scroll was running, _selectedIndex is left unchanged.
            if(autoScroll == false)
                FindClosestPosition();
        }
        else
        {
            _dragPanel.enabled = true;
            _scrollMode = ScrollMode.None;

            // On release the drag panel is re-enabled, and the holder springs to the chosen point
            // with strength 14.
            SpringPosition.Begin(_listObject, FindClosestPosition(), 14);
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (_scrollMode == ScrollMode.None)
        {
            // Stops a running snap so it doesn't pull against the drag.
            _springPosition.enabled = false;

            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                // Disabling the panel stops it from moving during a horizontal swipe; horizontal
                // swiping also turns auto-scroll off permanently.
                _dragPanel.enabled = false;
                _scrollMode = ScrollMode.Horizontal;
                DisableAutoScroll();
            }
            else
            {
                _scrollMode = ScrollMode.Vertical;
            }
        }

        if (_scrollMode == ScrollMode.Horizontal)
        {
            _listObject.transform.Translate(delta.x * _listObject.transform.lossyScale.x, 0, 0);
        }
    }

    private Vector3 FindClosestPosition()
    {
        float maxDist = float.MaxValue;
        // Converts world x back to list units for comparison with the stored points.
        float position = _listObject.transform.position.x / _listObject.transform.lossyScale.x;
        int index = 0;
        for (int i = 0; i < _scrollPositions.Count; ++i)
        {
            float pos = _scrollPositions[i];
            float distance = Mathf.Abs(position - pos);
            if (distance < maxDist)
            {
                maxDist = distance;
                index = i;
            }
        }

        float dist = position - _scrollPositions[index];
        // With points 0, -300, -600, selection 0 and position -40, the nearest is 0 but dist is
        // -40, so index becomes 1 and the list snaps to -300.
        if (index == _selectedIndex && Mathf.Abs(dist) > 10)
        {
            if (dist > 0)
            {
                --index;
            }
            else
            {
                ++index;
            }
        }

        // Keeps a step past either end in range, e.g. -1 becomes 0.
        if (index < 0)
        {
            index = 0;
        }
        else if (index > _scrollPositions.Count - 1)
        {
            index = _scrollPositions.Count - 1;
        }

        _selectedIndex = index;

        return new Vector3(_scrollPositions[index], 0, 0);
    }

    private GameObject InstantiateEmptyListItem(Transform parent)
    {
        // The holder sits at the parent's origin with unit scale.
        return new GameObject("empty") { transform = { parent = parent, localPosition = Vector3.zero, localScale = Vector3.one } };
    }

    public void AddObjectPos(float pos)
    {
        _scrollPositions.Add(-pos);
    }

    private enum ScrollMode
    {
        Vertical,
        Horizontal,
        None
    }
}
