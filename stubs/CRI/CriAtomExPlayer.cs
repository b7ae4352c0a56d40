// Stand-in for CRIWARE ADX2's CriAtomExPlayer, CriAtomExPlayback and CriAtomEx3dSource: nothing sounds, and each playback is over as soon as it starts.
using System;

public class CriAtomExPlayer : IDisposable
{
	public enum Status
	{
		Stop = 0,
		Prep,
		Playing,
		PlayEnd,
		Error,
	}

	Status status_ = Status.Stop;

	public void SetCue(CriAtomExAcb acb, string name)
	{
	}

	public void SetSoundRendererType(CriAtomEx.SoundRendererType type)
	{
	}

	public void Loop(bool sw)
	{
	}

	public void SetStartTime(long startTimeMs)
	{
	}

	public void SetVolume(float volume)
	{
	}

	public void SetFadeInTime(int ms)
	{
	}

	public void SetFadeInStartOffset(int ms)
	{
	}

	public void SetFadeOutTime(int ms)
	{
	}

	public void SetFadeOutEndDelay(int ms)
	{
	}

	public void AttachFader()
	{
	}

	public void DetachFader()
	{
	}

	/// <summary>
	/// Starts the cue; nothing sounds, so the player reports PlayEnd at once.
	/// </summary>
	public CriAtomExPlayback Start()
	{
		status_ = Status.PlayEnd;
		return new CriAtomExPlayback();
	}

	public void Stop()
	{
		status_ = Status.Stop;
	}

	public void UpdateAll()
	{
	}

	public Status GetStatus()
	{
		return status_;
	}

	public void Dispose()
	{
		status_ = Status.Stop;
	}
}

/// <summary>
/// A handle to one playback; as nothing is played, every playback is already removed.
/// </summary>
public struct CriAtomExPlayback
{
	public enum Status
	{
		Prep = 1,
		Playing,
		Removed,
	}

	public Status status
	{
		get { return Status.Removed; }
	}

	public void Stop()
	{
	}

	public void Pause(bool sw)
	{
	}
}

public class CriAtomEx3dSource : IDisposable
{
	public void Dispose()
	{
	}
}
