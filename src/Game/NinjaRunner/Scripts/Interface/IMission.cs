using System;

/// <summary>
/// A game mission to be completed.
/// </summary>
public interface IMission : ISaveable
{
    /// <summary>
    /// Fired when the missions is completed.
    /// </summary>
    event Action<IMission> Completed;

    /// <summary>
    /// Fired On progress update.
    /// </summary>
    event Action<IMission> ProgressUpdate;

    /// <summary>
    /// Register the mission events.
    /// </summary>
    /// <param name="events"></param>
    void Register(IMissionGameEvents events);

    /// <summary>
    /// Unregister all the events.
    /// </summary>
    /// <param name="events"></param>
    void Unregister(IMissionGameEvents events);

    /// <summary>
    /// Reference to the mission data.
    /// </summary>
    MissionData MissionData { get; }

    /// <summary>
    /// The text representing the current progress in the mission.
    /// </summary>
    string ProgressText { get; }

    /// <summary>
    /// The progress normalized between 0 and 1.
    /// </summary>
    float Progress { get; }

    bool IsCompleted { get; }

    /// <summary>
    /// Resets the mission progress
    /// </summary>
    void Reset();

    /// <summary>
    /// Completes the mission ignoring progress values.
    /// </summary>
    void Complete();
}
