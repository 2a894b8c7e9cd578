using System;

namespace ElbeTor.VelvoDor.TimerProvider
{
	public interface ITimer
	{
		void Start(double interval);

		void Stop();

		void Action(Action action);
	}
}
