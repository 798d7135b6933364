/*
 * Wraps a sound track with the icons, status text and text color a list row shows. The
 * one-argument constructor sets only the media type icon; the two-argument one picks playlist or
 * request rules by TrackType, and request tracks with status 1 or 2 reuse the playlist rules by
 * parsing their status text.
 */
using Xamarin.Forms;

namespace QuanoRia
{
    public class SoundTrackContainer
    {
        public SoundTrack SoundTrack { get; set; }
        public string TypeIcon { get; set; }
        public string StatusIcon { get; set; }
        public string StatusText { get; set; }
        public bool StatusTextVisible { get; set; }
        public bool StatusTextRequestVisible { get; set; }
        public Color TextColor { get; set; }

        /// <summary>
        /// Used where no status is shown: StatusIcon, StatusText and TextColor keep their defaults.
        /// </summary>
        public SoundTrackContainer(SoundTrack _soundTrack)
        {
            SoundTrack = _soundTrack;
            StatusTextRequestVisible = false;
            SetTypeIcon(_soundTrack.Type);
        }
        public SoundTrackContainer(SoundTrack _soundTrack, TrackType _trackType)
        {
            SoundTrack = _soundTrack;
            StatusTextRequestVisible = false;
            if (_trackType == TrackType.Playlist)
            {
                SetStatusIconPlaylist(_soundTrack.Status, _soundTrack.StatusText, _soundTrack.Type);
            }
            else if (_trackType == TrackType.Request)
            {
                SetStatusIconRequest(_soundTrack.Status, _soundTrack.StatusText, _soundTrack.Type);
            }
        }

        /// <summary>
        /// Video and karaoke get their own icons; any other type value, known or not, gets the
        /// music icon.
        /// </summary>
        private void SetTypeIcon(int _type)
        {
            switch (_type)
            {
                default:
                    {
                        TypeIcon = Images.ListviewMusic;
                        break;
                    }
                case MediaType.Video:
                {
                    TypeIcon = Images.ListviewVideo;
                    break;
                }

                case MediaType.Karaoke:
                {
                    TypeIcon = Images.ListviewKaraoke;
                    break;
                }
            }
        }
        /// <summary>
        /// Any status besides 0 and 1 falls to the waiting branch, the only one that fills and
        /// shows the status text.
        /// </summary>
        private void SetStatusIconPlaylist(int _status, string _statusText, int _type)
        {
            switch (_status)
            {
                //Done
                case 0:
                {
                    TextColor = Colors.TextColorDisabled;
                    StatusIcon = Images.ListviewDone;
                    SetTypeIcon(_type);
                    break;
                }
                //Playing
                case 1:
                {
                    TextColor = Colors.TextColor;
                    StatusIcon = Images.ListviewPlaying;
                    SetTypeIcon(_type);
                    break;
                }
                //Waiting
                default:
                {
                    TextColor = Colors.TextColor;
                    StatusIcon = Images.ListviewWaiting;
                    StatusText = _statusText;
                    StatusTextVisible = true;
                    SetTypeIcon(_type);
                    break;
                }
            }
        }
        private void SetStatusIconRequest(int _status, string _statusText, int _type)
        {

            switch (_status)
            {
                //Free
                case 0:
                {
                    TextColor = Colors.TextColor;
                    StatusIcon = Images.Placeholder;
                    SetTypeIcon(_type);
                    break;
                }
                //Done/Playing
                case 1:
                case 2:
                {
                    TextColor = Colors.TextColorDisabled;
                    StatusIcon = Images.Placeholder;
                    // StatusText must hold "status|text"; e.g. "1|x" gives the playing icon and
                    // normal color, and the playlist call overwrites the disabled color and
                    // placeholder icon set just above.
                    string[] status = _statusText.Split('|');
                    SetStatusIconPlaylist(int.Parse(status[0]), status[1], _type);
                    break;
                }
                //isRequested
                case 3:
                case 4:
                case 5:
                case 6:
                {
                    TextColor = Colors.TextColorDisabled;
                    StatusIcon = Images.Placeholder;
                    // Requested states keep the placeholder icon but show the request label and
                    // dim the text.
                    StatusTextRequestVisible = true;
                    SetTypeIcon(_type);
                    break;
                }
                //other
                default:
                {
                    // Unlisted request statuses look like free ones: normal color, placeholder
                    // icon, no status text.
                    TextColor = Colors.TextColor;
                    StatusIcon = Images.Placeholder;
                    SetTypeIcon(_type);
                    break;
                }
            }
        }

        /// <summary>
        /// Picks the rule set in the two-argument constructor; Default matches neither branch and
        /// leaves StatusIcon and TypeIcon null.
        /// </summary>
        public enum TrackType
        {
            Request = 0,
            Playlist = 1,
            Default = 2
        }
    }
}
