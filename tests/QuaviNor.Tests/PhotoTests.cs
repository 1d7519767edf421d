/*
 * Takes, picks and deletes photos of a property through its thumbnail rows. The device program's
 * photo and pick commands finish the camera or gallery request the app waits on. Each test then
 * checks the screen, the JPEG files under sdcard and, after a sync, the server's photo list.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace QuaviNor.Tests
{
    /// <summary>
    /// Photos of a property, through the device's camera and gallery against the replacement
    /// server.
    /// </summary>
    public class PhotoTests : AppTestBase
    {
        [Fact]
        public void APhotoTakenIsShownByDayAndUploaded()
        {
            using (var device = NorthField())
            {
                // Row 1 of the thumbnail list starts the camera, and the screen waits for another
                // app until the photo command returns a picture.
                Assert.Contains("waiting for another app: android.media.action.IMAGE_CAPTURE", device.Do("row rvThumbnails@1 1"));
                var screen = device.Do("photo");
                // The date text uses today's local date in MM/dd/yyyy, so a run that crosses
                // midnight between the photo and this check fails.
                Assert.Contains($"TextView#dateText \"{DateTime.Now:MM/dd/yyyy}\"", screen);
                // One full-size file and one file in a thumbs folder are expected for the new
                // picture.
                var pictures = Directory.GetFiles(Path.Combine(DataFolder, "sdcard"), "*-i-001-p-height-or-2024-05.jpg", SearchOption.AllDirectories);
                Assert.Equal(2, pictures.Length);
                Assert.Contains(pictures, p => Path.GetDirectoryName(p).EndsWith("thumbs"));

                device.Do("back");
                device.Do("menu Synchronize");
                device.Do("menu sync");
                // Split gives one more part than there are occurrences, so this counts the PhotoId
                // fields in the server's photo list. For example, two occurrences give three
                // parts, and minus one is 2.
                Assert.Equal(2, Server.Get("v2/photos").Split("\"PhotoId\"").Length - 1);
            }
        }

        [Fact]
        public void AServerPhotoIsDownloadedWhenOpenedAndShownFullScreen()
        {
            using (var device = NorthField())
            {
                device.Do("row rvThumbnails@1 3");
                // Opening thumbnail row 3 starts the download. After the wait command, opening it
                // again shows the full-screen bitmap.
                device.Do("wait");
                Assert.Contains("ImageView#imgFullScreenImage bitmap", device.Do("row rvThumbnails@1 3"));
            }
        }

        [Fact]
        public void APictureChosenFromTheGalleryIsRecorded()
        {
            using (var device = NorthField())
            {
                Assert.Contains("waiting for another app: android.intent.action.CHOOSER", device.Do("row rvThumbnails@1 0"));
                Assert.Contains($"TextView#dateText \"{DateTime.Now:MM/dd/yyyy}\"", device.Do("pick " + PictureFile()));
            }
        }

        /// <summary>
        /// Writes a blank 64 by 48 bitmap as a JPEG at quality 80 to picture.jpg in the data
        /// folder, and returns its path for the pick command.
        /// </summary>
        private string PictureFile()
        {
            var path = Path.Combine(DataFolder, "picture.jpg");
            using (var bitmap = new SkiaSharp.SKBitmap(64, 48))
            using (var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 80))
            using (var stream = File.Create(path))
                data.SaveTo(stream);
            return path;
        }

        [Fact]
        public void ANewPhotoIsDeletedFromFullScreenOrByALongPressWithItsFiles()
        {
            using (var device = NorthField())
            {
                device.Do("row rvThumbnails@0 1");
                device.Do("photo");
                Assert.Contains("menu 123151 \"Delete photo\"", device.Do("row rvThumbnails@0 3"));
                Assert.Contains("Are you sure you want to delete this photo?", device.Do("menu Delete photo"));
                Assert.Contains("TextView#propertyLabel \"Species\"\n                ImageView#photoIndicatorViewProperty drawable/obsapi_photo_indicator_grey", device.Do("dialog Delete"));
                Assert.Empty(Directory.GetFiles(Path.Combine(DataFolder, "sdcard"), "*.jpg", SearchOption.AllDirectories));

                device.Do("row rvThumbnails@0 1");
                device.Do("photo");
                // The second deletion goes through a long press and the first dialog choice, then
                // the same confirmation, and must also leave no JPEG behind.
                device.Do("longtap rvThumbnails@0 3");
                Assert.Contains("Are you sure you want to delete this photo?", device.Do("dialog 0"));
                device.Do("dialog Delete");
                Assert.Empty(Directory.GetFiles(Path.Combine(DataFolder, "sdcard"), "*.jpg", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ACancelledCameraRecordsNothing()
        {
            using (var device = NorthField())
            {
                // Back while the camera is open cancels it: the wait ends and no photo dated today
                // appears.
                device.Do("row rvThumbnails@1 1");
                var screen = device.Do("back");
                Assert.DoesNotContain("waiting for another app", screen);
                Assert.DoesNotContain($"\"{DateTime.Now:MM/dd/yyyy}\"", screen);
            }
        }
    }
}
