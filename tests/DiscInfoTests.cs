/*
 * Checks the Start and Length strings that track rows show, and how a cleared disc resets. Row
 * builds a TrackInfo from the values the display depends on. Each test reads StartDisplay or
 * LengthDisplay, or fills a DiscInfo, clears it and records its PropertyChanged events in order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valletra.RCPlugin.RcTools;
using Xunit;

namespace PelvaNia.Tests
{
    // The drive info screen's rows (TrackInfo) and disc texts (DiscInfo). Data-track sizes are left
    // out: TrackInfo.GetSizeString reads its formats from the WPF Application.
    public class DiscInfoTests
    {
        static TrackInfo Row(TrackInfoType type, int start, int length, int preGap, bool includePreGap)
        {
            TrackInfo info = new TrackInfo();
            info.InfoType = type;
            info.StartAddress = start;
            info.Length = length;
            info.PreGap = preGap;
            info.IncludePreGap = includePreGap;
            return info;
        }

        [Fact]
        public void StartShowsPreGapOnlyForAudioTracksThatAskForIt()
        {
            // The Start column binds StartDisplay, so the pregap the header announces is shown.
            Assert.Equal("(2.0) - 0:02 (000150)", Row(TrackInfoType.AudioTrack, 150, 4500, 150, true).StartDisplay);
            // Without IncludePreGap only the start is shown: 150 sectors at 75 a second are 0:02,
            // and the sector count is padded to six digits.
            Assert.Equal("0:02 (000150)", Row(TrackInfoType.AudioTrack, 150, 4500, 150, false).StartDisplay);
            // Data tracks get no pregap even when they ask for it: 4500 sectors are 1:00.
            Assert.Equal("1:00 (004500)", Row(TrackInfoType.DataTrack, 4500, 10, 150, true).StartDisplay);
            // Header rows show no start at all.
            Assert.Equal("", Row(TrackInfoType.SessionHeader, 150, 4500, 150, true).StartDisplay);
        }

        [Fact]
        public void PreGapShowsSecondsAndTenthsWithoutTheSign()
        {
            // 75 sectors a second: 74 sectors are 0.99 s, 112 are 1.49 s.
            Assert.StartsWith("(1.0) - ", Row(TrackInfoType.AudioTrack, 0, 0, 74, true).StartDisplay);
            // A negative pregap shows as its size: -112 gives 1.5, rounded to tenths.
            Assert.StartsWith("(1.5) - ", Row(TrackInfoType.AudioTrack, 0, 0, -112, true).StartDisplay);
        }

        [Fact]
        public void AudioLengthIsTruncatedToWholeSeconds()
        {
            // The Length column binds LengthDisplay: time, then the sector count.
            Assert.Equal("1:00 (004574)", Row(TrackInfoType.AudioTrack, 0, 4574, 0, false).LengthDisplay);
            // Minutes do not roll into hours: 274575 sectors are 3661 seconds, shown as 61:01.
            Assert.Equal("61:01 (274575)", Row(TrackInfoType.AudioTrack, 0, 274575, 0, false).LengthDisplay);
            Assert.Equal("", Row(TrackInfoType.DiscHeader, 0, 4574, 0, false).LengthDisplay);
        }

        [Fact]
        public void ClearEmptiesTheTextsAndKeepsTheBoundTrackList()
        {
            DiscInfo disc = new DiscInfo();
            disc.DiscType = "CD-R, Closed";
            disc.IsDVD = true;
            disc.AddTrack(Row(TrackInfoType.DiscHeader, 0, 0, 0, false));
            // Kept so the test can check that Clear empties this same collection rather than
            // replacing it, since the screen binds to it.
            ObservableCollection<TrackInfo> tracks = disc.Tracks;
            List<string> changed = new List<string>();
            disc.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            disc.Clear();

            Assert.Same(tracks, disc.Tracks);
            Assert.Empty(tracks);
            Assert.Equal("", disc.DiscType);
            Assert.False(disc.IsDVD);
            // Events come in this order, and the three count and space properties are raised even
            // though the test never set them.
            Assert.Equal(new[] { "DiscType", "NumberOfTracksOrZones", "FreeSpace", "UsedSpace", "IsDVD" }, changed);
        }
    }
}
