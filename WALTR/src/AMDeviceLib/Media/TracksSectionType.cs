namespace AMDeviceLib.Media
{
    /// <summary>
    /// The kind of a media item, as the device's library sorts it.
    /// </summary>
    public enum TracksSectionType
    {
        Song,
        MusicVideo,
        Movie,
        MovieRental,
        TVShow,
        Podcast,
        Audiobook,
        Ringtone
    }
}
