/*
 * Asset holding the BGMData entries, exposed read-only through BackgroundMusics.
 */
using UnityEngine;

public class BackgroundMusicList : ScriptableObject {

    public BGMData[] _backgroundMusics;

    public BGMData[] BackgroundMusics {
        get { return _backgroundMusics; }
    }
}
