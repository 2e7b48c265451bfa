/*
 * Checks small library helpers directly: AesCipher, both as an instance and through its static key
 * methods; the BigEndianReader and CocoaTime conversions; and the FileDownloaderBase contract
 * through a downloader derived in this file. Each test builds its inputs inline and compares them
 * with values worked out by hand, so the tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Media;
using Hashing;
using Xunit;

namespace Backend.Tests
{
    public class AesCipherTests
    {
        /// <summary>
        /// A 32-byte ASCII key and a 16-byte IV: AES uses a 32-byte key as AES-256, and its IV is
        /// one 16-byte block.
        /// </summary>
        static readonly byte[] Key = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");
        static readonly byte[] Iv = Encoding.ASCII.GetBytes("fedcba9876543210");

        [Fact]
        public void InstanceRoundTripsAndWrongKeyGivesNull()
        {
            byte[] plain = Encoding.UTF8.GetBytes("some secret text that spans blocks");
            // The text is 34 bytes, so it spans three 16-byte blocks.
            byte[] encrypted = new AesCipher(Key, Iv).Encrypt(plain, plain.Length);

            Assert.NotEqual(plain, encrypted);
            Assert.Equal(plain, new AesCipher(Key, Iv).Decrypt(encrypted, encrypted.Length));

            byte[] otherKey = (byte[])Key.Clone();
            otherKey[0] ^= 0xFF;
            // Flipping all eight bits of the first key byte must make Decrypt return null instead
            // of bytes.
            Assert.Null(new AesCipher(otherKey, Iv).Decrypt(encrypted, encrypted.Length));
        }

        [Fact]
        public void WithKeyRoundTripsWithZeroIvWhenNoneGiven()
        {
            // 24 bytes: one full 16-byte block plus 8 bytes.
            byte[] plain = Encoding.UTF8.GetBytes("sixteen bytes!!!and more");
            byte[] encrypted = AesCipher.EncryptWithKey(plain, Key, null, false);

            // Passing no IV must give the same ciphertext as passing ZeroIv.
            Assert.Equal(encrypted, AesCipher.EncryptWithKey(plain, Key, AesCipher.ZeroIv, false));
            Assert.Equal(plain, AesCipher.DecryptWithKey(encrypted, Key, null, true));

            // Text that ends like padding, or fills whole blocks, comes back whole.
            foreach (byte[] other in new[] { new byte[] { 0x41, 0x42, 0x01 }, Encoding.ASCII.GetBytes("sixteen bytes!!!") })
            {
                // The first sample is three bytes ending in 0x01; the second is exactly 16 ASCII
                // bytes.
                Assert.Equal(other, AesCipher.DecryptWithKey(AesCipher.EncryptWithKey(other, Key, null, false), Key, null, true));
            }
        }
    }

    public class AppMediaTests
    {
        [Fact]
        public void BigEndianReaderReadsAtOffsets()
        {
            // Nine bytes: offset 0 holds FF, offsets 1 to 4 hold 12 34 56 78, and offsets 5 to 8
            // hold 00 00 00 01. Each read takes a window from its offset and treats the first byte
            // as the most significant.
            byte[] data = { 0xFF, 0x12, 0x34, 0x56, 0x78, 0x00, 0x00, 0x00, 0x01 };

            Assert.Equal(0x1234, BigEndianReader.ReadInt16(data, 1));
            Assert.Equal((ushort)0xFF12, BigEndianReader.ReadUInt16(data, 0));
            Assert.Equal(0x12345678, BigEndianReader.ReadInt32(data, 1));
            Assert.Equal(1u, BigEndianReader.ReadUInt32(data, 5));
            // Bytes 1 to 8 (12 34 56 78 00 00 00 01) read as one 64-bit value.
            Assert.Equal(0x1234567800000001L, BigEndianReader.ReadInt64(data, 1));
            // The four bytes from offset 5 come back reversed: 00 00 00 01 becomes 01 00 00 00.
            Assert.Equal(new byte[] { 0x01, 0x00, 0x00, 0x00 }, BigEndianReader.GetBigEndianBytes(data, 5));
        }

        [Fact]
        public void CocoaTimeCountsFrom2001()
        {
            // 978307200 seconds separate the Unix epoch from the Cocoa epoch, so Cocoa 0 maps to
            // that value and back.
            Assert.Equal(978307200L, CocoaTime.CocoaToUnix(0));
            Assert.Equal(0L, CocoaTime.UnixToCocoa(978307200));
            // 86400 seconds is one day after the Cocoa epoch.
            Assert.Equal(new DateTime(2001, 1, 2), CocoaTime.CocoaSecondsToDateTime(86400));
            // The half second is dropped: 86400.5 seconds comes back as 86400.0.
            Assert.Equal(86400.0, CocoaTime.DateTimeToCocoaSeconds(new DateTime(2001, 1, 2, 0, 0, 0, 500)));
        }
    }

    public class FileDownloaderBaseTests
    {
        /// <summary>
        /// A downloader as the base class's callers write one: it names each file it saves.
        /// </summary>
        class NamingDownloader : FileDownloaderBase
        {
            /// <summary>
            /// Each name that Download received, after SanitizeFileName, in call order.
            /// </summary>
            public readonly List<string> Saved = new List<string>();

            public override bool CanHandle(string sourcePath) => sourcePath.StartsWith("list:");

            public override void Start() => this.Start(new List<DownloadItem>());

            public override void Start(List<DownloadItem> items)
            {
                // The loop keeps the base class's totalFileCount and currentFileIndex in step with
                // the item being handled. It checks cancelRequested before each item, so a Cancel
                // raised during one item's progress stops the loop before the next item.
                this.totalFileCount = items.Count;
                for (this.currentFileIndex = 0; this.currentFileIndex < this.totalFileCount; this.currentFileIndex++)
                {
                    if (this.cancelRequested)
                    {
                        this.OnCancelled();
                        return;
                    }
                    this.OnStatus("item " + this.currentFileIndex);
                    // Destinations contain ':' and '?', which sanitising removes. For item 0,
                    // dir/file:0?.txt becomes dir\file0.txt.
                    this.Download("list:" + this.currentFileIndex, $"dir/file:{this.currentFileIndex}?.txt");
                    // Progress counts finished items from 1: after item 0 it reports 1 of 2.
                    this.OnProgress(this.currentFileIndex + 1, this.totalFileCount);
                }
                this.OnCompleted();
            }

            public override void Download(string source, string destination) => this.Saved.Add(this.SanitizeFileName(destination));
        }

        static List<DownloadItem> Items(int count)
        {
            var items = new List<DownloadItem>();
            for (int i = 0; i < count; i++)
            {
                // Default items are enough, because NamingDownloader only counts them.
                items.Add(new DownloadItem());
            }
            return items;
        }

        [Fact]
        public void DownloadsSanitisedNamesAndRaisesEvents()
        {
            var downloader = new NamingDownloader();
            var progress = new List<string>();
            bool completed = false;
            downloader.Progress += (current, total) => progress.Add($"{current}/{total}");
            downloader.Completed += () => completed = true;

            downloader.Start(Items(2));

            Assert.Equal(new[] { "dir\\file0.txt", "dir\\file1.txt" }, downloader.Saved);
            Assert.Equal(new[] { "1/2", "2/2" }, progress);
            Assert.True(completed);

            // A name with folder parts stays inside the download folder.
            downloader.Download("list:2", "/../songs/./a.txt");
            // The leading slash and the '..' and '.' parts are dropped, leaving songs\a.txt.
            Assert.Equal("songs\\a.txt", downloader.Saved[2]);
        }

        [Fact]
        public void CancelStopsBeforeNextFile()
        {
            var downloader = new NamingDownloader();
            bool cancelled = false, completed = false;
            // Cancel in the first Progress handler sets cancelRequested. The loop sees it before
            // item 1, raises Cancelled and returns without Completed, so only one name is saved.
            downloader.Progress += (current, total) => downloader.Cancel();
            downloader.Cancelled += () => cancelled = true;
            downloader.Completed += () => completed = true;

            downloader.Start(Items(3));

            Assert.Single(downloader.Saved);
            Assert.True(cancelled);
            Assert.False(completed);
        }
    }
}
