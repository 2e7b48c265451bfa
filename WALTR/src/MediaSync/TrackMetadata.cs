/*
 * Gathers one track's tags, artwork, people and technical details in memory as a mutable object
 * with plain get/set pairs and no XML mapping. Reference members start as null, the native pointer
 * as IntPtr.Zero, the flag as false and every long at 0. Nothing separates an unassigned value
 * from one explicitly set to null or 0. No accessor checks ranges or consistency between fields.
 */
using System;
using System.Collections.Generic;

namespace MediaSync
{
    internal class TrackMetadata
    {
        /// <summary>
        /// Holds the address only; this class does not fetch or validate it.
        /// </summary>
        Uri posterUri=null;
        internal Uri PosterUri
        {
            get { return posterUri; }
            set { posterUri = value; }
        }
        /// <summary>
        /// Raw image bytes, null by default. The getter returns the stored array, not a copy, so
        /// writes through it change this object.
        /// </summary>
        byte[] artwork = null;
        internal byte[] Artwork
        {
            get { return artwork; }
            set { artwork = value; }
        }
        /// <summary>
        /// Only a stored flag; nothing in this class selects or crops artwork by it.
        /// </summary>
        bool preferLandscapeArtwork = false;
        internal bool PreferLandscapeArtwork
        {
            get { return preferLandscapeArtwork; }
            set { preferLandscapeArtwork = value; }
        }
        /// <summary>
        /// Kept as an unparsed string; no rating rules are applied here.
        /// </summary>
        string extendedContentRating;
        internal string ExtendedContentRating
        {
            get { return extendedContentRating; }
            set { extendedContentRating = value; }
        }
        /// <summary>
        /// The four people lists start null rather than empty, so callers must check before
        /// enumerating or adding. The setter keeps the caller's list instance, so later changes to
        /// that list show up here.
        /// </summary>
        List<string> cast;
        internal List<string> Cast
        {
            get { return cast; }
            set { cast = value; }
        }
        List<string> directors;
        internal List<string> Directors
        {
            get { return directors; }
            set { directors = value; }
        }
        List<string> producers;
        internal List<string> Producers
        {
            get { return producers; }
            set { producers = value; }
        }
        List<string> screenWriters;
        internal List<string> ScreenWriters
        {
            get { return screenWriters; }
            set { screenWriters = value; }
        }
        /// <summary>
        /// Starts as IntPtr.Zero. This class neither allocates nor releases what it points to, and
        /// copying the object copies only the address.
        /// </summary>
        IntPtr trackPtr = IntPtr.Zero;
        internal IntPtr TrackPtr
        {
            get { return trackPtr; }
            set { trackPtr = value; }
        }
        /// <summary>
        /// Text tags have no default and stay null until set; null and empty strings are both
        /// accepted unchanged.
        /// </summary>
        string title;
        internal string Title
        {
            get { return title; }
            set { title = value; }
        }
        string album;
        internal string Album
        {
            get { return album; }
            set { album = value; }
        }
        string artist;
        internal string Artist
        {
            get { return artist; }
            set { artist = value; }
        }
        string albumArtist;
        internal string AlbumArtist
        {
            get { return albumArtist; }
            set { albumArtist = value; }
        }
        string grouping;
        internal string Grouping
        {
            get { return grouping; }
            set { grouping = value; }
        }
        string composer;
        internal string Composer
        {
            get { return composer; }
            set { composer = value; }
        }
        string comment;
        internal string Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        string genre;
        internal string Genre
        {
            get { return genre; }
            set { genre = value; }
        }
        string copyright;
        internal string Copyright
        {
            get { return copyright; }
            set { copyright = value; }
        }
        string description;
        internal string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// Separate from Description; nothing here derives, truncates or links one from the other.
        /// </summary>
        string descriptionLong;
        internal string DescriptionLong
        {
            get { return descriptionLong; }
            set { descriptionLong = value; }
        }
        string seriesName;
        internal string SeriesName
        {
            get { return seriesName; }
            set { seriesName = value; }
        }
        long year = 0;
        internal long Year
        {
            get { return year; }
            set { year = value; }
        }
        /// <summary>
        /// Track and disc numbers and their counts are independent longs. For example, TrackNumber
        /// 12 with TrackCount 10 is stored as given.
        /// </summary>
        long trackNumber = 0;
        internal long TrackNumber
        {
            get { return trackNumber; }
            set { trackNumber = value; }
        }
        long trackCount = 0;
        internal long TrackCount
        {
            get { return trackCount; }
            set { trackCount = value; }
        }
        long discNumber = 0;
        internal long DiscNumber
        {
            get { return discNumber; }
            set { discNumber = value; }
        }
        long discCount = 0;
        internal long DiscCount
        {
            get { return discCount; }
            set { discCount = value; }
        }
        long tempo = 0;
        internal long Tempo
        {
            get { return tempo; }
            set { tempo = value; }
        }
        /// <summary>
        /// A long rather than a bool, so any value, such as 2 or -1, is stored unchanged; nothing
        /// folds it to 0 or 1.
        /// </summary>
        long isCompilation = 0;
        internal long IsCompilation
        {
            get { return isCompilation; }
            set { isCompilation = value; }
        }
        /// <summary>
        /// AudioFormat and MediaType are raw numeric codes; this class attaches no meaning to their
        /// values.
        /// </summary>
        long audioFormat = 0;
        internal long AudioFormat
        {
            get { return audioFormat; }
            set { audioFormat = value; }
        }
        long channels = 0;
        internal long Channels
        {
            get { return channels; }
            set { channels = value; }
        }
        long bitRate = 0;
        internal long BitRate
        {
            get { return bitRate; }
            set { bitRate = value; }
        }
        long sampleRate = 0;
        internal long SampleRate
        {
            get { return sampleRate; }
            set { sampleRate = value; }
        }
        /// <summary>
        /// Duration and TotalTimeMs are separate fields that nothing here keeps in step. Setting
        /// one leaves the other at its previous value, 0 by default.
        /// </summary>
        long duration = 0;
        internal long Duration
        {
            get { return duration; }
            set { duration = value; }
        }
        long totalTimeMs = 0;
        internal long TotalTimeMs
        {
            get { return totalTimeMs; }
            set { totalTimeMs = value; }
        }
        /// <summary>
        /// Season and episode sort values default to 0 like the other counters.
        /// </summary>
        long seasonNumber = 0;
        internal long SeasonNumber
        {
            get { return seasonNumber; }
            set { seasonNumber = value; }
        }
        long episodeSortId = 0;
        internal long EpisodeSortId
        {
            get { return episodeSortId; }
            set { episodeSortId = value; }
        }
        /// <summary>
        /// A long holds values beyond int's 2,147,483,647 limit.
        /// </summary>
        long filesize = 0;
        internal long Filesize
        {
            get { return filesize; }
            set { filesize = value; }
        }
        long mediaType = 0;
        internal long MediaType
        {
            get { return mediaType; }
            set { mediaType = value; }
        }
    }
}
