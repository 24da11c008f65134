using System;
using System.IO;

namespace ICanAnimate2.Model
{
	internal static class SampleAggregator
	{
		public static long AlignDown(long value, long alignment)
		{
			return value - (value % alignment);
		}

		public static long AlignUp(long value, long alignment)
		{
			return value + (alignment - (value % alignment));
		}

		public static double GetMaxSample(Stream stream, TimeSpan position, TimeSpan sampleLength, int bytesPerSample, int nChannels, int bytesPerSecond, Type type)
		{
			int blockAlign = bytesPerSample * nChannels;
			long sampleStart = (long)(position.TotalSeconds * bytesPerSecond);
			sampleStart -= (sampleStart % blockAlign);
			stream.Seek(sampleStart, SeekOrigin.Begin);
			long sampleLastPosition = (long)(sampleLength.TotalSeconds * bytesPerSecond);
			byte[] buffer = new byte[sampleLastPosition - (sampleLastPosition % blockAlign)];
			stream.Read(buffer, 0, buffer.Length);
			return GetMaxSample(buffer, bytesPerSample, type);
		}

		public static double GetMaxSample(byte[] buffer, int bytesPerSample, Type type)
		{
			if (type != typeof(short) && type != typeof(float))
			{
				throw new ArgumentException("Unexpected wave sample type " + type);
			}
			float sampleVal = 0f;
			for (int i = 0; i <= buffer.Length - bytesPerSample; i += bytesPerSample)
			{
				float v = 0f;
				if (type == typeof(short))
				{
					v = Math.Abs((short)(((int)buffer[i + 1] << 8) | buffer[i]) / 32768f);
				}
				else if (type == typeof(float))
				{
					v = Math.Abs(BitConverter.ToSingle(buffer, i));
				}
				sampleVal = Math.Max(sampleVal, v);
			}
			return sampleVal;
		}
	}
}
