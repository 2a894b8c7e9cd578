using System;

namespace ElbeTor.VelvoDor.TimeProvider
{
	public interface ITimeProvider
	{
		DateTimeOffset UtcNow();
	}
}
