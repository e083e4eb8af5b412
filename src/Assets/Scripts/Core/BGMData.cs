/*
 * Asset pairing a background music clip with a label and a playback volume that defaults to 0.5.
 */
using UnityEngine;

public class BGMData : ScriptableObject 
{
	public string BackgroundMusicLabel
	{
		get { return _backgroundMusicLabel; }
	}
	
	public AudioClip BackgroundMusic
	{
		get { return _backgroundMusic; }
	}
	
	public float Volume
	{
		get { return _volume; }
	}
	
	public string _backgroundMusicLabel;
	public AudioClip _backgroundMusic;
	public float _volume = 0.5f;
}
