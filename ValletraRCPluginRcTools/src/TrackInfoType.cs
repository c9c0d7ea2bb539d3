/*
 * Kinds of entry in a track listing, with implicit values 0 through 3 in order.
 */
namespace Valletra.RCPlugin.RcTools
{
    public enum TrackInfoType
    {
        DiscHeader,
        SessionHeader,
        AudioTrack,
        DataTrack,
    };
}
