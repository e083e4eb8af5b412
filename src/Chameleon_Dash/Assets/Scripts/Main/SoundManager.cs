/*
 * Plays background music on one of two looping AudioSources and sound effects on a pool of five
 * AudioSources, all added to the manager's GameObject in Awake. Music is looked up by label in a
 * dictionary built from the assigned music list, so Awake must run before any music call. A music
 * change runs as a coroutine: it fades the current track out, switches to the source already
 * holding the new clip or to the next source in turn, then fades the new track in. _state records
 * whether music is playing, paused or stopped, and resume and app-pause handling read it. A sound
 * effect takes the first idle channel, and when every channel is busy one is chosen by priority
 * and start time, stopped and reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * Manager class used to coordinate sound playing and looping.
 * Each manager stores a Library Object, from which it pull the requested sounds to play.
 */

public class SoundManager : Manager<SoundManager>
{
	public bool _enableBGM = true;
	public bool _enableSFX = true;
		
	/// <summary>
	/// Only gates new effects in PlaySoundEffect; effects already playing keep running when this is
	/// set to false.
	/// </summary>
	public bool EnableSFX
	{
		get { return _enableSFX; }
		set { _enableSFX = value; }
	}

	public bool EnableBGM
	{
		get { return _enableBGM; }
		// Acts only when the value actually changes, which it detects by comparing against the old
		// field value before it is overwritten at the end; enabling plays whatever clip the
		// current source still holds.
		set
		{
			// if bgm is being disabled, we need to stop playing bgm
			if(_enableBGM && !value)
			{
				if(_bgmSource != null && _bgmSource.isPlaying)
				{
					_bgmSource.Stop();
					_state = BGMState.Stoped;
				} 
			}
			// if bgm is being enabled, we need to start playing bgm
			else if(!_enableBGM && value)
			{
				if(_bgmSource != null && _bgmSource.clip != null)
				{
					_bgmSource.Play();
					_state = BGMState.Playing;
				} 
			}	
			_enableBGM = value;
		}
	}

	/// <summary>
	/// Applied only when Awake creates the sources; the per-clip volumes in SFXData and BGMData
	/// overwrite them whenever a sound plays.
	/// </summary>
	public float _sfxVolume = 1;
	public float _bgmVolume = 0.5f;
		
	public BackgroundMusicList _backgroundMusicList;
	/// <summary>
	/// Keyed by BackgroundMusicLabel; indexing it with an unknown label throws
	/// KeyNotFoundException, which PlayBGM, PreloadBGM and the fades do not guard against.
	/// </summary>
	private Dictionary<string, BGMData> _dictionary;
	private AudioClip _nextBackgroundMusic;
	private const int _sfxChannelsNumber = 5;
	private const int _bgmChannelsNumber = 2;

	private AudioSource[] _bgmSources;
	/// <summary>
	/// The source every music call acts on; it is always the element of _bgmSources at
	/// bgmSourceIndex.
	/// </summary>
	private AudioSource _bgmSource;
    int bgmSourceIndex = 0;

	private AudioSource[] _sfxChannel;
	/// <summary>
	/// Time.time at which each channel last started a clip, used to pick which busy channel to take
	/// over.
	/// </summary>
	private float[]	_sfxChannelTimeStamp;
	
    /// <summary>
    /// Label of the last track started by PlayBGMWithFade; empty means no track yet, which
    /// ResumeBGM checks.
    /// </summary>
    private string _currentBGM = string.Empty;
	private BGMState _state = BGMState.Stoped;

	protected override void Awake()
	{
        base.Awake();

		_sfxChannel = new AudioSource[_sfxChannelsNumber];
		_sfxChannelTimeStamp = new float[_sfxChannelsNumber];
		for (int i = 0; i < _sfxChannelsNumber; i++)
		{
			_sfxChannel[i] = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
			_sfxChannel[i].volume = _sfxVolume;
		}

		_bgmSources = new AudioSource[_bgmChannelsNumber];
		for (int i = 0; i < _bgmChannelsNumber; i++)
		{
			_bgmSources[i] = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
			_bgmSources[i].loop = true;
			_bgmSources[i].volume = _bgmVolume;
			_bgmSources[i].playOnAwake = false;
		}
        bgmSourceIndex = 0;
		_bgmSource = _bgmSources[bgmSourceIndex];
		// Requires _backgroundMusicList to be assigned; two entries with the same label make
		// Dictionary.Add throw.
		BuildDictionary();
	}
	
    public void SetBGMVolume(float volume)
    {
        // Changes only the current source; RestoreBGMVolume puts back the track's configured
        // volume.
        _bgmSource.volume = volume;
    }

    public void RestoreBGMVolume()
    {
        if (_bgmSource != null && _dictionary.ContainsKey(_currentBGM))
        {
            _bgmSource.volume = _dictionary[_currentBGM].Volume;
        }
    }

    /// <summary>
    /// Reuses a source whose clip is the same object, otherwise advances round-robin: with two
    /// sources and index 1, the next index is (1 + 1) % 2 = 0.
    /// </summary>
    void ChangeBGMSource(AudioClip clip)
    {
        bool clipExists = false;
        for(int i = 0; i < _bgmChannelsNumber; i++)
        {
            // If a source already has the clip, we use that source
            if (_bgmSources[i].clip == clip)
            {
                bgmSourceIndex = i;
                clipExists = true;
                break;
            }
        }

        if(!clipExists)
        {
            bgmSourceIndex = (bgmSourceIndex + 1) % _bgmChannelsNumber;
        }
        _bgmSource = _bgmSources[bgmSourceIndex];
    }
	
	public void BuildDictionary()
	{
		_dictionary = new Dictionary<string, BGMData>();
		for (int i = 0; i < _backgroundMusicList.BackgroundMusics.Length; i++)
		{
			_dictionary.Add(_backgroundMusicList.BackgroundMusics[i].BackgroundMusicLabel, _backgroundMusicList.BackgroundMusics[i]);
		}
	}

    public bool BGMExists(string bgm)
    {
        return _dictionary.ContainsKey(bgm);
    }

    public bool IsPlayingBGM()
    {
        return _state == BGMState.Playing;
    }

    /// <summary>
    /// A paused track continues from where it paused and ignores fadeTime; a stopped or
    /// still-playing track is restarted through PlayBGM with a fade.
    /// </summary>
    public void ResumeBGM(float fadeTime)
    {
        if(!string.IsNullOrEmpty(_currentBGM))
        {
            if (_state == BGMState.Paused)
            {
                if(_enableBGM)
                {
                    _bgmSource.Play();
                    _state = BGMState.Playing;
                }
            }
            else
            {
                PlayBGM(_currentBGM, fadeTime, true);
            }
        }
    }

    /// <summary>
    /// Loads the clip into the current source at near-silent volume, then starts and stops it at
    /// once; because ChangeBGMSource matches by clip, a later PlayBGM of this label selects the
    /// same source. It sets neither _currentBGM nor _state.
    /// </summary>
    public void PreloadBGM(string clipName)
    {
        AudioClip clip = _dictionary[clipName].BackgroundMusic;
        _bgmSource.clip = clip;
        _bgmSource.loop = true;
        _bgmSource.volume = .001f;
        _bgmSource.Play();
        _bgmSource.Stop();
    }

    /// <summary>
    /// Does nothing while music is disabled; the label is looked up inside the coroutine, so an
    /// unknown label throws there.
    /// </summary>
    public void PlayBGM(string clipName, float fadeTime, bool loop = true)
    {
        if (_enableBGM)
        {
            StartCoroutine(PlayBGMWithFade(clipName, fadeTime, loop));
        }
    }

    public void StopBGM()
    {
        _bgmSource.Stop();
        _state = BGMState.Stoped;
    }

    public void PauseBGM()
    {
        _bgmSource.Pause();
        _state = BGMState.Paused;
    }

    public void StopBGM(float fadeTime)
    {
        if (_enableBGM)
        {
            StartCoroutine(StopBGMWithFade(fadeTime));
        }
    }
	
	/// <summary>
	/// Scales volume linearly from the track's volume to zero: with fadeTime 2, after one second
	/// the volume is half. A fadeTime of zero skips the loop, and a source that is not playing
	/// leaves _state unchanged.
	/// </summary>
	private IEnumerator StopBGMWithFade(float fadeTime)
	{
		if (_bgmSource.isPlaying)
		{
			float time = fadeTime;
			while (time > 0)
			{
				_bgmSource.volume = (time / fadeTime) * _dictionary[_currentBGM].Volume;
				time -= Time.deltaTime;
				yield return null;
			}
			_bgmSource.Stop();
            _state = BGMState.Stoped;
		}
	}
	
	private IEnumerator PlayBGMWithFade(string clipName, float fadeTime, bool loop)
	{
        AudioClip clip = _dictionary[clipName].BackgroundMusic;
		if (clip)
		{
            float time = 0;
			// Fades out whatever is playing, using the volume of the previous label in
			// _currentBGM.
			if(_bgmSource.isPlaying)
			{
                time = fadeTime;
                while (time > 0)
                {
                    _bgmSource.volume = (time / fadeTime) * _dictionary[_currentBGM].Volume;
                    time -= Time.deltaTime;
                    yield return null;
                }
                _bgmSource.Stop();
			}

            // Choose the audio source that has the correct bg
            // if it doesn't have it, we choose the next in line
            ChangeBGMSource(clip);

            _currentBGM = clipName;
            _bgmSource.clip = clip;
            _bgmSource.loop = loop;
            _bgmSource.volume = _dictionary[clipName].Volume;
            _bgmSource.Play();
            _state = BGMState.Playing;

            // The fade-in starts at one frame's deltaTime, so the first step is not silent: with
            // fadeTime 1 and deltaTime 0.02 it is 0.02 of the track volume. If fadeTime is not
            // above deltaTime the loop never runs and the full volume set above stays.
            time = Time.deltaTime;

			while (time < fadeTime)
			{
                _bgmSource.volume = (time / fadeTime) * (_dictionary[clipName].Volume);
				time += Time.deltaTime;
				yield return null;
			}
		}
	}

	
	/// <summary>
	/// Stops every channel holding this clip, so several copies of one effect all stop.
	/// </summary>
	public void StopSFX(SFXData audioToStopData)
	{
		AudioClip audioToStop = audioToStopData.Clip;
		for (int i = 0; i < _sfxChannelsNumber; i++)
		{
			if(_sfxChannel[i].clip == audioToStop)
			{
				_sfxChannel[i].Stop();
			}
		}
	}
		
	/// <summary>
	/// True if any channel holds the clip and is playing.
	/// </summary>
	public bool IsPlaying(SFXData audioData)
	{
		AudioClip audioToStop = audioData.Clip;
		for (int i = 0; i < _sfxChannelsNumber; i++)
		{
			if(_sfxChannel[i].clip == audioToStop && _sfxChannel[i].isPlaying)
			{
				return true;
			}
		}
		return false;
	}

	public void StopAllSFX()
	{
		foreach (AudioSource resource in _sfxChannel)
		{
			resource.Stop();
		}
	}

    public AudioSource PlaySoundEffect(SFXData audioData, float pitch = 1f)
	{
        return PlaySoundEffect(audioData, false, pitch);
	}

    /// <summary>
    /// Returns the channel used, so callers can adjust or stop a looping effect later.
    /// </summary>
    public AudioSource PlaySoundEffect(SFXData audioData, bool loop, float pitch = 1f)
	{
        if (_enableSFX && audioData != null && audioData.Clip != null)
		{
            AudioClip audio = audioData.Clip;

			int i = 0;
			int indexWithLeastPriority = 0;
			for (; i < _sfxChannelsNumber; i++)
			{
				if(!_sfxChannel[i].isPlaying)
				{
					// Choice a sound channel
					_sfxChannel[i].pitch = pitch;
                    if (loop)
                    {
                        _sfxChannel[i].clip = audio;
                        _sfxChannel[i].loop = true;
                        _sfxChannel[i].volume = audioData.Volume;
                        _sfxChannel[i].Play();
                    }
                    else
                    {
                        _sfxChannel[i].clip = audio;
                        _sfxChannel[i].loop = false;
                        _sfxChannel[i].volume = audioData.Volume;
                        _sfxChannel[i].Play();
                    }
					// Recorded so the channel-stealing choice below can prefer the channel that
					// started earliest.
					_sfxChannelTimeStamp[i] = Time.time;

					return _sfxChannel[i]; // We Exit
				}
				else
				{
					// If this channel have lower priority than 
					// channel with lower priority save it.					
					if  (_sfxChannel[indexWithLeastPriority].priority >= _sfxChannel[i].priority &&
						_sfxChannelTimeStamp[indexWithLeastPriority] > _sfxChannelTimeStamp[i])
					{
						// The candidate starts at channel 0 and moves to a busy channel only if
						// that channel's priority value is not above the candidate's and it
						// started earlier; with equal priorities and timestamps 3, 1, 2, 5, 4 the
						// candidate ends at index 1.
						indexWithLeastPriority = i;
					}
				}
				
			}
			
			// If not empty channel found
			if (i == _sfxChannelsNumber)
			{
				// Stop channel with least priority
				_sfxChannel[indexWithLeastPriority].Stop();
				// Select new clip channel to be used
				_sfxChannel[indexWithLeastPriority].pitch = pitch;
                if (loop)
                {
                    _sfxChannel[indexWithLeastPriority].clip = audio;
                    _sfxChannel[indexWithLeastPriority].loop = true;
                    _sfxChannel[indexWithLeastPriority].volume = audioData.Volume;
                    _sfxChannel[indexWithLeastPriority].Play();
                }
                else
                {
                    _sfxChannel[indexWithLeastPriority].clip = audio;
                    _sfxChannel[indexWithLeastPriority].loop = false;
                    _sfxChannel[indexWithLeastPriority].volume = audioData.Volume;
                    _sfxChannel[indexWithLeastPriority].Play();
                }
					
				// Update timestamp
				_sfxChannelTimeStamp[indexWithLeastPriority] = Time.time;
				return _sfxChannel[indexWithLeastPriority];
			}
		}
        // Null when effects are disabled or the data or its clip is null, so callers must check
        // the result.
        return null;
	}

	public void OnApplicationPause(bool pause)
	{
        // On returning from pause, restarts music that _state says is playing but whose source has
        // stopped.
        if(!pause && _enableBGM && _bgmSource != null && _state == BGMState.Playing)
        {
            if (!_bgmSource.isPlaying) _bgmSource.Play();
        }
	}

    /// <summary>
    /// Kept in step with _bgmSource by every call that starts, pauses or stops music.
    /// </summary>
    public enum BGMState
    {
        Stoped,
        Paused,
        Playing
    }
}
