/*
 * Fills a TrackInfo from a Spotify track search on artist and title, and falls back to fuzzy and
 * title-only lookups when no result passes the checks. QueryByTitleAndArtist runs the query artist
 * names through RRL and sends one combined search through SpotifyReturner with the shared _token.
 * It keeps the indexes of result items whose album artists equal a query artist. It then walks
 * those items in result order and copies the first one whose name fits the title into info. Only
 * when nothing was copied does it call TryLevenshteinSearch and, if that also fails, QueryByTitle.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace WALTR.Services.ContentRecognition
{
    internal partial class SpotifyWrapper : ArtworkDetectorBase
    {
        /// <summary>
        /// Writes into the caller's info in place through ref. On a match the fields come from the
        /// chosen item's first track artist, album name, first album image URL, album year via
        /// GetAlbumYear and track number.
        /// </summary>
        private void QueryByTitleAndArtist(ref TrackInfo info, string title, string artist)
        {
            // Query artists are split on ',' first, so a name with both ',' and '&' is split only
            // on commas: "A & B, C" gives pieces "A & B" and " C", each passed through RRL.
            List<string> queryArtists = new List<string>();
            string search = RRL(artist + " " + title, true);
            if (artist.Contains(','))
            {
                queryArtists = artist.Split(',').ToList();
                for (int i = 0; i < queryArtists.Count; i++)
                {
                    queryArtists[i] = RRL(queryArtists[i], true);
                }
            }
            else if (artist.Contains('&'))
            {
                queryArtists = artist.Split('&').ToList();
                for (int i = 0; i < queryArtists.Count; i++)
                {
                    queryArtists[i] = RRL(queryArtists[i], true);
                }
            }
            else
            {
                queryArtists.Add(RRL(artist, true));
            }

            // Stays false unless a result item is copied into info, and it alone decides whether
            // the fallbacks run.
            bool find = false;

            SpotifyReturner spotifyReturner = new SpotifyReturner(_token, search);

            // A null Data skips straight to the fallbacks.
            if (spotifyReturner.Data != null)
            {
                // Holds indexes of items with a matching album artist, each once and in result
                // order, so the earliest result is tried first.
                List<int> tracksIndexes = new List<int>();
                int trackCount = spotifyReturner.Data["tracks"]["items"].Length;

                for (int key = 0; key < trackCount; key++)
                {
                    // Matching uses the album's artists, while info.Artist later takes the track's
                    // first artist.
                    int artistsOnTrackCount = spotifyReturner.Data["tracks"]["items"][key]["album"]["artists"].Length;
                    for (int key2 = 0; key2 < artistsOnTrackCount; key2++)
                    {
                        bool isCyrillicFind = false;
                        string cyrillicName = string.Empty;

                        // Symbols matched by _patternSupportSymbols become '+' and the name is
                        // lowercased, so it can be compared by exact Equals with the RRL-processed
                        // query artists.
                        string artistName = Regex.Replace((string)spotifyReturner.Data["tracks"]["items"][key]["album"]["artists"][key2]["name"].ToString(), _patternSupportSymbols, "+").ToLower();

                        // For a name with any Cyrillic letter, the ConvertToLatin form is kept as
                        // a second candidate for the comparison.
                        if (Regex.IsMatch(artistName, "\\p{IsCyrillic}"))
                        {
                            isCyrillicFind = true;
                            cyrillicName = ConvertToLatin(artistName);
                        }

                        foreach (string queryArtist in queryArtists)
                        {
                            if (queryArtist.Equals(artistName))
                            {
                                if (!tracksIndexes.Contains(key))
                                {
                                    tracksIndexes.Add(key);
                                }
                                // The index is already recorded, so the Cyrillic comparison for
                                // this query artist is skipped.
                                continue;
                            }
                            if (isCyrillicFind)
                            {
                                if (queryArtist.Equals(cyrillicName))
                                {
                                    if (!tracksIndexes.Contains(key))
                                    {
                                        tracksIndexes.Add(key);
                                    }
                                }
                            }
                        }
                    }
                }

                if (trackCount > 0)
                {
                    if (tracksIndexes.Count > 0)
                    {
                        for (int key = 0; key < tracksIndexes.Count; key++)
                        {
                            // Candidate names go through RRL with false, unlike the query strings,
                            // and are then compared against the lowercased raw title.
                            string trackName = RRL(spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["name"].ToString(), false);

                            // A name with inner '+' separators matches only if every piece occurs
                            // in the title. For example, pieces "love" and "song" against "Love
                            // Song" give 2 of 2. Names with a leading or trailing '+' go
                            // straight to the containment checks.
                            if (trackName.Contains("+"))
                            {
                                if (!trackName.StartsWith("+"))
                                {
                                    if (!trackName.EndsWith("+"))
                                    {
                                        // Consecutive '+' produce empty pieces, and an empty piece
                                        // always counts as found because every string contains the
                                        // empty string.
                                        List<string> trackNamePieces = trackName.Split('+').ToList();
                                        int matchedPieces = 0;
                                        foreach (string piece in trackNamePieces)
                                        {
                                            if (title.ToLower().Contains(piece)) matchedPieces++;
                                        }
                                        if (matchedPieces == trackNamePieces.Count)
                                        {
                                            find = true;
                                            info.Artist = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["artists"][0]["name"]?.ToString();
                                            info.Title = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["name"]?.ToString();
                                            info.Album = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["album"]["name"]?.ToString();
                                            info.Artwork = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["album"]["images"][0]["url"]?.ToString();
                                            info.Year = GetAlbumYear(spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["album"]["href"]?.ToString());
                                            info.Track = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["track_number"];
                                            break;
                                        }
                                        // A name with inner '+' that fails the piece test skips
                                        // both containment checks and moves on to the next
                                        // candidate.
                                        continue;
                                    }
                                }
                            }

                            // Containment is accepted in either direction. For title "Hi", a
                            // processed name "hiya" passes here. For title "Hello Again", a name
                            // "hello" passes the next check, since "hello again" contains "hello".
                            if (trackName.Contains(title.ToLower()))
                            {
                                find = true;
                                info.Artist = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["artists"][0]["name"]?.ToString();
                                info.Title = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["name"]?.ToString();
                                info.Album = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["album"]["name"]?.ToString();
                                info.Artwork = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["album"]["images"][0]["url"]?.ToString();
                                info.Year = GetAlbumYear(spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["album"]["href"]?.ToString());
                                info.Track = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["track_number"];
                                // break ends the candidate loop, so the first passing candidate
                                // wins even if later ones also fit.
                                break;
                            }

                            if (title.ToLower().Contains(trackName))
                            {
                                find = true;
                                info.Artist = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["artists"][0]["name"]?.ToString();
                                info.Title = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["name"]?.ToString();
                                info.Album = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["album"]["name"]?.ToString();
                                info.Artwork = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["album"]["images"][0]["url"]?.ToString();
                                info.Year = GetAlbumYear(spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["album"]["href"]?.ToString());
                                info.Track = spotifyReturner.Data["tracks"]["items"][tracksIndexes[key]]["track_number"];
                                break;
                            }

                        }
                    }
                }
            }
            // Reached when Data is null, the search returned no items, no album artist matched, or
            // no candidate name passed the title checks.
            if (!find)
            {
                // Item1 is the success flag, and Items 2 to 7 map in order to Artist, Title,
                // Album, Artwork, Year and Track.
                var fuzzyData = TryLevenshteinSearch(artist, title);
                if (fuzzyData.Item1)
                {
                    info.Artist = fuzzyData.Item2;
                    info.Title = fuzzyData.Item3;
                    info.Album = fuzzyData.Item4;
                    info.Artwork = fuzzyData.Item5;
                    info.Year = fuzzyData.Item6;
                    info.Track = fuzzyData.Item7;
                    // Returning here keeps QueryByTitle from running after a fuzzy hit.
                    return;
                }
                // Last resort searches by title alone, without the artist.
                QueryByTitle(ref info, title);
            }
        }

    }
}
