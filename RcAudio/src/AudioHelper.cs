using System;
using System.IO;
using RCEngineLib;

namespace RcAudio
{
	/// <summary>
	/// Progress helpers of the convert task.
	/// </summary>
	public static class AudioHelper
	{
		/// <summary>
		/// The name of the file being written for the track at the task's zero-based index.
		/// </summary>
		public static string GetConvertProgressAddtionalText(ExtractTrackTaskPx task, int index)
		{
			string path;
			int trackNumber;
			EncoderType type;
			EncoderQuality quality;
			int kbCount;
			bool adjustBitrate;
			task.GetTrack(index, out path, out trackNumber, out type, out quality, out kbCount, out adjustBitrate);
			return Path.GetFileName(path);
		}

		/// <summary>
		/// Seconds left, from the average of the reading rates sampled so far. Each sample is the
		/// engine's own rate: the sectors still to convert over its seconds left. For example, 30000
		/// sectors left at 40% of 50000 with the engine saying 100 seconds is a sample of 300 sectors
		/// a second; with an earlier sample of 200 the average is 250, giving 120 seconds.
		/// </summary>
		public static int CalculateEstimateTimeRemaining(TaskProgressPx progress, int trackCount, int totalSectors, ref int sumOfSectorsPerSecond, ref int samplesTaken)
		{
			int sectorsLeft = (int)((long)totalSectors * (100 - progress.Percent) / 100);
			if (progress.TimeLeft <= 0 || sectorsLeft <= 0)
			{
				return progress.TimeLeft;
			}

			sumOfSectorsPerSecond += Math.Max(1, sectorsLeft / progress.TimeLeft);
			samplesTaken++;
			return sectorsLeft / Math.Max(1, sumOfSectorsPerSecond / samplesTaken);
		}
	}
}
