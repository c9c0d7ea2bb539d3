using RCEngineLib;
using Valletra.RCPlugin.RcBurnSupport;

namespace RcAudio
{
	/// <summary>
	/// One audio track of the disc in the convert list. TrackNumber is the one-based number of the
	/// track on the disc.
	/// </summary>
	public class ConvertTrackInfoItem
	{
		public ConvertTrackInfoItem(TrackPx track, int trackNumber)
		{
			TrackPx = track;
			TrackNumber = trackNumber;
		}

		public TrackPx TrackPx { get; private set; }

		public int TrackNumber { get; private set; }

		/// <summary>
		/// The list has no item template, so this is the text of the row, for example
		/// "03  Title  (4:12)".
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0:00}  {1}  ({2})", TrackNumber, TrackPx.title, DiscTaskHelper.FormatTime(TrackPx.Length));
		}
	}
}
