using System;
using System.Threading;

/// <summary>
/// Wraps one System.Threading.Thread built from the given delegate and forwards start, join, abort,
/// priority and state to it.
/// </summary>
public class ThreadModule : IDisposable
{

	private           Thread _th = null;

	public    ThreadModule(ThreadStart thread)
	{
		_th = new Thread(thread);
	}

	public ThreadPriority    priority
	{
		get { return _th.Priority; }
		set { _th.Priority = value; }
	}

	public           bool    isAlive
	{
		get { return _th.IsAlive; }
	}

	public   ThreadState    state
	{
		get{ return _th.ThreadState; }
	}

	/// スレッド開始
	public           void    Start()
	{
		_th.Start();
	}

	/// スレッド終了待機
	public           void    Join()
	{
		_th.Join();
	}

	/// スレッド強制終了
	public           void    Abort()
	{
		_th.Abort();
	}

	/// スレッド破棄
	public           void    Dispose()
	{
		// After this the thread reference is null, so any later call on the wrapper throws.
		_th.Abort();
		_th = null;
	}

}
