// Stand-in for CRIWARE Sofdec2's CriManaPlayer component: takes a movie file and goes Stop, Playing, then PlayEnd in the frame after Play (a looped movie stays Playing); no frame is decoded or shown.
using UnityEngine;

public class CriManaPlayer : MonoBehaviour
{
	public enum Status
	{
		Stop,
		Playing,
		PlayEnd,
	}

	public enum SetMode
	{
		New,
		SetFile,
		Continue,
	}

	public class FrameInfo
	{
		public int frame_no;
	}

	public class MovieInfo
	{
	}

	Status status_ = Status.Stop;
	bool loop_ = false;
	int play_frame_ = 0;
	readonly FrameInfo frame_info_ = new FrameInfo();
	MovieInfo movie_info_ = null;

	public Status status
	{
		get { return status_; }
	}

	public FrameInfo frameInfo
	{
		get { return frame_info_; }
	}

	/// <summary>
	/// Information on the file given to SetFile; null before any.
	/// </summary>
	public MovieInfo movieInfo
	{
		get { return movie_info_; }
	}

	/// <summary>
	/// Never paused: the stand-in has no pause.
	/// </summary>
	public bool IsPaused()
	{
		return false;
	}

	public bool SetFile(CriFsBinder binder, string moviePath, SetMode setMode = SetMode.New)
	{
		movie_info_ = new MovieInfo();
		return true;
	}

	public void Loop(bool sw)
	{
		loop_ = sw;
	}

	public void Prepare()
	{
	}

	public void SetSeekPosition(int frameNumber)
	{
		frame_info_.frame_no = frameNumber;
	}

	public void SetSpeed(float speed)
	{
	}

	public void Play()
	{
		status_ = Status.Playing;
		play_frame_ = Time.frameCount;
	}

	public void Stop()
	{
		status_ = Status.Stop;
		frame_info_.frame_no = 0;
	}

	void Update()
	{
		if (status_ == Status.Playing && !loop_ && Time.frameCount > play_frame_)
		{
			status_ = Status.PlayEnd;
		}
	}
}
