// Stand-in for Plugin.Media (device stand-in): the camera is always there; taking a photo writes a
// blank 1x1 PNG picture under the temp folder (TALNENOR.Media/<options.Name>) and returns its path.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;
        public string Path { get; }
        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new PlaceholderCamera();

        sealed class PlaceholderCamera : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);
            /// <summary>
            /// Always true here, whatever the host has, where Plugin.Media reports whether the
            /// device has a camera.
            /// </summary>
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;

            /// <summary>
            /// No camera screen is shown and the call never gives null, unlike Plugin.Media, which
            /// opens the camera and gives null when the user cancels; only the file-name part of
            /// options.Name is used, so any folders in it are dropped.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var folder = Path.Combine(Path.GetTempPath(), "TALNENOR.Media");
                Directory.CreateDirectory(folder);
                var name = Path.GetFileName(options?.Name);
                var path = Path.Combine(folder, string.IsNullOrEmpty(name) ? $"photo_{DateTime.Now:yyyyMMddHHmmss}.png" : name);
                File.WriteAllBytes(path, BlankPng());
                Console.WriteLine("[camera] photo taken: " + path);
                return Task.FromResult(new MediaFile(path));
            }
        }

        /// <summary>A 1x1 white RGB picture: PNG signature, IHDR, IDAT (zlib of one filtered row), IEND.</summary>
        static byte[] BlankPng()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
            Chunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0 });
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                z.Write(new byte[] { 0, 0xFF, 0xFF, 0xFF });
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
            data.CopyTo(body, 4);
            WriteBigEndian(png, (uint)data.Length);
            png.Write(body);
            WriteBigEndian(png, Crc32(body));
        }

        static void WriteBigEndian(Stream s, uint v) =>
            s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });

        static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
