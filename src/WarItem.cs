/*
 * Base class for objects taking part in a battle. It offers empty virtual Enter, Update and Exit
 * hooks for each battle phase: ready, showing pre-battle info, waiting to start, running, paused,
 * going to end, statistics and end. Subclasses override only the hooks they need, and every
 * default here does nothing.
 */
using UnityEngine;

public class WarItem
{

    public WarItem() { }

    /// <summary>
    /// Reset and Clear have no body here, so what they restore or release is decided entirely by
    /// subclasses.
    /// </summary>
    public virtual void Reset() { }

    public virtual void WarReady_Enter() { }

    public virtual void WarReady_Update() { }

    public virtual void WarReady_Exit() { }

    public virtual void WarShowingBeforeWarInfos_Enter() { }

    public virtual void WarShowingBeforeWarInfos_Update() { }

    public virtual void WarShowingBeforeWarInfos_Exit() { }

    public virtual void WarWaitToStart_Enter() { }

    public virtual void WarWaitToStart_Update() { }

    public virtual void WarWaitToStart_Exit() { }

    public virtual void WarUpdate_Enter() { }

    public virtual void WarUpdate_Update() { }

    public virtual void WarUpdate_Exit() { }

    public virtual void WarPause_Enter() { }

    public virtual void WarPause_Update() { }

    public virtual void WarPause_Exit() { }

    public virtual void WarGoingToEnd_Enter() { }

    public virtual void WarGoingToEnd_Update() { }

    public virtual void WarGoingToEnd_Exit() { }

    public virtual void WarStatistics_Enter() { }

    public virtual void WarStatistics_Update() { }

    public virtual void WarStatistics_Exit() { }

    public virtual void WarEnd_Enter() { }

    public virtual void WarEnd_Update() { }

    public virtual void WarEnd_Exit() { }

    public virtual void Clear() { }
}
