/*
 * Reads the device's media database out of an AFC file, edits its track and playlist lists in
 * memory, and serializes it back to the device. Each read copies the whole file into a
 * MemoryStream and hands it to CdbDatabase or ItunesDatabase for parsing; any failure or exception
 * comes back as null. ImportTrack, RemoveTrack and UpdateTrackMetadata each fetch the database
 * from the IMediaLibrary, find its Tracks block and change lists in place, so two edits in a row
 * see each other's changes. Those edits reach the device only when a write method serializes the
 * database. The extension helpers classify files and supply type descriptions, and
 * GetFileTypeDescription returns null for any extension it does not list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using AMDeviceLib.Media;

namespace App.Media
{
    /// <summary>
    /// Every member is static, so the class keeps no state between calls; all edits go to the
    /// database object that the library hands out.
    /// </summary>
    public sealed class MediaSync
    {
        private const string MEDIAPATH = "/Airlock/Media";
        /// <summary>
        /// CreateTempFilePath builds its result from this folder, a new GUID and the extension of
        /// the library path, such as "/AirlockTemp/&lt;guid&gt;.mp3"; the section type argument
        /// does not affect the result.
        /// </summary>
        internal const string TempFolderPath = "/AirlockTemp";

        /// <summary>
        /// Attempts to read the CDB media database file that's stored on the iOS device.
        /// </summary>
        /// <param name="file">The file to read.</param>
        /// <returns>The database object, or null if this fails.</returns>
        internal static CdbDatabase ReadCdbDatabase(AfcFile file)
        {
            // Sanity check
            if (file == null)
                return null;
            // Try
            try
            {
                // Streams
                using (MemoryStream stream = new MemoryStream())
                {
                    // Read
                    if (file.ReadAllBytes(stream, 102400, false))
                    {
                        // If we have data
                        stream.Position = 0;
                        // The last argument tells the parser whether the device path ends in
                        // "CDB". The comparison is case-sensitive, so a path ending in "cdb"
                        // passes false. If the read reports failure or parsing throws, the method
                        // falls through to null.
                        using (BinaryReader reader = new BinaryReader(stream))
                            return CdbDatabase.ReadData(reader, file.PathOnDevice.EndsWith("CDB"));
                    }
                }
            }
            // Failed
            catch { }
            // Not applicable
            return null;
        }

        /// <summary>
        /// Attempts to read the media database that's stored on the iOS device and opens a session on it.
        /// </summary>
        /// <param name="file">The file to read.</param>
        /// <param name="mediaDbPath">The path to the media database on the device.</param>
        /// <param name="mediaDbName">The name of the media database on the device.</param>
        /// <param name="region">The region code.</param>
        /// <returns>The database session, or null if this fails.</returns>
        internal static DatabaseSession OpenDatabaseSession(AfcFile file, string mediaDbPath, string mediaDbName, int region)
        {
            // Default
            ItunesDatabase database = null;
            // Sanity check
            if (file != null)
            {
                // Try
                try
                {
                    // Streams
                    MemoryStream stream = new MemoryStream();
                    // Read
                    if (file.ReadAllBytes(stream, 102400, false))
                    {
                        // If we have data
                        stream.Position = 0;
                        // The parser is told whether the path ends in "iTunesCDB". A session is
                        // created only when parsing produced a database; a null file, a failed
                        // read or any exception gives null.
                        using (BinaryReader reader = new BinaryReader(stream))
                            database = ItunesDatabase.ReadData(reader, file.PathOnDevice.EndsWith("iTunesCDB"));
                    }
                }
                // Failed
                catch { }
            }
            // Not applicable
            if (database == null)
                return null;
            // Session
            return new DatabaseSession(mediaDbName, database, region);
        }

        /// <summary>
        /// Gets a temporary path on the device for the media provided.
        /// </summary>
        /// <param name="pathInLibrary">The path in media directory.</param>
        /// <param name="sectionType">The section type of the file.</param>
        /// <returns>A temporary path with the file's extension.</returns>
        internal static string CreateTempFilePath(string pathInLibrary, TracksSectionType sectionType)
        {
            // Create a temp name
            return string.Format(TempFolderPath + "/{0}{1}", Guid.NewGuid().ToString(), Path.GetExtension(pathInLibrary));
        }

        /// <summary>
        /// Gets the track section type for a given file extension.
        /// </summary>
        /// <param name="ext">The original file's extension.</param>
        /// <returns>The track section type, or Unknown if not found.</returns>
        public static TracksSectionType GetSectionTypeForExtension(string ext)
        {
            // Setup
            string extLower = ext.ToLower();
            // Depends
            switch (extLower)
            {
                // Audio
                case ".mp3":
                case ".m4a":
                case ".aac":
                case ".wav":
                case ".flac":
                case ".aif":
                case ".aiff":
                case ".wma":
                case ".ogg":
                case ".oga":
                case ".dff":
                case ".tta":
                case ".tak":
                case ".wv":
                case ".dsf":
                case ".cue":
                case ".ape":
                    // Matching runs on the lowered extension, so ".MP3" counts as Audio, but "mp3"
                    // without the dot falls to Unknown. A null extension throws at ToLower before
                    // the switch is reached. Cue sheets are classed as Audio here.
                    return TracksSectionType.Audio;
                // Video
                case ".mp4":
                case ".m4v":
                case ".mov":
                case ".avi":
                case ".mkv":
                case ".wmv":
                case ".dv":
                case ".webm":
                case ".mpeg":
                case ".mpg":
                case ".flv":
                case ".3gp":
                case ".m2ts":
                case ".ts":
                case ".mpe":
                case ".mts":
                case ".rm":
                case ".rmvb":
                case ".vob":
                case ".srt":
                case ".ass":
                case ".ssa":
                case ".m2v":
                    // Subtitle extensions such as .srt, .ass and .ssa are classed as Video
                    // together with the container formats.
                    return TracksSectionType.Video;
                // Audiobook
                case ".m4b":
                    // .m4b is the one extension classed as Audiobook, even though
                    // GetFileTypeDescription gives it the same description as .m4a.
                    return TracksSectionType.Audiobook;
                // Ringtone
                case ".m4r":
                    // .m4r is the one extension classed as Ringtone.
                    return TracksSectionType.Ringtone;
                // Book
                case ".pdf":
                case ".epub":
                    // Both .pdf and .epub map to Book; ImportTrack later splits Book into PdfBook
                    // or EpubBook by looking at the extension again.
                    return TracksSectionType.Book;
                // Unknown
                default:
                    // Some extensions that get a type above, such as .flac or .mkv, have no entry
                    // in GetFileTypeDescription, which returns null for them.
                    return TracksSectionType.Unknown;
            }
        }

        /// <summary>
        /// Gets the file type description for a given file extension.
        /// </summary>
        /// <param name="ext">The original file's extension.</param>
        /// <returns>The file type description, or null if not found.</returns>
        internal static string GetFileTypeDescription(string ext)
        {
            // Audio
            if (string.Equals(ext, ".mp3", StringComparison.OrdinalIgnoreCase))
                return "MPEG audio file";
            // AAC
            else if (string.Equals(ext, ".m4a", StringComparison.OrdinalIgnoreCase) || string.Equals(ext, ".aac", StringComparison.OrdinalIgnoreCase))
                return "AAC audio file";
            // WAV
            else if (string.Equals(ext, ".wav", StringComparison.OrdinalIgnoreCase))
                return "WAV audio file";

            // Video
            else if (string.Equals(ext, ".mp4", StringComparison.OrdinalIgnoreCase) || string.Equals(ext, ".m4v", StringComparison.OrdinalIgnoreCase))
                return "MPEG-4 video file";
            // MOV
            else if (string.Equals(ext, ".mov", StringComparison.OrdinalIgnoreCase))
                return "QuickTime movie file";
            
            // Audiobook
            else if (string.Equals(ext, ".m4b", StringComparison.OrdinalIgnoreCase))
                return "AAC audio file";
            // Ringtone
            else if (string.Equals(ext, ".m4r", StringComparison.OrdinalIgnoreCase))
                return "Ringtone";
            
            // PDF
            else if (string.Equals(ext, ".pdf", StringComparison.OrdinalIgnoreCase))
                return "PDF document";
            // EPUB
            else if (string.Equals(ext, ".epub", StringComparison.OrdinalIgnoreCase))
                return "Book";
            
            // None
            return null;
        }

        /// <summary>
        /// Adds a track to the device's media database, together with an entry in the master playlist.
        /// </summary>
        /// <param name="library">The media library.</param>
        /// <param name="sourceTrack">The track to add.</param>
        /// <returns>The imported track, or null if this fails.</returns>
        internal static ImportedTrack ImportTrack(IMediaLibrary library, SourceTrack sourceTrack)
        {
            // Source data
            long trackId = sourceTrack.Id;
            TrackMetadata metadata = sourceTrack.Metadata;
            string pathInLibrary = sourceTrack.PathInLibrary;
            // Only the presence of artwork is used here; it sets the artwork count and flag, and
            // no artwork data is written.
            bool hasArtwork = sourceTrack.Artwork != null;
            // The compilation flag comes from the wrapped Track of the source, not from its
            // Metadata like the other fields.
            bool isCompilation = sourceTrack.Track.IsCompilation;
            //Load again
            var mediaDB = library.GetDatabase();
            // The database returned here is changed in place, and nothing in this method writes it
            // to the device.
            if (mediaDB != null)
            {
                // The `as` cast gives null when the Tracks block's content is not a TracksBlock,
                // and the method then returns null without changes.
                var tracksBlock = mediaDB.Blocks.Find(item => item.Type == ListBlock.ListBlockType.Tracks).Content as TracksBlock;
                if (tracksBlock != null)
                {
                    // New track
                    Track track = new Track();
                    track.TrackNumber = metadata.TrackNumber;
                    track.TrackCount = metadata.TrackCount;
                    track.CdNumber = metadata.DiscNumber;
                    track.Year = metadata.Year;
                    track.CdCount = metadata.DiscCount;
                    // Duration is stored as whole milliseconds, so 3 minutes 30.5 seconds becomes
                    // 210500.
                    track.Length = (uint)metadata.Duration.TotalMilliseconds;
                    track.Bitrate = (uint)metadata.AudioBitrate;
                    // A null or false IsVideo gives 0; only an explicit true gives 1.
                    track.IsMovie = (byte)(metadata.IsVideo == true ? 1 : 0);
                    track.ArtworkCount = (ushort)(hasArtwork ? 1 : 0);
                    // Tracks with artwork get the flag 1 and tracks without it get 2, not 0.
                    track.HasArtwork = (byte)(hasArtwork ? 1 : 2);
                    // Both audio podcasts and video podcasts set the podcast flag.
                    track.IsPodcast = (byte)(metadata.Type == TracksSectionType.Podcast || metadata.Type == TracksSectionType.VideoPodcast ? 1 : 0);
                    track.IsCompilation = (byte)(isCompilation ? 1 : 0);
                    // The extension must include its leading dot, which is dropped before
                    // upper-casing, so ".m4a" becomes "M4A".
                    track.FileTypeCode = metadata.Extension.Substring(1).ToUpper();
                    track.Size = (uint)metadata.FileSize;
                    track.ID = trackId;

                    // Next local id
                    int maxLocalId = 1;
                    for (int i = 0; i < tracksBlock.Tracks.Count; i++)
                    {
                        if (tracksBlock.Tracks[i].LocalId > maxLocalId)
                            maxLocalId = tracksBlock.Tracks[i].LocalId;
                    }
                    track.LocalId = maxLocalId + 1;
                    // Both dates come from one metadata timestamp, so a fresh import has equal
                    // added and modified dates.
                    track.DateAdded = track.DateModified = metadata.Timestamp;

                    // Media type
                    switch (metadata.Type)
                    {
                        // Section types with no case of their own, Unknown among them, fall to the
                        // default and are stored as Audio.
                        case TracksSectionType.Audio:
                            track.MediaType = Track.TrackType.Audio;
                            break;
                        case TracksSectionType.Video:
                            track.MediaType = Track.TrackType.Video;
                            break;
                        case TracksSectionType.HomeVideos:
                            track.MediaType = Track.TrackType.HomeVideos;
                            break;
                        case TracksSectionType.AudioAndVideo:
                            track.MediaType = Track.TrackType.MusicVideo;
                            break;
                        case TracksSectionType.Podcast:
                            track.MediaType = Track.TrackType.Podcast;
                            break;
                        case TracksSectionType.VideoPodcast:
                            track.MediaType = Track.TrackType.VideoPodcast;
                            break;
                        case TracksSectionType.TVShow:
                            track.MediaType = Track.TrackType.TVShow;
                            break;
                        case TracksSectionType.Book:
                            // A Book's media type depends on the extension alone, matched
                            // case-insensitively; anything other than .pdf, not only .epub,
                            // becomes EpubBook.
                            if (string.Equals(metadata.Extension, ".pdf", StringComparison.OrdinalIgnoreCase))
                                track.MediaType = Track.TrackType.PdfBook;
                            else
                                track.MediaType = Track.TrackType.EpubBook;
                            break;
                        case TracksSectionType.Audiobook:
                            track.MediaType = Track.TrackType.Audiobook;
                            break;
                        case TracksSectionType.Ringtone:
                            track.MediaType = Track.TrackType.Ringtone;
                            break;
                        case TracksSectionType.ItunesU:
                            // ITunesU splits on IsVideo, and a null value counts as audio.
                            if (metadata.IsVideo == true)
                                track.MediaType = Track.TrackType.ITunesUVideo;
                            else
                                track.MediaType = Track.TrackType.ITunesU;
                            break;
                        case TracksSectionType.VoiceMemo:
                            track.MediaType = Track.TrackType.VoiceMemo;
                            break;
                        default:
                            track.MediaType = Track.TrackType.Audio;
                            break;
                    }

                    // Strings
                    CopyDataObject(track.DataObjects, DataObject.DataObjectType.Title, metadata.Title);
                    // The sort entries are written only when they differ from the main value, so a
                    // track whose sort title equals its title gets no TitleSort object.
                    CopyDataObjectSort(track.DataObjects, DataObject.DataObjectType.TitleSort, metadata.SortTitle, metadata.Title);
                    CopyDataObject(track.DataObjects, DataObject.DataObjectType.Album, metadata.Album);
                    CopyDataObjectSort(track.DataObjects, DataObject.DataObjectType.AlbumSort, metadata.SortAlbum, metadata.Album);
                    CopyDataObject(track.DataObjects, DataObject.DataObjectType.Artist, metadata.Artist);
                    CopyDataObjectSort(track.DataObjects, DataObject.DataObjectType.ArtistSort, metadata.SortArtist, metadata.Artist);
                    CopyDataObject(track.DataObjects, DataObject.DataObjectType.AlbumArtist, metadata.AlbumArtist);
                    CopyDataObjectSort(track.DataObjects, DataObject.DataObjectType.AlbumArtistSort, metadata.SortAlbumArtist, metadata.AlbumArtist);
                    CopyDataObject(track.DataObjects, DataObject.DataObjectType.Composer, metadata.Composer);
                    CopyDataObjectSort(track.DataObjects, DataObject.DataObjectType.ComposerSort, metadata.SortComposer, metadata.Composer);
                    CopyDataObject(track.DataObjects, DataObject.DataObjectType.Genre, metadata.Genre);
                    CopyDataObject(track.DataObjects, DataObject.DataObjectType.Comment, metadata.Comment);
                    // The library path is stored with colons as separators and a leading colon, so
                    // "Music/a/b.mp3" becomes ":Music:a:b.mp3".
                    CopyDataObject(track.DataObjects, DataObject.DataObjectType.Location, ":" + pathInLibrary.Replace('/', ':'));
                    CopyDataObject(track.DataObjects, DataObject.DataObjectType.Filetype, metadata.FileKind);

                    // Master playlist
                    var playlist = mediaDB.GetMasterPlaylist();
                    // Without a master playlist the track is still added to the tracks block, just
                    // with no playlist entry.
                    if (playlist != null)
                    {
                        PlaylistItem playlistItem = new PlaylistItem();
                        // The playlist item points at the track by both its ID and its LocalId;
                        // RemoveTrack matches on either one.
                        playlistItem.TrackLocalId = track.LocalId;
                        playlistItem.TrackId = track.ID;
                        playlistItem.DateAdded = track.DateAdded;
                        // Next position
                        int maxPosition = 0;
                        // Items without a position object are skipped. Positions 1, 2 and 5 give
                        // the new item position 6, and an empty playlist gives position 1.
                        for (int i = 0; i < playlist.Items.Count; i++)
                        {
                            var positionObject = playlist.Items[i].DataObjects.Find(dataObject => dataObject.Type == DataObject.DataObjectType.PlaylistItemPosition);
                            if (positionObject != null)
                            {
                                var position = positionObject.KindOfObject as PlaylistItemPositionData;
                                if (position != null && position.Position > maxPosition)
                                    maxPosition = position.Position;
                            }
                        }
                        UpdatePlaylistPosition(playlistItem.DataObjects, maxPosition + 1);
                        // The playlist item is added before the track goes into the tracks block,
                        // but both changes happen in the same call with nothing in between that
                        // can fail.
                        playlist.Items.Add(playlistItem);
                    }

                    // Add
                    tracksBlock.Tracks.Add(track);
                    // The lookup runs after the track is in the block, so the library can see the
                    // new track by its ID.
                    return library.GetImportedTrack(track.ID);
                }
            }
            return null;
        }

        /// <summary>
        /// Null values add nothing, so missing metadata leaves the string out instead of storing an
        /// empty entry.
        /// </summary>
        private static void CopyDataObject(List<DataObject> dataObjects, DataObject.DataObjectType type, string value)
        {
            if (value != null)
                dataObjects.Add(new DataObject { Type = type, KindOfObject = new StringData { InfoString = value } });
        }
        /// <summary>
        /// With a null sort value and a non-null source the values differ, but CopyDataObject then
        /// skips the null, so no sort entry is written either.
        /// </summary>
        private static void CopyDataObjectSort(List<DataObject> dataObjects, DataObject.DataObjectType type, string sort, string src)
        {
            if (sort != src)
                MediaSync.CopyDataObject(dataObjects, type, sort);
        }
        /// <summary>
        /// The position is always added as a new object; the caller passes a fresh item, so no old
        /// position has to be removed first.
        /// </summary>
        private static void UpdatePlaylistPosition(List<DataObject> dataObjects, int newPosition)
        {
            dataObjects.Add(new DataObject { Type = DataObject.DataObjectType.PlaylistItemPosition, KindOfObject = new PlaylistItemPositionData { Position = newPosition } });
        }

        /// <summary>
        /// Every object of the given type is removed, so a later add leaves exactly one of that
        /// type.
        /// </summary>
        private static void DeleteDataObjectType(List<DataObject> dataObjects, DataObject.DataObjectType type)
        {
            int count = dataObjects.RemoveAll(dataObject => dataObject.Type == type);
        }

        /// <summary>
        /// Writes a CDB media database to a file on the device.
        /// </summary>
        /// <param name="oldMediaDatabase">The old media database file that was read.</param>
        /// <param name="newMediaDatabase">The file to save the new media database to.</param>
        /// <param name="mediaDB">The media database to save.</param>
        /// <returns>true if it was able to successfully save to the device.</returns>
        internal static bool WriteCdbDatabase(AfcFile oldMediaDatabase, AfcFile newMediaDatabase, CdbDatabase mediaDB)
        {
            // Default
            bool saved = false;
            // Make sure
            if (oldMediaDatabase != null)
            {
                // Make sure
                if ((newMediaDatabase != null) && (mediaDB != null))
                {
                    // Try
                    try
                    {
                        // Streams
                        MemoryStream stream = new MemoryStream();
                        // Read
                        oldMediaDatabase.ReadAllBytes(stream, 4096, false);
                        // Use the stream
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            // Write
                            mediaDB.WriteData(writer);
                            // Write to device
                            bool success = newMediaDatabase.WriteAllBytes(stream, 4096, true);
                            // Unlock
                            newMediaDatabase.Unlock();
                            // Saved
                            saved = success;
                        }
                    }
                    // Ignore
                    catch (Exception)
                    {
                        // Failed
                        saved = false;
                    }
                }
            }
            // Return
            return saved;
        }

        /// <summary>
        /// Serializes the library's database with the file's protection key and writes it to the
        /// device. Returns false when no database is loaded, the write fails or an exception is
        /// thrown.
        /// </summary>
        internal static bool WriteItunesDatabase(AfcFile file, IMediaLibrary library, Common.Core.Func<byte[], byte[], byte[]> genKey4, out bool isRestored)
        {
            //Default
            bool saved = false;
            //Save
            var mediaDB = library.GetDatabase();
            // With no database loaded nothing is written, and both results are false.
            if (mediaDB != null)
            {
                try
                {
                    //Hex 2 binary
                    var keyHex = file.Attributes.Protection.KeyHex;
                    // The key is built from hex pairs, so "0A1F" gives the bytes 0x0A and 0x1F.
                    // With an odd number of characters the last one is ignored, and a character
                    // that is not hex throws, which the catch turns into false.
                    var mediaDBKey = new byte[keyHex.Length / 2];
                    for (var i = 0; i < mediaDBKey.Length; i++)
                    {
                        mediaDBKey[i] = Convert.ToByte(keyHex.Substring(2 * i, 2), 16);
                    }

                    //Write with the key
                    using (var encryptedFile = new MemoryStream())
                    {
                        using (var writer = new BinaryWriter(encryptedFile))
                        {
                            // isRestored is set by the serializer; if the write to the device
                            // throws afterwards, the catch resets it to false.
                            mediaDB.WriteData(writer, mediaDBKey, genKey4, out isRestored);
                            // The whole serialized buffer goes to the device in one call, and its
                            // result becomes the method's result.
                            saved = file.WriteAllBytes(encryptedFile, 4096, true);
                        }
                    }
                }
                catch (Exception)
                {
                    // An out parameter must be set on every path, so the catch sets isRestored
                    // even when the serializer already did.
                    saved = false;
                    isRestored = false;
                }
            }
            else
            {
                saved = false;
                isRestored = false;
            }
            return saved;
        }

        /// <summary>
        /// Removes the track with this ID from the tracks block and its entries from both playlist
        /// blocks. It returns true only when a track was found; the change stays in memory until
        /// the database is written.
        /// </summary>
        internal static bool RemoveTrack(IMediaLibrary library, long trackId)
        {
            //Load again
            var mediaDB = library.GetDatabase();
            if (mediaDB != null)
            {
                var tracksBlock = mediaDB.Blocks.Find(item => item.Type == ListBlock.ListBlockType.Tracks).Content as TracksBlock;
                if (tracksBlock != null)
                {
                    // Only the first track with a matching ID is removed.
                    var track = tracksBlock.Tracks.Find(item2 => item2.ID == trackId);
                    if (track != null)
                    {
                        tracksBlock.Tracks.Remove(track);
                        // The track is cleaned out of both the Playlists and the Playlists2
                        // blocks, so neither block still points at it.
                        DeleteDataObjectsTrackData(track, mediaDB.Blocks.Find(item => item.Type == ListBlock.ListBlockType.Playlists));
                        DeleteDataObjectsTrackData(track, mediaDB.Blocks.Find(item => item.Type == ListBlock.ListBlockType.Playlists2));
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A missing block or content that is not a PlaylistsBlock leaves the playlists as they
        /// are.
        /// </summary>
        private static void DeleteDataObjectsTrackData(Track track, ListBlock playlistItems)
        {
            if (playlistItems != null)
            {
                PlaylistsBlock playlists = playlistItems.Content as PlaylistsBlock;
                if (playlists != null)
                {
                    for (int i = 0; i < playlists.Playlists.Count; i++)
                    {
                        var playlist = playlists.Playlists[i];
                        // The loop runs backwards so that RemoveAt does not shift items that are
                        // still to be checked.
                        for (int j = playlist.Items.Count - 1; j >= 0; j--)
                        {
                            var playlistItem = playlist.Items[j];
                            // An item is removed when either its ID or its local ID matches, so an
                            // item carrying a stale ID is still removed if the local ID matches.
                            if (playlistItem.TrackId == track.ID || playlistItem.TrackLocalId == track.LocalId)
                            {
                                playlist.Items.RemoveAt(j);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the title and its sort form are refreshed from the source metadata; other fields
        /// keep the values stored at import. It returns null when there is no database or no track
        /// with the source ID.
        /// </summary>
        internal static ImportedTrack UpdateTrackMetadata(IMediaLibrary library, SourceTrack sourceTrack)
        {
            //Load again
            var mediaDB = library.GetDatabase();
            if (mediaDB != null)
            {
                var tracksBlock = mediaDB.Blocks.Find(item => item.Type == ListBlock.ListBlockType.Tracks).Content as TracksBlock;
                if (tracksBlock != null)
                {
                    var track = tracksBlock.Tracks.Find(item2 => item2.ID == sourceTrack.Id);
                    if (track != null)
                    {
                        //Update title
                        DeleteDataObjectType(track.DataObjects, DataObject.DataObjectType.Title);
                        DeleteDataObjectType(track.DataObjects, DataObject.DataObjectType.TitleSort);
                        // The old title and sort entries are deleted first, so adding them again
                        // leaves one of each. A null new title leaves the track with no title
                        // entry.
                        CopyDataObject(track.DataObjects, DataObject.DataObjectType.Title, sourceTrack.Metadata.Title);
                        CopyDataObjectSort(track.DataObjects, DataObject.DataObjectType.TitleSort, sourceTrack.Metadata.SortTitle, sourceTrack.Metadata.Title);

                        //Updated track
                        return library.GetImportedTrack(track.ID);
                    }
                }
            }
            return null;
        }
    }
}
