/*
 * Looks up a track on the Spotify Web API when the artist and title may be misspelled. It searches
 * by the title alone, then walks up to ten returned tracks. It accepts the first track whose title
 * words fit the query and whose album artist lies within Levenshtein distance 1 of the given
 * artist. Both inputs pass through RRL first, and each candidate artist passes through RRL with
 * false before the comparison. A match fills one tuple with a found flag, artist, track, album,
 * first artwork URL, year from GetAlbumYear and track number.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Security.Authentication;
using System.Web.Script.Serialization;

namespace WALTR.Services.ContentRecognition
{
    internal partial class SpotifyWrapper : ArtworkDetectorBase
    {
        /// <summary>
        /// Used when the artist or the title may contain mistakes.
        /// </summary>
        private Tuple<bool, string, string, string, string, string, int> TryLevenshteinSearch(string mistakeArtist, string mistakeTitle)
        {
            var validationArtist = RRL(mistakeArtist, true); 
            var validationTitle = RRL(mistakeTitle, true); 

            bool wasFound = false;
            string artistName = null;
            string albumTitle = null;
            string trackName = null;
            string artworkSQ = null;
            string albumYear = null;
            int trackNumber = 0;

            // Only the title goes into the query, so a misspelled artist cannot exclude
            // candidates; the artist is checked afterwards against each result.
            var searchResponse = LoadString($"https://api.spotify.com/v1/search?query={validationTitle}&type=track&limit=10&access_token={_token}");

            if (!string.IsNullOrEmpty(searchResponse))
            {
                // Skips parsing when the raw text holds the zero-total marker with exactly this
                // spacing.
                if (!searchResponse.Contains("total\" : 0"))
                {
                    dynamic jsonSpotifyFoundMusic = new JavaScriptSerializer().Deserialize<dynamic>(searchResponse);
                    if (!jsonSpotifyFoundMusic.Equals(null))
                    {
                        int itemCount = jsonSpotifyFoundMusic["tracks"]["items"].Length;
                        // Starts at 100 so the early exit below cannot fire before any distance is
                        // measured.
                        int artistDistance = 100;

                        for (int i = 0; i < itemCount; i++)
                        {
                            // Needed because the break in the looser word check only leaves that
                            // inner foreach; on the next item this ends the outer loop once a
                            // match was stored.
                            if(artistDistance <= 1)
                            {
                                break;
                            }

                            // Characters matched by _patternSupportSymbols become '+', so the
                            // words in the result's title are joined the same way as in the query
                            // title, e.g. "hello+world+remix".
                            string trackNameBuffer = Regex.Replace(jsonSpotifyFoundMusic["tracks"]["items"][i]["name"].ToString(), _patternSupportSymbols, "+").ToLower();

                            var validationTitleList = validationTitle.Split('+').ToList();

                            // A multiword result title, with '+' between words but not at either
                            // end, takes the strict path where every query word must appear. Any
                            // other title goes to the looser check below, where one shared word is
                            // enough.
                            if (trackNameBuffer.Contains("+"))
                            {
                                if (!trackNameBuffer.StartsWith("+"))
                                {
                                    if (!trackNameBuffer.EndsWith("+"))
                                    {
                                        //Check if well written buffer have these words.
                                        var matchIndex = 0;
                                        foreach (var item in validationTitleList)
                                        {
                                            if (trackNameBuffer.Contains(item))
                                            {
                                                matchIndex++;

                                            }
                                        }
                                        // Matching is substring containment. With query
                                        // "hello+world", the buffer "hello+world+remix" holds both
                                        // words, so matchIndex 2 equals the count 2 and the artist
                                        // is checked.
                                        if (matchIndex == validationTitleList.Count)
                                        {
                                            // The comparison uses the album's first artist, while
                                            // the stored name below comes from the track's own
                                            // first artist.
                                            artistDistance = GetLevenshteinDistance(validationArtist, RRL(jsonSpotifyFoundMusic["tracks"]["items"][i]["album"]["artists"][0]["name"].ToString(), false));
                                            
                                            if (artistDistance <= 1)
                                            {
                                                wasFound = true;
                                                artistName = jsonSpotifyFoundMusic["tracks"]["items"][i]["artists"][0]["name"]?.ToString();
                                                trackName = jsonSpotifyFoundMusic["tracks"]["items"][i]["name"]?.ToString();
                                                albumTitle = jsonSpotifyFoundMusic["tracks"]["items"][i]["album"]["name"]?.ToString();
                                                artworkSQ = jsonSpotifyFoundMusic["tracks"]["items"][i]["album"]["images"][0]["url"]?.ToString();
                                                albumYear = GetAlbumYear(jsonSpotifyFoundMusic["tracks"]["items"][i]["album"]["href"]?.ToString());
                                                trackNumber = jsonSpotifyFoundMusic["tracks"]["items"][i]["track_number"];
                                                // Leaves the loop over results, so the first
                                                // qualifying item wins.
                                                break;
                                            }
                                        }
                                        // A strict-path item never falls through to the looser
                                        // check, whether it matched or not.
                                        continue;
                                    }
                                }
                            }
                            // Each query word found in the buffer triggers the same artist
                            // comparison. A result titled "hello" is enough even when the query
                            // was "hello+world".
                            foreach (var item in validationTitleList)
                            {
                                if (trackNameBuffer.Contains(item))
                                {
                                    artistDistance = GetLevenshteinDistance(validationArtist, RRL(jsonSpotifyFoundMusic["tracks"]["items"][i]["album"]["artists"][0]["name"].ToString(), false));
                                    if (artistDistance <= 1)
                                    {
                                        wasFound = true;
                                        artistName = jsonSpotifyFoundMusic["tracks"]["items"][i]["artists"][0]["name"]?.ToString();
                                        trackName = jsonSpotifyFoundMusic["tracks"]["items"][i]["name"]?.ToString();
                                        albumTitle = jsonSpotifyFoundMusic["tracks"]["items"][i]["album"]["name"]?.ToString();
                                        artworkSQ = jsonSpotifyFoundMusic["tracks"]["items"][i]["album"]["images"][0]["url"]?.ToString();
                                        albumYear = GetAlbumYear(jsonSpotifyFoundMusic["tracks"]["items"][i]["album"]["href"]?.ToString());
                                        trackNumber = jsonSpotifyFoundMusic["tracks"]["items"][i]["track_number"];
                                        break;
                                    }
                                }
                            }                  
                        }
                    }
                }
            }

            // When nothing matched this holds false, five nulls and 0.
            return new Tuple<bool, string, string, string, string, string, int>(wasFound, artistName, trackName, albumTitle, artworkSQ, albumYear, trackNumber);
        }
    }
}
