/*
 * Asset pairing a sound effect clip with a label and a playback volume that defaults to full (1).
 */
using UnityEngine;

public class SFXData : ScriptableObject 
{
	public string SFXLabel
	{
		get { return _sfxLabel; }
	}
	
	public AudioClip Clip
	{
		get { return _clip; }
	}
	
	public float Volume
	{
		get { return _volume; }
	}
	
	public string _sfxLabel;
	public AudioClip _clip;
	public float _volume = 1;
}
