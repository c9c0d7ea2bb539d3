/*
 * Picks a WPF DataTemplate for each TrackInfo item from its InfoType, choosing among four
 * templates that are assigned through the public properties before items are rendered. The lookup
 * reads only those properties, so a template swapped later applies to items whose template is
 * selected afterwards.
 */
using System.Windows.Controls;
using System.Windows;

namespace Valletra.RCPlugin.RcTools
{
    public class TrackInfoItemDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// All four start null, so any template left unassigned makes SelectTemplate return null
        /// for that kind of item.
        /// </summary>
        private DataTemplate _DiscHeaderTemplate = null;
        private DataTemplate _SessionHeaderTemplate = null;
        private DataTemplate _AudioTrackTemplate = null;
        private DataTemplate _DataTrackTemplate = null;

        public DataTemplate DiscHeaderTemplate
        {
            get
            {
                return _DiscHeaderTemplate;
            }
            set
            {
                _DiscHeaderTemplate = value;
            }
        }

        public DataTemplate SessionHeaderTemplate
        {
            get
            {
                return _SessionHeaderTemplate;
            }
            set
            {
                _SessionHeaderTemplate = value;
            }
        }

        public DataTemplate AudioTrackTemplate
        {
            get
            {
                return _AudioTrackTemplate;
            }
            set
            {
                _AudioTrackTemplate = value;
            }
        }

        public DataTemplate DataTrackTemplate
        {
            get
            {
                return _DataTrackTemplate;
            }
            set
            {
                _DataTrackTemplate = value;
            }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Stays null when item is null or not a TrackInfo, so such items get no template from
            // this selector.
            DataTemplate retVal = null;

            if (item != null && item is TrackInfo)
            {
                TrackInfo info = item as TrackInfo;
                switch (info.InfoType)
                {
                    case TrackInfoType.DiscHeader:
                        retVal = DiscHeaderTemplate;
                        break;
                    case TrackInfoType.SessionHeader:
                        retVal = SessionHeaderTemplate;
                        break;
                    case TrackInfoType.AudioTrack:
                        retVal = AudioTrackTemplate;
                        break;
                    case TrackInfoType.DataTrack:
                        retVal = DataTrackTemplate;
                        break;
                    // Reached only by values outside the four named members, for example
                    // (TrackInfoType)7, which then shows with the disc header template.
                    default:
                        retVal = DiscHeaderTemplate;
                        break;
                }
            }
            return retVal;
        }
    }
}
